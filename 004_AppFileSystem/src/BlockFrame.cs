namespace App.FileSystem
{
    public sealed class BlockFrame : OperationFrame<BlockFrame, DeleteFileRequest, WriteFlagCheck>
    {
        public BlockFrame(DeleteFileRequest request, Common.Core.Func<bool, BlockFrame> approve, Common.Core.Action<BlockFrame, WriteFlagCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
