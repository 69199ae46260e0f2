namespace App.FileSystem
{
    /// <summary>
    /// Frame for an UnlockArgs request, checked with ProbeCheck; adds nothing to its base.
    /// </summary>
    public sealed class UnlockFileFrame : OperationFrame<UnlockFileFrame, UnlockArgs, ProbeCheck>
    {
        public UnlockFileFrame(UnlockArgs request, Common.Core.Func<bool, UnlockFileFrame> approve, Common.Core.Action<UnlockFileFrame, ProbeCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
