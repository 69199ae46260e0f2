namespace App.FileSystem
{
    public sealed class ConditionalFrame : OperationFrame<ConditionalFrame, FileInfoArgs, NegatedPairCheck>
    {
        public ConditionalFrame(FileInfoArgs request, Common.Core.Func<bool, ConditionalFrame> approve, Common.Core.Action<ConditionalFrame, NegatedPairCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
