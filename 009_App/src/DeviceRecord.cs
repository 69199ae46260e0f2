namespace App
{
    /// <summary>
    /// One device the service has seen, with its settings and mount points.
    /// </summary>
    public class DeviceRecord
    {
        public string Udid { get; set; }

        public string Name { get; set; }

        public bool NameConfirmed { get; set; }

        public string ProductType { get; set; }

        public string HardwareModel { get; set; }

        public string ModelNumber { get; set; }

        /// <summary>The iOS version last reported by the device.</summary>
        public string ProductVersion { get; set; }

        public byte[] PairingRecord { get; set; }

        public bool IsTrusted { get; set; }

        public bool WiFiEnabled { get; set; }

        public bool RemountOnConnect { get; set; }

        public ulong TransferredBytes { get; set; }

        public MountPointCollection MountPoints { get; set; }
    }
}
