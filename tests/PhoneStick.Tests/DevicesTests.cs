using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ActivationClient;
using App;
using App.FileSystem;
using Common.WinInterop.ManagedProgram;
using MelreDex.Model;
using Xunit;

namespace PhoneStick.Tests
{
    /// <summary>
    /// Each test gets its own temp folder holding one device folder named after Udid, and
    /// PHONESTICK_DEVICES points the device cache there. Dispose stops the shared cache and deletes
    /// the folder.
    /// </summary>
    public class DevicesTests : IDisposable
    {
        private const string Udid = "0000DEVICESTEST";
        /// <summary>
        /// A fresh Guid per test instance keeps repeated or overlapping runs from sharing device
        /// folders.
        /// </summary>
        private readonly string devices = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly string device;

        public DevicesTests()
        {
            // Runs ProgramBase with an instance that returns 0 at once, before any test touches
            // the device cache.
            new TestProgram().Run(new string[0]);
            this.device = Path.Combine(this.devices, Udid);
            Directory.CreateDirectory(Path.Combine(this.device, "Media", "DCIM"));
            Directory.CreateDirectory(Path.Combine(this.device, "Applications", "com.example.notes", "Container"));
            File.WriteAllText(Path.Combine(this.device, "Media", "DCIM", "IMG_0001.JPG"), "photo");
            File.WriteAllText(Path.Combine(this.device, "pairing.record"), "record");
            File.WriteAllText(Path.Combine(this.device, "Applications", "com.example.notes", "app.properties"), "Name=Notes\n");
            using (var icon = new System.Drawing.Bitmap(64, 64))
            {
                icon.Save(Path.Combine(this.device, "Applications", "com.example.notes", "icon.png"), System.Drawing.Imaging.ImageFormat.Png);
            }

            this.WriteProperties("USB");
            // Set only after the folder is complete, so a cache started by a test finds the whole
            // device at once.
            Environment.SetEnvironmentVariable("PHONESTICK_DEVICES", this.devices);
        }

        public void Dispose()
        {
            // DeviceFileCache.Instance is one object for every test, so it is stopped here and
            // started again by the next test.
            DeviceFileCache.Instance.TryStop();
            Directory.Delete(this.devices, true);
        }

        private void WriteProperties(string connections)
        {
            // Connections is a comma-separated list, as written by the tests: "USB" or "USB,WiFi".
            File.WriteAllText(Path.Combine(this.device, "device.properties"), "DeviceName=Test iPhone\nProductType=iPhone5,1\nTrusted=true\nConnections=" + connections + "\n");
        }

        /// <summary>
        /// Polls up to 100 times at 100 ms, about 10 seconds, then checks once more so a condition
        /// met during the last sleep still counts.
        /// </summary>
        private static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(100);
            }

            return condition();
        }

        /// <summary>Starts the device cache and waits for the device folder's session.</summary>
        private static DeviceConnection StartSession()
        {
            // The session arrives through SessionAdded after TryStart. The handler is removed in
            // finally so later events do not write into this closure.
            var cache = DeviceFileCache.Instance;
            DeviceConnection session = null;
            Action<DeviceConnection> onAdded = c => session = c;
            cache.SessionAdded += onAdded;
            try
            {
                Assert.True(cache.TryStart());
                Assert.True(WaitFor(() => session != null));
                return session;
            }
            finally
            {
                cache.SessionAdded -= onAdded;
            }
        }

        [Fact]
        public void ConnectedDeviceBecomesASessionWithItsPropertiesSizesAppsAndIconsUntilItLeaves()
        {
            var cache = DeviceFileCache.Instance;
            var added = new List<DeviceConnection>();
            var removed = new List<DeviceConnection>();
            Action<DeviceConnection> onAdded = added.Add;
            Action<DeviceConnection> onRemoved = removed.Add;
            cache.SessionAdded += onAdded;
            cache.SessionRemoved += onRemoved;
            try
            {
                Assert.True(cache.TryStart());
                // Sessions are reported through the event, not from TryStart itself, so the test
                // has to wait.
                Assert.True(WaitFor(() => added.Count == 1));
                Assert.Equal(Udid, added[0].Udid);
                Assert.Equal("Test iPhone", added[0].DeviceName);
                Assert.Equal(AMDeviceLib.DeviceModelType.iPhone5Black, added[0].ModelType);
                Assert.True(cache.IsSessionActive(Udid));

                long total, free;
                Assert.True(cache.TryGetSessionSizes(Udid, out total, out free));
                // Free space lies between 0 and total.
                Assert.True(total > 0 && free >= 0 && free <= total);

                ApplicationRecord application = cache.GetSessionApplications(Udid)["com.example.notes"];
                Assert.Equal("Notes", application.Name);
                byte[] icon = cache.GetApplicationIcon(application);
                // icon.png was saved as PNG, yet the bytes start with the JPEG marker FF D8, so
                // GetApplicationIcon returns a re-encoded image, not the file as written.
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, new[] { icon[0], icon[1] });

                // Moving the folder away stands for unplugging. The same object that was added
                // must come back through SessionRemoved.
                Directory.Move(this.device, this.device + ".gone");
                Assert.True(WaitFor(() => removed.Count == 1));
                Assert.Same(added[0], removed[0]);
                Assert.False(cache.ContainsSession(Udid));
                Directory.Move(this.device + ".gone", this.device);
            }
            finally
            {
                cache.SessionAdded -= onAdded;
                cache.SessionRemoved -= onRemoved;
            }
        }

        [Fact]
        public void DeviceOnUsbAndWiFiIsOneSessionThatStaysWhileOneConnectionRemains()
        {
            var cache = DeviceFileCache.Instance;
            int added = 0, updated = 0, removed = 0;
            Action<DeviceConnection> onAdded = c => added++;
            Action<DeviceConnection> onUpdated = c => updated++;
            Action<DeviceConnection> onRemoved = c => removed++;
            cache.SessionAdded += onAdded;
            cache.SessionUpdated += onUpdated;
            cache.SessionRemoved += onRemoved;
            try
            {
                // Written before TryStart: a device seen on two connections is added once, and the
                // second connection arrives as an update.
                this.WriteProperties("USB,WiFi");
                Assert.True(cache.TryStart());
                Assert.True(WaitFor(() => updated == 1));
                Assert.Equal(1, added);
                bool usb, wifi;
                cache.ReadSessionFlags(Udid, out usb, out wifi);
                Assert.True(usb && wifi);

                // Dropping WiFi while USB remains is an update, never a removal.
                this.WriteProperties("USB");
                Assert.True(WaitFor(() => updated == 2));
                Assert.Equal(0, removed);
                cache.ReadSessionFlags(Udid, out usb, out wifi);
                Assert.True(usb && !wifi);
            }
            finally
            {
                cache.SessionAdded -= onAdded;
                cache.SessionUpdated -= onUpdated;
                cache.SessionRemoved -= onRemoved;
            }
        }

        [Fact]
        public void DataSizesServiceGivesADevicesSpaceAsUsedThenFree()
        {
            Common.Licensing.LicenseContext.Instance = ActivationClient.LicenseService.Instance;
            var service = new DataSizesHost();
            StartSession();

            ActivationClient.DataSize usage = service.GetSpaceUsage(Udid);
            long total, free;
            Assert.True(DeviceFileCache.Instance.TryGetSessionSizes(Udid, out total, out free));
            Assert.Equal((ulong)total, usage.TransferredBytesOfSpaceReservation + usage.BytesReservedForTransfer);
            // Used plus reserved equals the total. Reserved may differ from the cache's free bytes
            // by up to 64L << 20 = 67,108,864 bytes (64 MiB) either way.
            Assert.InRange((long)usage.BytesReservedForTransfer, free - (64L << 20), free + (64L << 20));
            // An unknown Udid gives null rather than zero sizes.
            Assert.Null(service.GetSpaceUsage("0000UNKNOWN"));
        }

        [Fact]
        public void ReadOnlyDriveRefusesEveryChangeBeforeItReachesTheDevice()
        {
            DeviceConnection session = StartSession();
            // The file system is created under the same name the drive is given next.
            session.CreateFileSystem("<Null>");
            var drive = new ArchiveFileSystem(session, "<Null>", new List<FileOperationFactory> { new ReadOnlyOpenGuard() });
            var info = new Dokan.DokanFileInfo();
            uint written = 0;

            // A nonzero result means refused. Every kind of change is tried, including a read-only
            // open with DeleteOnClose.
            Assert.NotEqual(0, drive.WriteFile("\\DCIM\\IMG_0001.JPG", new byte[] { 1, 2 }, ref written, 0, info));
            Assert.NotEqual(0, drive.CreateFile("\\DCIM\\IMG_0001.JPG", FileAccess.Write, FileShare.None, FileMode.Open, FileOptions.None, info));
            Assert.NotEqual(0, drive.CreateFile("\\new.txt", FileAccess.ReadWrite, FileShare.None, FileMode.Create, FileOptions.None, info));
            Assert.NotEqual(0, drive.CreateFile("\\DCIM\\IMG_0001.JPG", FileAccess.Read, FileShare.Read, FileMode.Open, FileOptions.DeleteOnClose, info));
            Assert.NotEqual(0, drive.CreateDirectory("\\Folder", info));
            Assert.NotEqual(0, drive.DeleteFile("\\DCIM\\IMG_0001.JPG", info));
            Assert.NotEqual(0, drive.DeleteDirectory("\\DCIM", info));
            Assert.NotEqual(0, drive.MoveFile("\\DCIM\\IMG_0001.JPG", "\\DCIM\\b.JPG", false, info));
            Assert.NotEqual(0, drive.SetEndOfFile("\\DCIM\\IMG_0001.JPG", 0, info));
            Assert.NotEqual(0, drive.SetAllocationSize("\\DCIM\\IMG_0001.JPG", 0, info));

            // Nothing reached the device folder: the photo keeps its content and Media gains no
            // new entry.
            Assert.Equal("photo", File.ReadAllText(Path.Combine(this.device, "Media", "DCIM", "IMG_0001.JPG")));
            Assert.Equal(new[] { "DCIM" }, Array.ConvertAll(Directory.GetFileSystemEntries(Path.Combine(this.device, "Media")), Path.GetFileName));
        }

        [Fact]
        public void WiFiIsAvailableWhileTheDeviceTrustsThisHost()
        {
            var cache = DeviceFileCache.Instance;
            StartSession();
            Assert.True(cache.IsSessionTrusted(Udid));

            string properties = Path.Combine(this.device, "device.properties");
            File.WriteAllText(properties, File.ReadAllText(properties).Replace("Trusted=true", "Trusted=false"));
            // Checked right after the write with no wait, so trust is read from the properties
            // file at call time.
            Assert.False(cache.IsSessionTrusted(Udid));
        }

        [Fact]
        public void AppsThatComeAndGoAreReportedAsInstalledAndUninstalledWhileTheServiceCanFindThem()
        {
            var cache = DeviceFileCache.Instance;
            var installed = new List<string>();
            var uninstalled = new List<string>();
            // Added apps come through IconChanged and removed ones through AppDataChanged. Names
            // are looked up inside the handlers, so a removed app must still be findable while its
            // event runs.
            Common.Core.Action<string, string> onInstalled = (udid, id) => installed.Add(cache.GetSessionApplication(udid, id).Name);
            Common.Core.Action<string, string> onUninstalled = (udid, id) => uninstalled.Add(cache.GetSessionApplication(udid, id).Name);
            cache.IconChanged += onInstalled;
            cache.AppDataChanged += onUninstalled;
            try
            {
                StartSession();
                string applications = Path.Combine(this.device, "Applications");
                Directory.CreateDirectory(Path.Combine(applications, "com.example.maps"));
                File.WriteAllText(Path.Combine(applications, "com.example.maps", "app.properties"), "Name=Maps\n");
                Directory.Delete(Path.Combine(applications, "com.example.notes"), true);

                // The refresh raises both events before it returns, so no wait follows.
                Assert.True(cache.TryRefreshSession(Udid));

                Assert.Equal(new[] { "Maps" }, installed);
                Assert.Equal(new[] { "Notes" }, uninstalled);
            }
            finally
            {
                cache.IconChanged -= onInstalled;
                cache.AppDataChanged -= onUninstalled;
            }
        }

        [Fact]
        public void ALockedDeviceOffersTheBundleDriveAndItsMountReachesTheDevice()
        {
            var cache = DeviceFileCache.Instance;
            File.AppendAllText(Path.Combine(this.device, "device.properties"), "PasswordProtected=true\n");
            DeviceConnection session = StartSession();

            // The device data service offers Containers_Bundle on this flag and mounts while the session is active.
            Assert.True(cache.IsSessionLocked(Udid) == true);
            Assert.True(cache.IsSessionActive(Udid));
            // The mount opens the device's file system, then stops at the drive's icon name (a hidden string).
            cache.TryProcessMountRequest(new MountPointInfo { Udid = Udid, Type = MountPointType.Containers_Bundle, Mounted = true }, null);
            // The mount opened the session's file system under "<Null>".
            Assert.NotNull(session.GetFileSystem("<Null>"));
        }

        private class TestProgram : ProgramBase
        {
            public override int RunInstance(List<string> argsList)
            {
                return 0;
            }
        }
    }
}
