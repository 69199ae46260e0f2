// Stand-in for Apple's mobile-device library: the AFC file services a device offers.
namespace MobileDevice
{
    public enum AfcService
    {
        /// <summary>The media file system.</summary>
        Media = 0,
        /// <summary>The whole file system.</summary>
        Root = 1,
        /// <summary>One app's container.</summary>
        Container = 2,
    }
}
