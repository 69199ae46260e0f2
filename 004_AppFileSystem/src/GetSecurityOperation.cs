namespace App.FileSystem
{
    public sealed class GetSecurityOperation : OperationFrame<GetSecurityOperation, FlushResult, PassCheck>
    {
        public GetSecurityOperation(FlushResult request, Common.Core.Func<bool, GetSecurityOperation> approve, Common.Core.Action<GetSecurityOperation, PassCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
