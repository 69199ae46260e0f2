// Stand-in for the GoogleAnalytics.MeasurementProtocol library's IMeasurement (not served by NuGet).
// Only 002's ITrackService names it, as a parameter type; nothing calls a member of it.
namespace GoogleAnalytics.MeasurementProtocol.Measurements
{
    public interface IMeasurement
    {
    }
}
