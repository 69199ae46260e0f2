// Stand-in for the maker's framework: disk size queries.
using System.IO;

namespace Common.WinInterop.Helpers
{
    public static class DiskHelper
    {
        /// <summary>
        /// The size and free space of the drive that holds the path.
        /// </summary>
        public static DiskUsage GetDiskUsage(string path)
        {
            var drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path)));
            return new DiskUsage { Capacity = (ulong)drive.TotalSize, Free = (ulong)drive.AvailableFreeSpace };
        }
    }
}
