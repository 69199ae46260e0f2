/*
 * Defines the duplex WCF settings contract. Clients read and write individual settings, and they
 * register with a subscriber id to receive change notifications through
 * IPSSettingsServiceChangesSubscriber on the same channel. Getters are request-reply and return a
 * value. Every setter is one-way, so a setter call returns without confirming the write or
 * reporting a fault. Some settings are single values, while others are addressed by a name
 * argument.
 */
namespace MelreDex.WCFServices.PSSettingsService
{
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://services.contracts.example/phonestick", Name="IPSSettingsService", CallbackContract=typeof(IPSSettingsServiceChangesSubscriber))]
    public interface IPSSettingsService
    {
        
        /// <summary>
        /// Returns a bool to the caller. UnsubscribeFromPSSettingsChanges takes the same
        /// subscriberId string.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Name="SubscribeToPSSettingsChanges")]
        bool SubscribeToPSSettingsChanges(string subscriberId);

        [System.ServiceModel.OperationContractAttribute(Name="UnsubscribeFromPSSettingsChanges")]
        void UnsubscribeFromPSSettingsChanges(string subscriberId);

        [System.ServiceModel.OperationContractAttribute(Name="GetShowAutoPlay")]
        bool GetShowAutoPlay();

        /// <summary>
        /// Because this call is one-way, a caller that needs to confirm the stored value must call
        /// GetShowAutoPlay afterwards.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Name="SetShowAutoPlay", IsOneWay=true)]
        void SetShowAutoPlay(bool value);
        
        [System.ServiceModel.OperationContractAttribute(Name="GetEnableExtendedLogs")]
        bool GetEnableExtendedLogs();

        [System.ServiceModel.OperationContractAttribute(Name="SetEnableExtendedLogs", IsOneWay=true)]
        void SetEnableExtendedLogs(bool value);
        
        [System.ServiceModel.OperationContractAttribute(Name="GetShowTrayApp")]
        bool GetShowTrayApp();

        [System.ServiceModel.OperationContractAttribute(Name="SetShowTrayApp", IsOneWay=true)]
        void SetShowTrayApp(bool value);
        
        /// <summary>
        /// Run numbers are ints addressed by a name string. Get and Set come as a pair, and the
        /// setter is one-way.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Name="GetProgramRunNumber")]
        int GetProgramRunNumber(string name);
        
        [System.ServiceModel.OperationContractAttribute(Name="SetProgramRunNumber", IsOneWay=true)]
        void SetProgramRunNumber(string name, int value);
        
        /// <summary>
        /// The distributor and the last activation number are read-only through this contract,
        /// since it declares no setter for either. Both come back as strings.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Name="GetDistributor")]
        string GetDistributor();
        
        [System.ServiceModel.OperationContractAttribute(Name="GetLastActivationNumber")]
        string GetLastActivationNumber();
        
        [System.ServiceModel.OperationContractAttribute(Name="GetShowWelcomeScreen")]
        bool GetShowWelcomeScreen();

        [System.ServiceModel.OperationContractAttribute(Name="SetShowWelcomeScreen", IsOneWay=true)]
        void SetShowWelcomeScreen(bool value);
        
        /// <summary>
        /// The mount-tutorial, attention and WiFi-message flags each come as a Get/Set pair
        /// addressed by a name argument. In every pair the getter is request-reply and the setter
        /// is one-way.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Name="GetIsShownMountTutorialTracks")]
        bool GetIsShownMountTutorialTracks(string name);
        
        [System.ServiceModel.OperationContractAttribute(Name="SetIsShownMountTutorialTracks", IsOneWay=true)]
        void SetIsShownMountTutorialTracks(string name, bool value);
        
        [System.ServiceModel.OperationContractAttribute(Name="GetIsShownMountTutorialBooks")]
        bool GetIsShownMountTutorialBooks(string name);
        
        [System.ServiceModel.OperationContractAttribute(Name="SetIsShownMountTutorialBooks", IsOneWay=true)]
        void SetIsShownMountTutorialBooks(string name, bool value);
        
        [System.ServiceModel.OperationContractAttribute(Name="GetIsShownMountTutorialUSB")]
        bool GetIsShownMountTutorialUSB(string name);
        
        [System.ServiceModel.OperationContractAttribute(Name="SetIsShownMountTutorialUSB", IsOneWay=true)]
        void SetIsShownMountTutorialUSB(string name, bool value);
        
        [System.ServiceModel.OperationContractAttribute(Name="GetShowReadWriteAttention")]
        bool GetShowReadWriteAttention(string name);

        [System.ServiceModel.OperationContractAttribute(Name="SetShowReadWriteAttention", IsOneWay=true)]
        void SetShowReadWriteAttention(string name, bool value);
        
        [System.ServiceModel.OperationContractAttribute(Name="GetShowDRMAttention")]
        bool GetShowDRMAttention(string name);

        [System.ServiceModel.OperationContractAttribute(Name="SetShowDRMAttention", IsOneWay=true)]
        void SetShowDRMAttention(string name, bool value);
        
        [System.ServiceModel.OperationContractAttribute(Name="GetShowWiFiMessage")]
        bool GetShowWiFiMessage(string name);

        [System.ServiceModel.OperationContractAttribute(Name="SetShowWiFiMessage", IsOneWay=true)]
        void SetShowWiFiMessage(string name, bool value);

        /// <summary>
        /// A request-reply query with no arguments that returns a bool.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Name="IsUpdated")]
        bool IsUpdated();
    }

    /// <summary>
    /// The client implements this callback side of the settings contract. Only ShowAutoPlay and
    /// ShowTrayApp changes are pushed to it, so every other setting can be observed only by calling
    /// its getter.
    /// </summary>
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://services.contracts.example/phonestick", Name="IPSSettingsServiceChangesSubscriber")]
    public interface IPSSettingsServiceChangesSubscriber
    {
        /// <summary>
        /// Both notifications are one-way, so the service does not wait for the client to handle
        /// them.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Name="OnShowAutoPlayChanged", IsOneWay=true)]
        void OnShowAutoPlayChanged(bool newValue);

        [System.ServiceModel.OperationContractAttribute(Name="OnShowTrayAppChanged", IsOneWay=true)]
        void OnShowTrayAppChanged(bool newValue);
    }
}
