namespace App.FileSystem
{
    public sealed class IfStatementFrame : OperationFrame<IfStatementFrame, RenameArgs, OrderedFlagCheck>
    {
        public IfStatementFrame(RenameArgs request, Common.Core.Func<bool, IfStatementFrame> approve, Common.Core.Action<IfStatementFrame, OrderedFlagCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
