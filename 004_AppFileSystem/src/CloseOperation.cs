namespace App.FileSystem
{
    public sealed class CloseOperation : OperationFrame<CloseOperation, OpenDirectoryRequest, ExistsCheck>
    {
        public CloseOperation(OpenDirectoryRequest request, Common.Core.Func<bool, CloseOperation> approve, Common.Core.Action<CloseOperation, ExistsCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
