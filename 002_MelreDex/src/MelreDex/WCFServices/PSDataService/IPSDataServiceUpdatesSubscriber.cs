/*
 * Declares the one-way WCF contract through which device, application and mount-point changes are
 * pushed to a listener. Device events identify the device by a udid string, application events
 * carry an ActivationClient.ApplicationInfo, and mount-point events carry an
 * ActivationClient.MountPointInfo. Every operation is one-way, so the sender does not wait for the
 * listener, and the listener cannot send back a result or a fault.
 */
namespace MelreDex.WCFServices.PSDataService
{
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://services.contracts.example/phonestick", Name="IPSDataServiceUpdatesSubscriber")]
    public interface IPSDataServiceUpdatesSubscriber
    {
        
        /// <summary>
        /// Each Name value, combined with the contract Namespace, fixes the operation's name on the
        /// wire. Renaming a C# method leaves the contract unchanged, but changing Name breaks peers
        /// built against the old contract.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Name="OnDeviceConnectionStateChanged", IsOneWay=true)]
        void OnDeviceConnectionStateChanged(string udid, ActivationClient.DriveFlags newValue);

        [System.ServiceModel.OperationContractAttribute(Name="OnDeviceDeleted", IsOneWay=true)]
        void OnDeviceDeleted(string udid);

        [System.ServiceModel.OperationContractAttribute(Name="OnDeviceRenamed", IsOneWay=true)]
        void OnDeviceRenamed(string udid, string newName);

        [System.ServiceModel.OperationContractAttribute(Name="OnIsWiFiEnabledChanged", IsOneWay=true)]
        void OnIsWiFiEnabledChanged(string udid, bool newValue);

        [System.ServiceModel.OperationContractAttribute(Name="OnApplicationInstalled", IsOneWay=true)]
        void OnApplicationInstalled(ActivationClient.ApplicationInfo app);

        [System.ServiceModel.OperationContractAttribute(Name="OnApplicationUninstalled", IsOneWay=true)]
        void OnApplicationUninstalled(ActivationClient.ApplicationInfo app);

        [System.ServiceModel.OperationContractAttribute(Name="OnWakeupStarted", IsOneWay=true)]
        void OnWakeupStarted(string udid);

        /// <summary>
        /// The connected flag is the only outcome a wakeup reports to the listener.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Name="OnWakeupFinished", IsOneWay=true)]
        void OnWakeupFinished(string udid, bool connected);

        /// <summary>
        /// The known-type attribute lets the serializer accept a MountPointDetails instance where a
        /// MountPointInfo is declared. The same attribute is repeated on OnMountPointChanged.
        /// </summary>
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ActivationClient.MountPointDetails))]
        [System.ServiceModel.OperationContractAttribute(Name="OnMountPointChanging", IsOneWay=true)]
        void OnMountPointChanging(ActivationClient.MountPointInfo mountPoint);

        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ActivationClient.MountPointDetails))]
        [System.ServiceModel.OperationContractAttribute(Name="OnMountPointChanged", IsOneWay=true)]
        void OnMountPointChanged(ActivationClient.MountPointInfo mountPoint);
    }
}
