// Stand-in for Apple's mobile-device library: device notifications, pairing records and Wi-Fi wakeup.
// It is backed by a folder on this machine, named by the environment variable PHONESTICK_DEVICES (or the appSettings
// key "MobileDeviceFolder"), that holds one folder per device, named by the device's UDID:
//   <UDID>/device.properties          Key=Value lines: DeviceName, ProductType, HardwareModel, ModelNumber,
//                                     Trusted, PasswordProtected (true/false), Connections (USB, WiFi or USB,WiFi)
//   <UDID>/pairing.record             the host's pairing record, when the device is paired
//   <UDID>/Media/                     the media file system (AFC)
//   <UDID>/Root/                      the whole file system (AFC2)
//   <UDID>/Applications/<id>/app.properties, icon.png, Container/   an app: Name, Hidden; its icon; its container
// A device folder with a device.properties file is attached through each connection it lists; removing the folder
// (or a connection) detaches it.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;

namespace MobileDevice
{
    public static class MobileDeviceLibrary
    {
        public const string FolderVariable = "PHONESTICK_DEVICES";
        internal const string PropertiesFile = "device.properties";
        internal const string PairingRecordFile = "pairing.record";

        private static readonly List<AMDeviceHandle> attached = new List<AMDeviceHandle>();
        private static readonly object scanning = new object();
        private static Timer pollTimer;
        private static long lastHandle;

        public static event Action<AMDeviceHandle> DeviceAttached;

        public static event Action<AMDeviceHandle> DeviceDetached;

        public static string DevicesFolder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable(FolderVariable);
                return string.IsNullOrEmpty(folder) ? ConfigurationManager.AppSettings["MobileDeviceFolder"] : folder;
            }
        }

        public static bool IsInstalled()
        {
            string folder = DevicesFolder;
            return !string.IsNullOrEmpty(folder) && Directory.Exists(folder);
        }

        /// <summary>Starts the notifications: every attached device is reported now and later arrivals and removals
        /// as the folder changes (checked every second).</summary>
        public static void Subscribe()
        {
            if (!IsInstalled())
            {
                throw new InvalidOperationException("The mobile-device library is not available.");
            }

            lock (attached)
            {
                if (pollTimer == null)
                {
                    pollTimer = new Timer(state => Scan(), null, 0, 1000);
                }
            }
        }

        /// <summary>Stops the notifications; the devices attached so far are reported as detached.</summary>
        public static void Unsubscribe()
        {
            AMDeviceHandle[] detached;
            lock (attached)
            {
                if (pollTimer != null)
                {
                    pollTimer.Dispose();
                    pollTimer = null;
                }

                detached = attached.ToArray();
                attached.Clear();
                foreach (AMDeviceHandle device in detached)
                {
                    device.IsConnected = false;
                }
            }

            Raise(DeviceDetached, detached);
        }

        /// <summary>Compares the folder with the attached devices; the notifications are raised outside the lock,
        /// so a handler may call back into the library.</summary>
        private static void Scan()
        {
            if (!Monitor.TryEnter(scanning))
            {
                return;
            }

            try
            {
                var arrived = new List<AMDeviceHandle>();
                var removed = new List<AMDeviceHandle>();
                lock (attached)
                {
                    if (pollTimer == null)
                    {
                        return;
                    }

                    var present = new List<KeyValuePair<string, AMDeviceInterface>>();
                    try
                    {
                        if (IsInstalled())
                        {
                            foreach (string folder in Directory.GetDirectories(DevicesFolder))
                            {
                                if (File.Exists(Path.Combine(folder, PropertiesFile)))
                                {
                                    foreach (AMDeviceInterface connection in AMDeviceHandle.ReadConnections(folder))
                                    {
                                        present.Add(new KeyValuePair<string, AMDeviceInterface>(folder, connection));
                                    }
                                }
                            }
                        }
                    }
                    catch (IOException)
                    {
                        // A folder that changes while it is read is read again at the next scan.
                        return;
                    }

                    foreach (AMDeviceHandle device in attached.ToArray())
                    {
                        if (!present.Remove(new KeyValuePair<string, AMDeviceInterface>(device.Folder, device.InterfaceType)))
                        {
                            attached.Remove(device);
                            device.IsConnected = false;
                            removed.Add(device);
                        }
                    }

                    foreach (var device in present)
                    {
                        var handle = new AMDeviceHandle(new IntPtr(Interlocked.Increment(ref lastHandle)), device.Key, device.Value);
                        attached.Add(handle);
                        arrived.Add(handle);
                    }
                }

                Raise(DeviceDetached, removed);
                Raise(DeviceAttached, arrived);
            }
            finally
            {
                Monitor.Exit(scanning);
            }
        }

        private static void Raise(Action<AMDeviceHandle> handler, IEnumerable<AMDeviceHandle> devices)
        {
            foreach (AMDeviceHandle device in devices)
            {
                handler?.Invoke(device);
            }
        }

        /// <summary>The pairing records this host holds, by device UDID.</summary>
        public static Dictionary<string, byte[]> GetPairingRecords()
        {
            var records = new Dictionary<string, byte[]>();
            if (IsInstalled())
            {
                foreach (string folder in Directory.GetDirectories(DevicesFolder))
                {
                    string file = Path.Combine(folder, PairingRecordFile);
                    if (File.Exists(file))
                    {
                        records[Path.GetFileName(folder)] = File.ReadAllBytes(file);
                    }
                }
            }

            return records;
        }

        /// <summary>Asks the device paired with this record to connect over Wi-Fi. True when the request was
        /// delivered: a device holding the record is present and lists a Wi-Fi connection.</summary>
        public static bool Wakeup(byte[] pairingRecord)
        {
            if (pairingRecord == null || !IsInstalled())
            {
                return false;
            }

            foreach (string folder in Directory.GetDirectories(DevicesFolder))
            {
                string file = Path.Combine(folder, PairingRecordFile);
                if (File.Exists(file) && File.ReadAllBytes(file).SequenceEqual(pairingRecord))
                {
                    return AMDeviceHandle.ReadConnections(folder).Contains(AMDeviceInterface.WiFi);
                }
            }

            return false;
        }
    }
}
