namespace App.FileSystem
{
    public sealed class CleanupFrame : OperationFrame<CleanupFrame, CleanupRequest, BasicCheck>
    {
        public CleanupFrame(CleanupRequest request, Common.Core.Func<bool, CleanupFrame> approve, Common.Core.Action<CleanupFrame, BasicCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
