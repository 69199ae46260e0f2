namespace App
{
    /// <summary>
    /// The stored devices.
    /// </summary>
    public class DeviceStateData
    {
        public DeviceRecordList Devices { get; set; }
    }
}
