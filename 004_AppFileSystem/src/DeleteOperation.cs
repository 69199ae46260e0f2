namespace App.FileSystem
{
    /// <summary>
    /// Frame for a ReadFileRequest, checked with FlagPairCheck; adds nothing to its base.
    /// </summary>
    public sealed class DeleteOperation : OperationFrame<DeleteOperation, ReadFileRequest, FlagPairCheck>
    {
        public DeleteOperation(ReadFileRequest request, Common.Core.Func<bool, DeleteOperation> approve, Common.Core.Action<DeleteOperation, FlagPairCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
