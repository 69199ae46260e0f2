using System.Runtime.Serialization;

namespace ActivationClient
{
	/// <summary>
	/// The App mount point: a mount point with the application it shows.
	/// </summary>
	[DataContract]
	public class MountPointDetails : MountPointInfo
	{
		[DataMember]
		public ApplicationInfo Application { get; set; }
	}
}
