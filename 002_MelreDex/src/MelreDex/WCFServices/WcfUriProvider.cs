using System;

namespace MelreDex.WCFServices
{
	/// <summary>
	/// The named-pipe addresses of the service's WCF endpoints, one per contract; the service hosts
	/// listen on them and the clients connect to them.
	/// </summary>
	public static class WcfUriProvider
	{
		private const string BaseAddress = "net.pipe://localhost/PhoneStick/";

		private static Uri Get(string serviceName)
		{
			return new Uri(BaseAddress + serviceName);
		}

		public static Uri GetLoggingServiceUri() { return Get("LoggingService"); }

		public static Uri GetErrorReportingServiceUri() { return Get("ErrorReportingService"); }

		public static Uri GetTrackServiceUri() { return Get("TrackService"); }

		public static Uri GetPsDataServiceUri() { return Get("PSDataService"); }

		public static Uri GetActivationServiceUri() { return Get("ActivationService"); }

		public static Uri GetDataSizesServiceUri() { return Get("DataSizesService"); }

		public static Uri GetPsSettingsServiceUri() { return Get("PSSettingsService"); }

		public static Uri GetUpdateServiceUri() { return Get("UpdateService"); }

		public static Uri GetLifetimeServiceUri() { return Get("LifetimeService"); }

		public static Uri GetDriveMessagesServiceUri() { return Get("DriveMessagesService"); }
	}
}
