namespace App.FileSystem
{
    /// <summary>
    /// Frame for a SetLengthArgs request, checked with NoOpCheck; adds nothing to its base.
    /// </summary>
    public sealed class CleanupOperation : OperationFrame<CleanupOperation, SetLengthArgs, NoOpCheck>
    {
        public CleanupOperation(SetLengthArgs request, Common.Core.Func<bool, CleanupOperation> approve, Common.Core.Action<CleanupOperation, NoOpCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
