namespace App.FileSystem
{
    public sealed class DeleteOperation : OperationFrame<DeleteOperation, ReadResult, FlagPairCheck>
    {
        public DeleteOperation(ReadResult request, Common.Core.Func<bool, DeleteOperation> approve, Common.Core.Action<DeleteOperation, FlagPairCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
