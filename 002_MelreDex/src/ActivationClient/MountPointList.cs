using System.Runtime.Serialization;

namespace ActivationClient
{
	/// <summary>
	/// Result of IPSDataService.GetMountPoints for one device.
	/// </summary>
	[DataContract]
	[KnownType(typeof(MountPointDetails))]
	public class MountPointList
	{
		[DataMember]
		public string Udid { get; set; }

		[DataMember]
		public MountPointInfo[] MountPoints { get; set; }
	}
}
