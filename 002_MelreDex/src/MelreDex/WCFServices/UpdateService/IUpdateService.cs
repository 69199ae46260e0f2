/*
 * Defines the duplex WCF update contract. Clients query update availability, version and last
 * check time, request installation, and register with a subscriber id for update events. Those
 * events are delivered through IUpdateServiceEventsSubscriber on the same channel.
 */
namespace MelreDex.WCFServices.UpdateService
{
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://services.contracts.example/phonestick", Name="IUpdateService", CallbackContract=typeof(IUpdateServiceEventsSubscriber))]
    public interface IUpdateService
    {
        /// <summary>
        /// Returns a bool. UnsubscribeFromUpdateEvents takes the same subscriberId string.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Name="SubscribeToUpdateEvents")]
        bool SubscribeToUpdateEvents(string subscriberId);

        [System.ServiceModel.OperationContractAttribute(Name="UnsubscribeFromUpdateEvents")]
        void UnsubscribeFromUpdateEvents(string subscriberId);

        [System.ServiceModel.OperationContractAttribute(Name="GetIsUpdateAvailable")]
        bool GetIsUpdateAvailable();
        
        /// <summary>
        /// The version comes back as a System.Version. The last check time is a plain string, in
        /// whatever format the service writes.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Name="GetUpdateVersion")]
        System.Version GetUpdateVersion();
        
        [System.ServiceModel.OperationContractAttribute(Name="GetLastUpdateCheckTime")]
        string GetLastUpdateCheckTime();

        /// <summary>
        /// One-way, so this call returns without a result. OnInstallUpdateStarting and
        /// OnInstallUpdateFailed are the callback operations that report the install starting or
        /// failing.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Name="InstallUpdate", IsOneWay=true)]
        void InstallUpdate();
    }

    [System.ServiceModel.ServiceContractAttribute(Namespace="http://services.contracts.example/phonestick", Name="IUpdateServiceEventsSubscriber")]
    public interface IUpdateServiceEventsSubscriber
    {
        [System.ServiceModel.OperationContractAttribute(Name="OnUpdateDownloaded", IsOneWay=true)]
        void OnUpdateDownloaded(System.Version newVersion);

        [System.ServiceModel.OperationContractAttribute(Name="OnLastUpdateCheckTimeChanged", IsOneWay=true)]
        void OnLastUpdateCheckTimeChanged(string newValue);

        [System.ServiceModel.OperationContractAttribute(Name="OnInstallUpdateStarting", IsOneWay=true)]
        void OnInstallUpdateStarting();

        /// <summary>
        /// A failure reaches the subscriber only as an int error code.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Name="OnInstallUpdateFailed", IsOneWay=true)]
        void OnInstallUpdateFailed(int errorCode);
    }
}
