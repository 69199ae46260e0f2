/*
 * XML-serialized mount point types; values 1 to 7 match MountPointType's names and numbers.
 */
using System.Xml.Serialization;

namespace ActivationClient
{
	[XmlRoot("MountPointType")]
	public enum XmlMountPointType
	{
		USB = 1,
		Media = 2,
		Root = 3,
		Application = 4,
		Tracks = 5,
		Books = 6,
		Photos = 7,
	}
}
