namespace App.FileSystem
{
    /// <summary>
    /// Frame for an UnmountRequest, checked with PassCheck; adds nothing to its base.
    /// </summary>
    public sealed class UnmountFrame : OperationFrame<UnmountFrame, UnmountRequest, PassCheck>
    {
        public UnmountFrame(UnmountRequest request, Common.Core.Func<bool, UnmountFrame> approve, Common.Core.Action<UnmountFrame, PassCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
