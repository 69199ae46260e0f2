namespace App.FileSystem
{
    public sealed class AssignmentFrame : OperationFrame<AssignmentFrame, FileTimesArgs, IdleCheck>
    {
        public AssignmentFrame(FileTimesArgs request, Common.Core.Func<bool, AssignmentFrame> approve, Common.Core.Action<AssignmentFrame, IdleCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
