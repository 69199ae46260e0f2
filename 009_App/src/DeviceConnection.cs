using System.Collections.Generic;
using System.Linq;
using AMDeviceLib;
using App.FileSystem;
using MobileDevice;

namespace App
{
    /// <summary>
    /// One device the service serves, over the handles the mobile-device library gives for it (one
    /// per connection, USB and Wi-Fi). It reads the device's properties, disk usage and apps, and
    /// opens its file systems for the drives: "&lt;Null&gt;" is the media file system,
    /// "&lt;Other&gt;" the whole file system, and any other path names an app's container.
    /// </summary>
    public class DeviceConnection : IArchiveSource
    {
        private readonly List<AMDeviceHandle> handles = new List<AMDeviceHandle>();
        private readonly Dictionary<string, ArchiveReader> fileSystems = new Dictionary<string, ArchiveReader>();
        private Dictionary<string, ApplicationRecord> applications = new Dictionary<string, ApplicationRecord>();
        private bool isClosed;

        private DeviceConnection(AMDeviceHandle handle)
        {
            this.handles.Add(handle);
            this.Udid = handle.Identifier;
            this.IsFirstConnection = handle.GetPairingRecord() == null;
            this.Refresh();
        }

        public event Common.Core.Action<DeviceConnection, ApplicationRecord> IconChanged;

        public event Common.Core.Action<DeviceConnection, ApplicationRecord> AppDataChanged;

        public string Udid { get; private set; }

        public string DeviceName { get; private set; }

        public string ProductType { get; private set; }

        public string HardwareModel { get; private set; }

        public string ModelNumber { get; private set; }

        /// <summary>The iOS version the device reports, e.g. "7.0.4".</summary>
        public string ProductVersion { get; private set; }

        /// <summary>The resolver's models stand under the same names and values in this enum.</summary>
        public DeviceModelType ModelType
        {
            get { return (DeviceModelType)DeviceModelResolver.Resolve(this.ProductType, this.HardwareModel, this.ModelNumber); }
        }

        public bool IsUsb
        {
            get { return this.HasConnection(AMDeviceInterface.Usb); }
        }

        public bool IsWiFi
        {
            get { return this.HasConnection(AMDeviceInterface.WiFi); }
        }

        public bool IsClosed
        {
            get { return this.isClosed; }
        }

        /// <summary>True when the device was not yet paired with this host as it connected.</summary>
        public bool? IsFirstConnection { get; private set; }

        /// <summary>Whether the device trusts this host, as it reports it; null when it cannot be read.</summary>
        public bool? IsTrusted
        {
            get { return this.ReadFlag("Trusted"); }
        }

        public bool? IsLocked
        {
            get { return this.ReadFlag("PasswordProtected"); }
        }

        public bool IsPaired
        {
            get { return this.GetPairingRecord() != null; }
        }

        public string CacheDirectory { get; set; }

        private AMDeviceHandle Handle
        {
            get
            {
                lock (this.handles)
                {
                    return this.handles.FirstOrDefault(handle => handle.IsConnected);
                }
            }
        }

        public static DeviceConnection FromHandle(AMDeviceHandle handle)
        {
            return new DeviceConnection(handle);
        }

        public static bool Wakeup(byte[] pairingRecord)
        {
            return MobileDeviceLibrary.Wakeup(pairingRecord);
        }

        public static Dictionary<string, byte[]> GetPairingRecords()
        {
            return MobileDeviceLibrary.GetPairingRecords();
        }

        public static long GetTotalSize(Dictionary<string, string> usage)
        {
            return ReadSize(usage, "FSTotalBytes");
        }

        public static long GetFreeSize(Dictionary<string, string> usage)
        {
            return ReadSize(usage, "FSFreeBytes");
        }

        private static long ReadSize(Dictionary<string, string> usage, string key)
        {
            string value;
            long size;
            return usage != null && usage.TryGetValue(key, out value) && long.TryParse(value, out size) ? size : -1;
        }

        public bool IsValid()
        {
            return !this.isClosed && this.Handle != null && this.Udid != null;
        }

        /// <summary>Connected and paired with this host.</summary>
        public bool IsReady()
        {
            return this.IsValid() && this.IsPaired;
        }

        /// <summary>Connected and paired, so its file systems can be opened, locked or not.</summary>
        public bool IsActive()
        {
            return this.IsReady();
        }

        public void AttachHandle(AMDeviceHandle handle)
        {
            lock (this.handles)
            {
                this.handles.Add(handle);
            }
        }

        public void DetachHandle(AMDeviceHandle handle)
        {
            lock (this.handles)
            {
                this.handles.Remove(handle);
            }
        }

        public bool HasHandle(AMDeviceHandle handle)
        {
            lock (this.handles)
            {
                return this.handles.Contains(handle);
            }
        }

        private bool HasConnection(AMDeviceInterface interfaceType)
        {
            lock (this.handles)
            {
                return this.handles.Any(handle => handle.IsConnected && handle.InterfaceType == interfaceType);
            }
        }

        private bool? ReadFlag(string key)
        {
            AMDeviceHandle handle = this.Handle;
            bool flag;
            return handle != null && bool.TryParse(handle.CopyValue(key), out flag) ? flag : (bool?)null;
        }

        /// <summary>
        /// Reads the device's properties and app list again. As the service reads them, an app
        /// that went is reported through AppDataChanged (uninstalled) while it is still in the
        /// list, and an app that came through IconChanged (installed) once it is in the list.
        /// </summary>
        public void Refresh()
        {
            AMDeviceHandle handle = this.Handle;
            if (handle == null)
            {
                return;
            }

            this.DeviceName = handle.CopyValue("DeviceName");
            this.ProductType = handle.CopyValue("ProductType");
            this.HardwareModel = handle.CopyValue("HardwareModel");
            this.ModelNumber = handle.CopyValue("ModelNumber");
            this.ProductVersion = handle.CopyValue("ProductVersion");

            var previous = this.applications;
            var current = new Dictionary<string, ApplicationRecord>();
            foreach (var application in handle.LookupApplications())
            {
                current[application.Key] = new ApplicationRecord(handle, application.Key, application.Value);
            }

            foreach (ApplicationRecord application in previous.Values.Where(a => !current.ContainsKey(a.Identifier)))
            {
                var handler = this.AppDataChanged;
                if (handler != null)
                {
                    handler(this, application);
                }
            }

            this.applications = current;
            foreach (ApplicationRecord application in current.Values.Where(a => !previous.ContainsKey(a.Identifier)))
            {
                var handler = this.IconChanged;
                if (handler != null)
                {
                    handler(this, application);
                }
            }
        }

        /// <summary>The storage's sizes (see GetTotalSize and GetFreeSize).</summary>
        public Dictionary<string, string> GetDiskUsage()
        {
            AfcConnection media = this.Handle.StartAfc(AfcService.Media, null);
            return media != null ? media.GetDeviceInfo() : null;
        }

        public Dictionary<string, ApplicationRecord> GetApplications()
        {
            return new Dictionary<string, ApplicationRecord>(this.applications);
        }

        public ApplicationRecord GetApplication(string identifier)
        {
            ApplicationRecord application;
            return this.applications.TryGetValue(identifier, out application) ? application : null;
        }

        public byte[] GetPairingRecord()
        {
            AMDeviceHandle handle = this.Handle;
            return handle != null ? handle.GetPairingRecord() : null;
        }

        /// <summary>The file system opened for this mount path, or null.</summary>
        public ArchiveReader GetFileSystem(string mountPath)
        {
            lock (this.fileSystems)
            {
                ArchiveReader fileSystem;
                return this.fileSystems.TryGetValue(mountPath, out fileSystem) ? fileSystem : null;
            }
        }

        /// <summary>Opens the file system for a mount path; null when the device does not offer it.</summary>
        public ArchiveReader CreateFileSystem(string mountPath)
        {
            AMDeviceHandle handle = this.Handle;
            if (handle == null)
            {
                return null;
            }

            AfcConnection connection = mountPath == "<Null>" ? handle.StartAfc(AfcService.Media, null)
                : mountPath == "<Other>" ? handle.StartAfc(AfcService.Root, null)
                : handle.StartAfc(AfcService.Container, mountPath);
            if (connection == null)
            {
                return null;
            }

            lock (this.fileSystems)
            {
                return this.fileSystems[mountPath] = new ArchiveReader(connection);
            }
        }

        /// <summary>Forgets the file system of a mount path once no drive uses it.</summary>
        public void CleanWorkSpace(string mountPath)
        {
            lock (this.fileSystems)
            {
                this.fileSystems.Remove(mountPath);
            }
        }

        /// <summary>The media roots by name: each app's container, by the app's name.</summary>
        public Dictionary<string, ArchiveEntry> GetDeviceProperties()
        {
            var roots = new Dictionary<string, ArchiveEntry>();
            foreach (ApplicationRecord application in this.applications.Values)
            {
                roots[application.Name] = new ArchiveEntry(application.Identifier);
            }

            return roots;
        }

        public void Release()
        {
            this.isClosed = true;
            lock (this.fileSystems)
            {
                this.fileSystems.Clear();
            }
        }
    }
}
