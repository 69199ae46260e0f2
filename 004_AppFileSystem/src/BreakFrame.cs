namespace App.FileSystem
{
    public sealed class BreakFrame : OperationFrame<BreakFrame, CloseResult, ReadOnlyCheck>
    {
        public BreakFrame(CloseResult request, Common.Core.Func<bool, BreakFrame> approve, Common.Core.Action<BreakFrame, ReadOnlyCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
