namespace App.FileSystem
{
    /// <summary>
    /// Frame for an OpenDirectoryRequest, checked with ExistsCheck; adds nothing to its base.
    /// </summary>
    public sealed class OpenDirectoryFrame : OperationFrame<OpenDirectoryFrame, OpenDirectoryRequest, ExistsCheck>
    {
        public OpenDirectoryFrame(OpenDirectoryRequest request, Common.Core.Func<bool, OpenDirectoryFrame> approve, Common.Core.Action<OpenDirectoryFrame, ExistsCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
