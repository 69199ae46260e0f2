// Stand-in for the Dokan driver library: the per-handle state of one open file or folder.
namespace Dokan
{
    public class DokanFileInfo
    {
        public bool IsDirectory { get; set; }

        public object Context { get; set; }

        /// <summary>The milliseconds the driver last granted this call (DokanNet.DokanResetTimeout).</summary>
        public uint Timeout { get; set; }
    }
}
