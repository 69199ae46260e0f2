namespace App.FileSystem
{
    public sealed class LiteralFrame : OperationFrame<LiteralFrame, OpenRequest, QuadFlagCheck>
    {
        public LiteralFrame(OpenRequest request, Common.Core.Func<bool, LiteralFrame> approve, Common.Core.Action<LiteralFrame, QuadFlagCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
