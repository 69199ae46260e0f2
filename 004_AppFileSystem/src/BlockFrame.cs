namespace App.FileSystem
{
    public sealed class BlockFrame : OperationFrame<BlockFrame, CreateDirectoryRequest, WriteFlagCheck>
    {
        public BlockFrame(CreateDirectoryRequest request, Common.Core.Func<bool, BlockFrame> approve, Common.Core.Action<BlockFrame, WriteFlagCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
