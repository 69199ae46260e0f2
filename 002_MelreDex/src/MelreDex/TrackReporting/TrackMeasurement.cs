using System.Runtime.Serialization;
using GoogleAnalytics.MeasurementProtocol.Measurements;

namespace MelreDex.TrackReporting
{
	/// <summary>
	/// A track a client program sends to the service's track contract.
	/// </summary>
	[DataContract]
	public class TrackMeasurement : IMeasurement
	{
		[DataMember]
		public TrackTypes TrackType { get; set; }

		[DataMember]
		public string[] Args { get; set; }
	}
}
