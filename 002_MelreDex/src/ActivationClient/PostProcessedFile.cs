using System.Runtime.Serialization;

namespace ActivationClient
{
	/// <summary>
	/// A file on a mounted drive whose post-processing started; Context matches its start with
	/// its finish.
	/// </summary>
	[DataContract]
	public class PostProcessedFile
	{
		[DataMember]
		public string DriveFileSystemPath { get; set; }

		[DataMember]
		public int Context { get; set; }
	}
}
