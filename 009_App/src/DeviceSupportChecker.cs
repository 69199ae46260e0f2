using MobileDevice;

namespace App
{
    /// <summary>
    /// Tells whether the mobile-device library is there to serve devices.
    /// </summary>
    public static class DeviceSupportChecker
    {
        public static bool CanBeServed()
        {
            return MobileDeviceLibrary.IsInstalled();
        }

        public static bool Initialize()
        {
            return CanBeServed();
        }
    }
}
