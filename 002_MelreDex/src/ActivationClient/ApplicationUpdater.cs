using System;
using System.Globalization;
using System.ServiceModel;
using MelreDex.WCFServices;
using MelreDex.WCFServices.UpdateService;

namespace ActivationClient
{
	/// <summary>
	/// Client side of the update service: whether a downloaded update waits, when the service last
	/// checked, and the request to install. The service checks, downloads and installs.
	/// </summary>
	[CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
	public class ApplicationUpdater : IUpdateServiceEventsSubscriber
	{
		private static readonly object sync = new object();
		private static ApplicationUpdater current;

		private readonly string subscriberId = Guid.NewGuid().ToString();
		private UpdateServiceDuplexClient proxy;
		private bool isInitialized;

		/// <summary>
		/// The shared instance; while it is not connected, each access tries to connect again.
		/// </summary>
		public static ApplicationUpdater Current
		{
			get
			{
				lock (sync)
				{
					if (current == null)
						current = new ApplicationUpdater();
				}
				if (!current.isInitialized)
					current.Connect();

				return current;
			}
		}

		public bool IsInitialized
		{
			get { return isInitialized; }
		}

		public bool UpdateAvailable { get; private set; }

		public DateTime? LastCheckDate { get; private set; }

		public event Action<Version> NewVersionAvailable;

		public event Action<DateTime?> LastCheckDateChanged;

		public bool Connect()
		{
			lock (this)
			{
				if (isInitialized)
					return true;

				try
				{
					proxy = new UpdateServiceDuplexClient(this, PipeBindingFactory.Create(NetNamedPipeSecurityMode.Transport), new EndpointAddress(WcfUriProvider.GetUpdateServiceUri()));
					proxy.Open();
					proxy.InnerChannel.Faulted += (s, e) => isInitialized = false;
					proxy.InnerChannel.Closed += (s, e) => isInitialized = false;

					if (!proxy.SubscribeToUpdateEvents(subscriberId))
					{
						proxy.Abort();
						return false;
					}

					UpdateAvailable = proxy.GetIsUpdateAvailable();
					LastCheckDate = ParseCheckTime(proxy.GetLastUpdateCheckTime());
					isInitialized = true;
				}
				catch (Exception)
				{
					try
					{
						if (proxy != null)
							proxy.Abort();
					}
					catch (Exception)
					{
					}
					isInitialized = false;
				}

				return isInitialized;
			}
		}

		/// <summary>
		/// One-way: a failure comes back through OnInstallUpdateFailed.
		/// </summary>
		public void InstallUpdate()
		{
			try
			{
				proxy.InstallUpdate();
			}
			catch (Exception)
			{
				isInitialized = false;
			}
		}

		/// <summary>
		/// The service sends the time in its settings' text form "yyyy/MM/dd HH:mm".
		/// </summary>
		private static DateTime? ParseCheckTime(string text)
		{
			DateTime time;
			if (DateTime.TryParseExact(text, "yyyy'/'MM'/'dd HH':'mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
				return time;

			return null;
		}

		void IUpdateServiceEventsSubscriber.OnUpdateDownloaded(Version newVersion)
		{
			UpdateAvailable = true;

			var handler = NewVersionAvailable;
			if (handler != null)
				handler(newVersion);
		}

		void IUpdateServiceEventsSubscriber.OnLastUpdateCheckTimeChanged(string newValue)
		{
			LastCheckDate = ParseCheckTime(newValue);

			var handler = LastCheckDateChanged;
			if (handler != null)
				handler(LastCheckDate);
		}

		void IUpdateServiceEventsSubscriber.OnInstallUpdateStarting()
		{
		}

		void IUpdateServiceEventsSubscriber.OnInstallUpdateFailed(int errorCode)
		{
		}
	}
}
