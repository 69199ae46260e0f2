namespace App.FileSystem
{
    public sealed class FlushOperation : OperationFrame<FlushOperation, FlushRequest, DeniedCheck>
    {
        public FlushOperation(FlushRequest request, Common.Core.Func<bool, FlushOperation> approve, Common.Core.Action<FlushOperation, DeniedCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
