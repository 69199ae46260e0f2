using System.Runtime.Serialization;

namespace ActivationClient
{
	/// <summary>
	/// Result of IPSDataService.GetDevices: one entry per stored device; null when none is stored.
	/// </summary>
	[DataContract]
	public class DeviceList
	{
		[DataMember]
		public DeviceInfo[] Devices { get; set; }
	}
}
