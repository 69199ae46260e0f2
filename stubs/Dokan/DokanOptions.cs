// Stand-in for the Dokan driver library: the options of one mount.
namespace Dokan
{
    public class DokanOptions
    {
        public ushort ThreadCount { get; set; }

        public string MountPoint { get; set; }

        public bool RemovableDrive { get; set; }

        public string VolumeLabel { get; set; }
    }
}
