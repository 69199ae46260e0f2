namespace App.FileSystem
{
    public sealed class AttributeRequest : OperationFrame<AttributeRequest, FlushFileBuffersRequest, SecondFlagCheck>
    {
        public AttributeRequest(FlushFileBuffersRequest request, Common.Core.Func<bool, AttributeRequest> approve, Common.Core.Action<AttributeRequest, SecondFlagCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
