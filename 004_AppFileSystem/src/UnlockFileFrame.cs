namespace App.FileSystem
{
    public sealed class UnlockFileFrame : OperationFrame<UnlockFileFrame, LockArgs, ProbeCheck>
    {
        public UnlockFileFrame(LockArgs request, Common.Core.Func<bool, UnlockFileFrame> approve, Common.Core.Action<UnlockFileFrame, ProbeCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
