namespace App.FileSystem
{
    /// <summary>
    /// Frame for a DeleteDirectoryRequest, checked with ReadFlagCheck; adds nothing to its base
    /// class.
    /// </summary>
    public sealed class DeleteDirectoryOperation : OperationFrame<DeleteDirectoryOperation, DeleteDirectoryRequest, ReadFlagCheck>
    {
        public DeleteDirectoryOperation(DeleteDirectoryRequest request, Common.Core.Func<bool, DeleteDirectoryOperation> approve, Common.Core.Action<DeleteDirectoryOperation, ReadFlagCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
