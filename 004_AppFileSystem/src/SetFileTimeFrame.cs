namespace App.FileSystem
{
    /// <summary>
    /// Frame for a FileTimesArgs request, checked with IdleCheck; adds nothing to its base.
    /// </summary>
    public sealed class SetFileTimeFrame : OperationFrame<SetFileTimeFrame, FileTimesArgs, IdleCheck>
    {
        public SetFileTimeFrame(FileTimesArgs request, Common.Core.Func<bool, SetFileTimeFrame> approve, Common.Core.Action<SetFileTimeFrame, IdleCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
