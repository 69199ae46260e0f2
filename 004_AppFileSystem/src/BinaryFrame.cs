namespace App.FileSystem
{
    public sealed class BinaryFrame : OperationFrame<BinaryFrame, CleanupRequest, BasicCheck>
    {
        public BinaryFrame(CleanupRequest request, Common.Core.Func<bool, BinaryFrame> approve, Common.Core.Action<BinaryFrame, BasicCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
