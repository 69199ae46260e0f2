using System.Runtime.Serialization;
using MelreDex.Model;

namespace ActivationClient
{
	/// <summary>
	/// One mount point of a device; the App mount point travels as MountPointDetails.
	/// </summary>
	[DataContract]
	[KnownType(typeof(MountPointDetails))]
	public class MountPointInfo
	{
		[DataMember]
		public string Udid { get; set; }

		[DataMember]
		public MountPointType Type { get; set; }

		[DataMember]
		public bool Writable { get; set; }

		[DataMember]
		public bool Mounted { get; set; }

		[DataMember]
		public char DriveLetter { get; set; }

		[DataMember]
		public bool IsAutoRemount { get; set; }
	}
}
