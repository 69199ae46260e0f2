namespace App.FileSystem
{
    public sealed class FindStreamsOperation : OperationFrame<FindStreamsOperation, DriveSpaceInfo, FallbackCheck>
    {
        public FindStreamsOperation(DriveSpaceInfo request, Common.Core.Func<bool, FindStreamsOperation> approve, Common.Core.Action<FindStreamsOperation, FallbackCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
