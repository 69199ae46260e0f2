namespace App.FileSystem
{
    public sealed class SwitchStatementFrame : OperationFrame<SwitchStatementFrame, LockArgs, ProbeCheck>
    {
        public SwitchStatementFrame(LockArgs request, Common.Core.Func<bool, SwitchStatementFrame> approve, Common.Core.Action<SwitchStatementFrame, ProbeCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
