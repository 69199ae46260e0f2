using System;
using System.ServiceModel;
using MelreDex.WCFServices;
using MelreDex.WCFServices.PSSettingsService;

namespace MelreDex.Mount.Service
{
	/// <summary>
	/// Client of the service's settings contract (IPSSettingsService), on the channel of its base
	/// DuplexServiceClient; the service's changes are raised here as events, on the WCF thread.
	/// A call without a service returns the type's default.
	/// </summary>
	[CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
	public sealed class SettingsServiceClient : DuplexServiceClient<IPSSettingsService>, IPSSettingsServiceChangesSubscriber
	{
		/// <summary>
		/// The only instance, since the constructor is private; it is created when the type is
		/// first used.
		/// </summary>
		private static readonly SettingsServiceClient current = new SettingsServiceClient();
		public static SettingsServiceClient Current
		{
			get { return current; }
		}

		private SettingsServiceClient()
		{
		}

		protected override Uri Address
		{
			get { return WcfUriProvider.GetPsSettingsServiceUri(); }
		}

		/// <summary>
		/// Registers this client for settings-change callbacks under SubscriberId and returns the
		/// service's answer unchanged.
		/// </summary>
		protected override bool Subscribe(IPSSettingsService service)
		{
			return service.SubscribeToPSSettingsChanges(SubscriberId);
		}

		/// <summary>
		/// Only these two settings are pushed by the service, and they arrive on WCF threads. Any
		/// other setting changed elsewhere must be read again with its getter.
		/// </summary>
		public event Action<bool> ShowAutoPlayChanged;
		public event Action<bool> ShowTrayAppChanged;

		public bool GetShowAutoPlay()
		{
			return Call(service => service.GetShowAutoPlay());
		}

		public void SetShowAutoPlay(bool value)
		{
			Call(service => service.SetShowAutoPlay(value));
		}

		public bool GetEnableExtendedLogs()
		{
			return Call(service => service.GetEnableExtendedLogs());
		}

		public void SetEnableExtendedLogs(bool value)
		{
			Call(service => service.SetEnableExtendedLogs(value));
		}

		public bool GetShowTrayApp()
		{
			return Call(service => service.GetShowTrayApp());
		}

		public void SetShowTrayApp(bool value)
		{
			Call(service => service.SetShowTrayApp(value));
		}

		/// <summary>
		/// Run numbers are kept per name, so the getter and setter must be given the same name
		/// string to refer to one value.
		/// </summary>
		public int GetProgramRunNumber(string name)
		{
			return Call(service => service.GetProgramRunNumber(name));
		}

		public void SetProgramRunNumber(string name, int value)
		{
			Call(service => service.SetProgramRunNumber(name, value));
		}

		public string GetDistributor()
		{
			return Call(service => service.GetDistributor());
		}

		public string GetLastActivationNumber()
		{
			return Call(service => service.GetLastActivationNumber());
		}

		public bool GetShowWelcomeScreen()
		{
			return Call(service => service.GetShowWelcomeScreen());
		}

		public void SetShowWelcomeScreen(bool value)
		{
			Call(service => service.SetShowWelcomeScreen(value));
		}

		/// <summary>
		/// The tutorial and attention flags below are also kept per name; each Get pairs with the
		/// Set of the same name.
		/// </summary>
		public bool GetIsShownMountTutorialTracks(string name)
		{
			return Call(service => service.GetIsShownMountTutorialTracks(name));
		}

		public void SetIsShownMountTutorialTracks(string name, bool value)
		{
			Call(service => service.SetIsShownMountTutorialTracks(name, value));
		}

		public bool GetIsShownMountTutorialBooks(string name)
		{
			return Call(service => service.GetIsShownMountTutorialBooks(name));
		}

		public void SetIsShownMountTutorialBooks(string name, bool value)
		{
			Call(service => service.SetIsShownMountTutorialBooks(name, value));
		}

		public bool GetIsShownMountTutorialUSB(string name)
		{
			return Call(service => service.GetIsShownMountTutorialUSB(name));
		}

		public void SetIsShownMountTutorialUSB(string name, bool value)
		{
			Call(service => service.SetIsShownMountTutorialUSB(name, value));
		}

		public bool GetShowReadWriteAttention(string name)
		{
			return Call(service => service.GetShowReadWriteAttention(name));
		}

		public void SetShowReadWriteAttention(string name, bool value)
		{
			Call(service => service.SetShowReadWriteAttention(name, value));
		}

		public bool GetShowDRMAttention(string name)
		{
			return Call(service => service.GetShowDRMAttention(name));
		}

		public void SetShowDRMAttention(string name, bool value)
		{
			Call(service => service.SetShowDRMAttention(name, value));
		}

		public bool GetShowWiFiMessage(string name)
		{
			return Call(service => service.GetShowWiFiMessage(name));
		}

		public void SetShowWiFiMessage(string name, bool value)
		{
			Call(service => service.SetShowWiFiMessage(name, value));
		}

		public bool IsUpdated()
		{
			return Call(service => service.IsUpdated());
		}

		void IPSSettingsServiceChangesSubscriber.OnShowAutoPlayChanged(bool newValue)
		{
			Raise(ShowAutoPlayChanged, newValue);
		}

		void IPSSettingsServiceChangesSubscriber.OnShowTrayAppChanged(bool newValue)
		{
			Raise(ShowTrayAppChanged, newValue);
		}
	}
}
