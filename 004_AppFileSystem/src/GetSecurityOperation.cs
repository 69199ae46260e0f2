namespace App.FileSystem
{
    public sealed class GetSecurityOperation : OperationFrame<GetSecurityOperation, UnmountRequest, PassCheck>
    {
        public GetSecurityOperation(UnmountRequest request, Common.Core.Func<bool, GetSecurityOperation> approve, Common.Core.Action<GetSecurityOperation, PassCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
