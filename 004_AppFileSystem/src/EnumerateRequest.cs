namespace App.FileSystem
{
    public sealed class EnumerateRequest : OperationFrame<EnumerateRequest, WriteResult, ActiveFlagPairCheck>
    {
        public EnumerateRequest(WriteResult request, Common.Core.Func<bool, EnumerateRequest> approve, Common.Core.Action<EnumerateRequest, ActiveFlagPairCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
