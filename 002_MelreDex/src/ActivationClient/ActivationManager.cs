using System;
using System.Globalization;
using System.ServiceModel;
using MelreDex.WCFServices;
using MelreDex.WCFServices.ActivationService;

namespace ActivationClient
{
	/// <summary>
	/// Client side of the activation service for every client program: the licence state the
	/// service reports, its change and error callbacks, and activation requests. The service
	/// decides everything; this class only carries its answers.
	/// </summary>
	[CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
	public class ActivationManager : IActivationServiceChangesSubscriber
	{
		private static readonly object sync = new object();
		private static ActivationManager current;

		private readonly string subscriberId = Guid.NewGuid().ToString();
		private ActivationServiceProxy proxy;
		private bool isInitialized;
		private string licenseExpirationDateText;

		/// <summary>
		/// The shared instance; while it is not connected, each access tries to connect again, so a
		/// service started later is picked up.
		/// </summary>
		public static ActivationManager Current
		{
			get
			{
				lock (sync)
				{
					if (current == null)
						current = new ActivationManager();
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

		public bool IsActivated { get; private set; }

		public string LicenseType { get; private set; }

		public string LicenseExpirationVersion { get; private set; }

		/// <summary>
		/// The service sends the date as text in the form "dd.MM.yy HH:mm"; null when it sends none.
		/// </summary>
		public DateTime? LicenseExpirationDate { get; private set; }

		public string ShorUserName { get; private set; }

		public event Common.Core.Action<bool, string, string, string> LicenseInfoChanged;

		public event Action<int> ActivationErrorOccurred;

		public bool Connect()
		{
			lock (this)
			{
				if (isInitialized)
					return true;

				try
				{
					proxy = new ActivationServiceProxy(this, PipeBindingFactory.Create(NetNamedPipeSecurityMode.Transport), new EndpointAddress(WcfUriProvider.GetActivationServiceUri()));
					proxy.Open();
					proxy.InnerChannel.Faulted += (s, e) => isInitialized = false;
					proxy.InnerChannel.Closed += (s, e) => isInitialized = false;

					if (!proxy.SubscribeToActivationChanges(subscriberId))
					{
						proxy.Abort();
						return false;
					}

					SetLicenseInfo(proxy.GetIsActivated(), proxy.GetLicenseType(), proxy.GetLicenseExpirationVersion(), proxy.GetLicenseExpirationDate());
					ShorUserName = proxy.GetShorUserName();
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
		/// One-way: the outcome comes back through LicenseInfoChanged or ActivationErrorOccurred.
		/// When the service cannot be reached, the licence info is passed on again unchanged, as
		/// the service does for a network failure.
		/// </summary>
		public void Activate(string actNumber, string email)
		{
			try
			{
				proxy.Activate(actNumber, email);
			}
			catch (Exception)
			{
				isInitialized = false;
				var handler = LicenseInfoChanged;
				if (handler != null)
					handler(IsActivated, LicenseType, LicenseExpirationVersion, licenseExpirationDateText);
			}
		}

		private void SetLicenseInfo(bool isActivated, string licenseType, string licenseExpirationVersion, string licenseExpirationDate)
		{
			DateTime date;
			IsActivated = isActivated;
			LicenseType = licenseType;
			LicenseExpirationVersion = licenseExpirationVersion;
			licenseExpirationDateText = licenseExpirationDate;
			LicenseExpirationDate = DateTime.TryParseExact(licenseExpirationDate, "dd.MM.yy HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
				? date : (DateTime?)null;
		}

		void IActivationServiceChangesSubscriber.OnLicenseInfoChanged(bool isActivated, string licenseType, string licenseExpirationVersion, string licenseExpirationDate)
		{
			SetLicenseInfo(isActivated, licenseType, licenseExpirationVersion, licenseExpirationDate);

			var handler = LicenseInfoChanged;
			if (handler != null)
				handler(isActivated, licenseType, licenseExpirationVersion, licenseExpirationDate);
		}

		void IActivationServiceChangesSubscriber.OnActivationErrorOccurred(int errorCode)
		{
			var handler = ActivationErrorOccurred;
			if (handler != null)
				handler(errorCode);
		}
	}
}
