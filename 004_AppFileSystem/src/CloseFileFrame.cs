namespace App.FileSystem
{
    /// <summary>
    /// Frame for a CloseFileRequest, checked with DeniedCheck; adds nothing to its base.
    /// </summary>
    public sealed class CloseFileFrame : OperationFrame<CloseFileFrame, CloseFileRequest, DeniedCheck>
    {
        public CloseFileFrame(CloseFileRequest request, Common.Core.Func<bool, CloseFileFrame> approve, Common.Core.Action<CloseFileFrame, DeniedCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
