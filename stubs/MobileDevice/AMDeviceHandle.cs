// Stand-in for Apple's mobile-device library: one attached device (an AMDevice reference) over its folder (see
// MobileDeviceLibrary.cs): its properties, pairing record, apps and AFC services.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace MobileDevice
{
    public sealed class AMDeviceHandle : SafeHandle
    {
        internal AMDeviceHandle(IntPtr handle, string folder, AMDeviceInterface interfaceType)
            : base(IntPtr.Zero, true)
        {
            this.SetHandle(handle);
            this.Folder = folder;
            this.InterfaceType = interfaceType;
            this.IsConnected = true;
        }

        internal string Folder { get; private set; }

        public AMDeviceInterface InterfaceType { get; private set; }

        /// <summary>False once the device is detached.</summary>
        public bool IsConnected { get; internal set; }

        public string Identifier
        {
            get { return Path.GetFileName(this.Folder); }
        }

        public override bool IsInvalid
        {
            get { return this.handle == IntPtr.Zero; }
        }

        protected override bool ReleaseHandle()
        {
            return true;
        }

        /// <summary>A device property, or null when the device does not report it.</summary>
        public string CopyValue(string key)
        {
            string value;
            return ReadProperties(Path.Combine(this.Folder, MobileDeviceLibrary.PropertiesFile)).TryGetValue(key, out value) ? value : null;
        }

        public byte[] GetPairingRecord()
        {
            string file = Path.Combine(this.Folder, MobileDeviceLibrary.PairingRecordFile);
            return File.Exists(file) ? File.ReadAllBytes(file) : null;
        }

        /// <summary>The installed apps by identifier, each with its properties (Name, Hidden).</summary>
        public Dictionary<string, Dictionary<string, string>> LookupApplications()
        {
            var applications = new Dictionary<string, Dictionary<string, string>>();
            string folder = Path.Combine(this.Folder, "Applications");
            if (Directory.Exists(folder))
            {
                foreach (string application in Directory.GetDirectories(folder))
                {
                    applications[Path.GetFileName(application)] = ReadProperties(Path.Combine(application, "app.properties"));
                }
            }

            return applications;
        }

        /// <summary>The app's icon image, or null.</summary>
        public byte[] CopyApplicationIcon(string identifier)
        {
            string file = Path.Combine(this.Folder, "Applications", identifier, "icon.png");
            return File.Exists(file) ? File.ReadAllBytes(file) : null;
        }

        /// <summary>Opens an AFC service; the identifier names the app for a container. Null when the device is gone
        /// or the service is not there.</summary>
        public AfcConnection StartAfc(AfcService service, string identifier)
        {
            string root;
            switch (service)
            {
                case AfcService.Media:
                    root = Path.Combine(this.Folder, "Media");
                    break;
                case AfcService.Root:
                    root = Path.Combine(this.Folder, "Root");
                    break;
                default:
                    root = Path.Combine(this.Folder, "Applications", identifier, "Container");
                    break;
            }

            return this.IsConnected && Directory.Exists(root) ? new AfcConnection(root) : null;
        }

        internal static List<AMDeviceInterface> ReadConnections(string folder)
        {
            var connections = new List<AMDeviceInterface>();
            string value;
            if (!ReadProperties(Path.Combine(folder, MobileDeviceLibrary.PropertiesFile)).TryGetValue("Connections", out value))
            {
                value = "USB";
            }

            foreach (string connection in value.Split(','))
            {
                AMDeviceInterface interfaceType;
                if (Enum.TryParse(connection.Trim(), true, out interfaceType) && !connections.Contains(interfaceType))
                {
                    connections.Add(interfaceType);
                }
            }

            return connections;
        }

        private static Dictionary<string, string> ReadProperties(string file)
        {
            var properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (File.Exists(file))
            {
                foreach (string line in File.ReadAllLines(file))
                {
                    int separator = line.IndexOf('=');
                    if (separator > 0)
                    {
                        properties[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
                    }
                }
            }

            return properties;
        }
    }
}
