namespace App.FileSystem
{
    /// <summary>
    /// Frame for a RenameArgs request, checked with OrderedFlagCheck; adds nothing to its base.
    /// </summary>
    public sealed class MoveFileFrame : OperationFrame<MoveFileFrame, RenameArgs, OrderedFlagCheck>
    {
        public MoveFileFrame(RenameArgs request, Common.Core.Func<bool, MoveFileFrame> approve, Common.Core.Action<MoveFileFrame, OrderedFlagCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
