using System;
using ActivationClient;
using MelreDex.Model;
using MelreDex.Mount.Service;
using MelreDex.WCFServices.PSDataService;
using PhoneStick.Presenters;
using Xunit;

namespace PhoneStick.Tests
{
    /// <summary>
    /// The main app's Devices tab as far as it runs without WPF: the device data client the
    /// presenters use, and the rules they read device state, apps and names by.
    /// </summary>
    public class MainAppTests
    {
        [Fact]
        public void ServiceCallbacksReachTheDeviceManagerEventsWithTheirValues()
        {
            // Current is shared, so both handlers are removed in finally before any assert can
            // fail.
            var manager = ServiceUsbDeviceManager.Current;
            string stateUdid = null;
            DriveFlags state = DriveFlags.None;
            MountPointInfo changed = null;
            Action<string, DriveFlags> onState = (udid, flags) => { stateUdid = udid; state = flags; };
            Action<MountPointInfo> onChanged = mountPoint => changed = mountPoint;
            manager.DeviceConnectionStateChanged += onState;
            manager.MountPointChanged += onChanged;
            var sent = new MountPointDetails { Udid = "u1", Type = MountPointType.App, Mounted = true, Application = new ApplicationInfo { Udid = "u1", BundleId = "b" } };
            try
            {
                ((IPSDataServiceUpdatesSubscriber)manager).OnDeviceConnectionStateChanged("u1", DriveFlags.Usb | DriveFlags.Paired);
                ((IPSDataServiceUpdatesSubscriber)manager).OnMountPointChanged(sent);
            }
            finally
            {
                manager.DeviceConnectionStateChanged -= onState;
                manager.MountPointChanged -= onChanged;
            }

            Assert.Equal("u1", stateUdid);
            // Usb | Paired counts as connected, and WiFi is not implied by either flag.
            Assert.True(DeviceInfo.IsConnectedState(state));
            Assert.True(DeviceInfo.HasConnectionFlag(state, DriveFlags.Paired));
            Assert.False(DeviceInfo.HasConnectionFlag(state, DriveFlags.WiFi));
            // The manager passes on the very object it received, not a copy.
            Assert.Same(sent, changed);
        }

        [Fact]
        public void WithoutTheServiceTheDeviceManagerReportsItDownAndCallsGiveNothing()
        {
            var manager = ServiceUsbDeviceManager.Current;
            // No service runs here: Connect fails, and the calls answer false, null or 0 instead
            // of throwing.
            Assert.False(manager.Connect());
            Assert.False(manager.IsConnected);
            Assert.Null(manager.WmdcDeviceList());
            Assert.False(manager.IsExternalAPIAvailable());
            Assert.Equal(0, MelreDex.Presenters.PresenterHelper.Current.GetValueByName("NumberOfAppLaunches"));
        }

        /// <summary>Raises a mount point's change by name (its own names are hidden strings).</summary>
        sealed class RaisingMountPoint : MountPointPresenter
        {
            public void Raise(string propertyName) { OnPropertyChanged(propertyName); }
        }

        [Fact]
        public void DeviceFromTheDeviceListReportsItsConnectionAndItsMounts()
        {
            // Built as the device collection builds its items from the service's device list.
            var device = new DevicePresenter(new DeviceInfo { Udid = "u1" });
            device.IsUSBConnected = true;
            // USB connected with no mounts gives ConnectedNotMounted.
            Assert.Equal(DeviceStatus.ConnectedNotMounted, device.Status);

            int changes = 0;
            device.MountPointChanged += mountPoint => changes++;
            var point = new RaisingMountPoint();
            device.MountPoints.MountCollection.Add(point);
            // A property change on a mount point in the device's collection is forwarded once as
            // the device's MountPointChanged.
            point.Raise("IsMounted");
            Assert.Equal(1, changes);
        }
    }
}
