namespace App.FileSystem
{
    public sealed class CloseOperation : OperationFrame<CloseOperation, CleanupArgs, ExistsCheck>
    {
        public CloseOperation(CleanupArgs request, Common.Core.Func<bool, CloseOperation> approve, Common.Core.Action<CloseOperation, ExistsCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
