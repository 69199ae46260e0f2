namespace App.FileSystem
{
    /// <summary>
    /// Frame for a FlushFileBuffersRequest, checked with SecondFlagCheck; adds nothing to its base
    /// class.
    /// </summary>
    public sealed class FlushFileBuffersFrame : OperationFrame<FlushFileBuffersFrame, FlushFileBuffersRequest, SecondFlagCheck>
    {
        public FlushFileBuffersFrame(FlushFileBuffersRequest request, Common.Core.Func<bool, FlushFileBuffersFrame> approve, Common.Core.Action<FlushFileBuffersFrame, SecondFlagCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
