using MobileDevice;

namespace App
{
    /// <summary>
    /// A device handle that the mobile-device library reported attached or detached.
    /// </summary>
    public class DeviceConnectionArgs
    {
        public DeviceConnectionArgs(AMDeviceHandle handle)
        {
            this.AMDeviceHandle = handle;
        }

        public AMDeviceHandle AMDeviceHandle { get; private set; }
    }
}
