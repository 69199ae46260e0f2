namespace App.FileSystem
{
    /// <summary>
    /// Frame for a RangeArgs request, checked with TraceCheck; adds nothing to its base.
    /// </summary>
    public sealed class LockFileFrame : OperationFrame<LockFileFrame, RangeArgs, TraceCheck>
    {
        public LockFileFrame(RangeArgs request, Common.Core.Func<bool, LockFileFrame> approve, Common.Core.Action<LockFileFrame, TraceCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
