namespace App.FileSystem
{
    /// <summary>
    /// Frame for a DeleteFileRequest, checked with WriteFlagCheck; adds nothing to its base.
    /// </summary>
    public sealed class DeleteFileFrame : OperationFrame<DeleteFileFrame, DeleteFileRequest, WriteFlagCheck>
    {
        public DeleteFileFrame(DeleteFileRequest request, Common.Core.Func<bool, DeleteFileFrame> approve, Common.Core.Action<DeleteFileFrame, WriteFlagCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
