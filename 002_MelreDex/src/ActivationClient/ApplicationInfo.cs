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

		/// <summary>
		/// The same application on the same device, whichever instance carries it.
		/// </summary>
		public static bool IsAppsEquals(ApplicationInfo app1, ApplicationInfo app2)
		{
			if (app1 == null || app2 == null)
				return app1 == app2;
			return app1.Udid == app2.Udid && app1.BundleId == app2.BundleId;
		}
	}
}
