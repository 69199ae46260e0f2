// Stand-in for Apple's mobile-device library: how a device is connected.
namespace MobileDevice
{
    public enum AMDeviceInterface
    {
        Unknown = 0,
        Usb = 1,
        WiFi = 2,
    }
}
