namespace App.FileSystem
{
    public sealed class FlushOperation : OperationFrame<FlushOperation, CloseFileRequest, DeniedCheck>
    {
        public FlushOperation(CloseFileRequest request, Common.Core.Func<bool, FlushOperation> approve, Common.Core.Action<FlushOperation, DeniedCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
