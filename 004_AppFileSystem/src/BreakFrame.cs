namespace App.FileSystem
{
    public sealed class BreakFrame : OperationFrame<BreakFrame, MountingRequest, ReadOnlyCheck>
    {
        public BreakFrame(MountingRequest request, Common.Core.Func<bool, BreakFrame> approve, Common.Core.Action<BreakFrame, ReadOnlyCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
