namespace App.FileSystem
{
    public sealed class GetInfoOperation : OperationFrame<GetInfoOperation, AttributesArgs, SpareCheck>
    {
        public GetInfoOperation(AttributesArgs request, Common.Core.Func<bool, GetInfoOperation> approve, Common.Core.Action<GetInfoOperation, SpareCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
