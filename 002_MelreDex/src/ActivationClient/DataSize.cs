using System.Runtime.Serialization;

namespace ActivationClient
{
	/// <summary>
	/// A pair of byte counts: the transferred bytes and their limit, or the used and free space of
	/// a device.
	/// </summary>
	[DataContract]
	public class DataSize
	{
		[DataMember]
		public ulong TransferredBytesOfSpaceReservation { get; set; }

		[DataMember]
		public ulong BytesReservedForTransfer { get; set; }
	}
}
