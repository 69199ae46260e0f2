using System.Collections.Generic;
using MobileDevice;

namespace App
{
    /// <summary>
    /// One app installed on a device, as the device's app list reports it.
    /// </summary>
    public class ApplicationRecord
    {
        private readonly AMDeviceHandle device;

        public ApplicationRecord(AMDeviceHandle device, string identifier, Dictionary<string, string> properties)
        {
            string value;
            this.device = device;
            this.Identifier = identifier;
            this.Name = properties.TryGetValue("Name", out value) ? value : identifier;
            this.IsHidden = properties.TryGetValue("Hidden", out value) && bool.TryParse(value, out bool hidden) && hidden;
        }

        public string Identifier { get; private set; }

        public string Name { get; private set; }

        public bool IsHidden { get; private set; }

        /// <summary>The app's icon image as the device gives it, or null.</summary>
        public byte[] GetIconData()
        {
            return this.device.CopyApplicationIcon(this.Identifier);
        }
    }
}
