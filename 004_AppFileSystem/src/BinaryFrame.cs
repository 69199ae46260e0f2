namespace App.FileSystem
{
    public sealed class BinaryFrame : OperationFrame<BinaryFrame, WriteRequest, BasicCheck>
    {
        public BinaryFrame(WriteRequest request, Common.Core.Func<bool, BinaryFrame> approve, Common.Core.Action<BinaryFrame, BasicCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
