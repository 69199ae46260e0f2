using System.Xml.Serialization;

namespace App
{
    /// <summary>
    /// A stored mount point of a device.
    /// </summary>
    [XmlInclude(typeof(ApplicationMountPointEntry))]
    public class MountPointEntry
    {
        public MelreDex.Model.MountPointType Type { get; set; }

        public bool Writable { get; set; }

        public bool Mounted { get; set; }
    }
}
