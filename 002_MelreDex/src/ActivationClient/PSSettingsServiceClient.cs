/*
 * Forwards each settings read, write and subscription call of the PSSettings service contract to a
 * WCF duplex channel and returns the service's answer unchanged. Because the base is a duplex
 * client, the same channel also carries change notifications back to the callback object given at
 * construction. No method adds caching, validation or retries, so every getter is a round trip to
 * the service.
 */
namespace ActivationClient {
    
    /// <summary>
    /// Implementing the contract interface as well as wrapping it lets callers hold this proxy
    /// wherever an IPSSettingsService is expected.
    /// </summary>
    public class PSSettingsServiceClient : System.ServiceModel.DuplexClientBase<MelreDex.WCFServices.PSSettingsService.IPSSettingsService>, MelreDex.WCFServices.PSSettingsService.IPSSettingsService {
        
        /// <summary>
        /// Wrapping the subscriber in an InstanceContext makes it the object on which the service's
        /// callback calls are dispatched.
        /// </summary>
        public PSSettingsServiceClient(MelreDex.WCFServices.PSSettingsService.IPSSettingsServiceChangesSubscriber subscriber, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                this(new System.ServiceModel.InstanceContext(subscriber), binding, remoteAddress) {
        }
        
        public PSSettingsServiceClient(System.ServiceModel.InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, binding, remoteAddress) {
        }

		/// <summary>
		/// The bool comes straight from the service; channel or transport failures surface as
		/// exceptions from the call, not as a false result.
		/// </summary>
		public bool SubscribeToPSSettingsChanges(string subscriberId) {
			return base.Channel.SubscribeToPSSettingsChanges(subscriberId);
		}

		public void UnsubscribeFromPSSettingsChanges(string subscriberId) {
			base.Channel.UnsubscribeFromPSSettingsChanges(subscriberId);
		}

		public bool GetShowAutoPlay() {
			return base.Channel.GetShowAutoPlay();
		}

		public void SetShowAutoPlay(bool value) {
			base.Channel.SetShowAutoPlay(value);
		}

		public bool GetShowTrayApp() {
			return base.Channel.GetShowTrayApp();
		}

		public void SetShowTrayApp(bool value) {
			base.Channel.SetShowTrayApp(value);
		}

		/// <summary>
		/// Run numbers, like the tutorial and attention flags below, are stored per name, so the
		/// same name must be used when reading and writing.
		/// </summary>
		public int GetProgramRunNumber(string name) {
			return base.Channel.GetProgramRunNumber(name);
		}

		public void SetProgramRunNumber(string name, int value) {
			base.Channel.SetProgramRunNumber(name, value);
		}

		public bool GetEnableExtendedLogs() {
			return base.Channel.GetEnableExtendedLogs();
		}

		public void SetEnableExtendedLogs(bool value) {
			base.Channel.SetEnableExtendedLogs(value);
		}

		/// <summary>
		/// Distributor and last activation number have no setter here, so this client can only read
		/// them.
		/// </summary>
		public string GetDistributor() {
			return base.Channel.GetDistributor();
		}

		public string GetLastActivationNumber() {
			return base.Channel.GetLastActivationNumber();
		}

		public bool GetShowWelcomeScreen() {
			return base.Channel.GetShowWelcomeScreen();
		}

		public void SetShowWelcomeScreen(bool value) {
			base.Channel.SetShowWelcomeScreen(value);
		}

		public bool GetIsShownMountTutorialTracks(string name) {
			return base.Channel.GetIsShownMountTutorialTracks(name);
		}

		public void SetIsShownMountTutorialTracks(string name, bool value) {
			base.Channel.SetIsShownMountTutorialTracks(name, value);
		}

		public bool GetIsShownMountTutorialBooks(string name) {
			return base.Channel.GetIsShownMountTutorialBooks(name);
		}

		public void SetIsShownMountTutorialBooks(string name, bool value) {
			base.Channel.SetIsShownMountTutorialBooks(name, value);
		}

		public bool GetIsShownMountTutorialUSB(string name) {
			return base.Channel.GetIsShownMountTutorialUSB(name);
		}

		public void SetIsShownMountTutorialUSB(string name, bool value) {
			base.Channel.SetIsShownMountTutorialUSB(name, value);
		}

		public bool GetShowReadWriteAttention(string name) {
			return base.Channel.GetShowReadWriteAttention(name);
		}

		public void SetShowReadWriteAttention(string name, bool value) {
			base.Channel.SetShowReadWriteAttention(name, value);
		}

		public bool GetShowDRMAttention(string name) {
			return base.Channel.GetShowDRMAttention(name);
		}

		public void SetShowDRMAttention(string name, bool value) {
			base.Channel.SetShowDRMAttention(name, value);
		}

		public bool GetShowWiFiMessage(string name) {
			return base.Channel.GetShowWiFiMessage(name);
		}

		public void SetShowWiFiMessage(string name, bool value) {
			base.Channel.SetShowWiFiMessage(name, value);
		}

		/// <summary>
		/// Like every call here, this blocks until the service replies.
		/// </summary>
		public bool IsUpdated() {
			return base.Channel.IsUpdated();
		}
    }
}
