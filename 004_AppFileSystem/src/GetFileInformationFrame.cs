namespace App.FileSystem
{
    /// <summary>
    /// Frame for a FileInfoArgs request, checked with NegatedPairCheck; adds nothing to its base.
    /// </summary>
    public sealed class GetFileInformationFrame : OperationFrame<GetFileInformationFrame, FileInfoArgs, NegatedPairCheck>
    {
        public GetFileInformationFrame(FileInfoArgs request, Common.Core.Func<bool, GetFileInformationFrame> approve, Common.Core.Action<GetFileInformationFrame, NegatedPairCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
