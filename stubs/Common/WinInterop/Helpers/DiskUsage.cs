// Stand-in for the maker's framework: the size and free space of a disk.
namespace Common.WinInterop.Helpers
{
    public class DiskUsage
    {
        public ulong Capacity { get; set; }

        public ulong Free { get; set; }
    }
}
