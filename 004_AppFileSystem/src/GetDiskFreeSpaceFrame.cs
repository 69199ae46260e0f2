namespace App.FileSystem
{
    /// <summary>
    /// Frame for a DriveSpaceInfo request, checked with FallbackCheck; adds nothing to its base.
    /// </summary>
    public sealed class GetDiskFreeSpaceFrame : OperationFrame<GetDiskFreeSpaceFrame, DriveSpaceInfo, FallbackCheck>
    {
        public GetDiskFreeSpaceFrame(DriveSpaceInfo request, Common.Core.Func<bool, GetDiskFreeSpaceFrame> approve, Common.Core.Action<GetDiskFreeSpaceFrame, FallbackCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
