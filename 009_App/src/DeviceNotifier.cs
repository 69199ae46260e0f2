using System;
using MobileDevice;

namespace App
{
    /// <summary>
    /// Passes on the mobile-device library's attach and detach notifications while started.
    /// </summary>
    public static class DeviceNotifier
    {
        public static event Action<DeviceConnectionArgs> Connected;

        public static event Action<DeviceConnectionArgs> Disconnected;

        /// <summary>
        /// Handlers are attached before Subscribe, so no notification that arrives once Subscribe
        /// runs is missed. Start has no guard: two calls without Stop attach each handler twice,
        /// and every notification is then passed on twice.
        /// </summary>
        public static void Start()
        {
            MobileDeviceLibrary.DeviceAttached += OnDeviceAttached;
            MobileDeviceLibrary.DeviceDetached += OnDeviceDetached;
            try
            {
                MobileDeviceLibrary.Subscribe();
            }
            catch
            {
                // Detaches the handlers again so a failed Start leaves none behind.
                Stop();
                throw;
            }
        }

        public static void Stop()
        {
            MobileDeviceLibrary.Unsubscribe();
            MobileDeviceLibrary.DeviceAttached -= OnDeviceAttached;
            MobileDeviceLibrary.DeviceDetached -= OnDeviceDetached;
        }

        private static void OnDeviceAttached(AMDeviceHandle handle)
        {
            Connected?.Invoke(new DeviceConnectionArgs(handle));
        }

        private static void OnDeviceDetached(AMDeviceHandle handle)
        {
            Disconnected?.Invoke(new DeviceConnectionArgs(handle));
        }
    }
}
