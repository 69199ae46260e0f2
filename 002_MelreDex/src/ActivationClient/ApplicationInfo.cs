using System.Runtime.Serialization;

namespace ActivationClient
{
	/// <summary>
	/// An application on a device; Icon holds a JPEG when it was asked for.
	/// </summary>
	[DataContract]
	public class ApplicationInfo
	{
		[DataMember]
		public string Udid { get; set; }

		[DataMember]
		public string BundleId { get; set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public byte[] Icon { get; set; }
	}
}
