using System.Runtime.Serialization;

namespace ActivationClient
{
	/// <summary>
	/// Result of IPSDataService.GetApplications; Applications is null when the device has none.
	/// </summary>
	[DataContract]
	public class ApplicationList
	{
		[DataMember]
		public ApplicationInfo[] Applications { get; set; }
	}
}
