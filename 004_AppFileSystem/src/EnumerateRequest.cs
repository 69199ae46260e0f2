namespace App.FileSystem
{
    /// <summary>
    /// Frame for a WriteFileRequest, checked with ActiveFlagPairCheck; adds nothing to its base.
    /// </summary>
    public sealed class EnumerateRequest : OperationFrame<EnumerateRequest, WriteFileRequest, ActiveFlagPairCheck>
    {
        public EnumerateRequest(WriteFileRequest request, Common.Core.Func<bool, EnumerateRequest> approve, Common.Core.Action<EnumerateRequest, ActiveFlagPairCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
