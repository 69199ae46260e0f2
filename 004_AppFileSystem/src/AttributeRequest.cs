namespace App.FileSystem
{
    public sealed class AttributeRequest : OperationFrame<AttributeRequest, LockRequest, SecondFlagCheck>
    {
        public AttributeRequest(LockRequest request, Common.Core.Func<bool, AttributeRequest> approve, Common.Core.Action<AttributeRequest, SecondFlagCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
