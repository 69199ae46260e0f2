/*
 * Declares a one-way WCF contract that hands a Google Analytics measurement to a tracking service
 * without waiting for a reply.
 */
namespace MelreDex.WCFServices.TrackService
{
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://services.contracts.example/phonestick", Name="ITrackService")]
    public interface ITrackService
    {
        
        [System.ServiceModel.OperationContractAttribute(Name="SendTrack", IsOneWay=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MelreDex.TrackReporting.TrackMeasurement))]
        void SendTrack(GoogleAnalytics.MeasurementProtocol.Measurements.IMeasurement measurement);
    }
}
