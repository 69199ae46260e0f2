/*
 * Main duplex device-data contract: clients check whether two external APIs are available,
 * subscribe by id for IPSDataServiceUpdatesSubscriber callbacks, and read devices, mount points
 * and applications, mostly keyed by udid. Setting and action operations such as rename, delete,
 * remount, WiFi, wakeup and mount point change are one-way, so the caller gets no result or fault
 * back. Mount point calls take MelreDex.Model.MountPointType rather than XmlMountPointType.
 */
using System;
using System.ServiceModel;
using ActivationClient;

namespace MelreDex.WCFServices.PSDataService
{
	#region Contracts

	[ServiceContract(Namespace = "http://services.contracts.dratedex.com/phonestick", Name = "IPSDataService", CallbackContract = typeof(IPSDataServiceUpdatesSubscriber))]
	public interface IPSDataService
	{
		[OperationContract(Name = "IsAMDeviceExternalAPIAvailable")]
		bool IsAMDeviceExternalAPIAvailable();

		[OperationContract(Name = "IsMountingExternalAPIAvailable")]
		bool IsMountingExternalAPIAvailable();

		[OperationContract(Name = "GetIosVersion")]
		Version GetIosVersion(string udid);

		[OperationContract(Name = "SubscribeToDataUpdates")]
		bool SubscribeToDataUpdates(string subscriberId);

		[OperationContract(Name = "UnsubscribeFromDataUpdates")]
		void UnsubscribeFromDataUpdates(string subscriberId);

		[OperationContract(Name = "GetDevices")]
		DeviceList GetDevices();

		[OperationContract(Name = "GetDevice")]
		DeviceInfo GetDevice(string udid);

		[OperationContract(Name = "GetMountPoints")]
		MountPointList GetMountPoints(string udid);

		/// <summary>
		/// ServiceKnownType lets the data contract serializer carry a MountPointDetails instance
		/// where the declared return type is MountPointInfo.
		/// </summary>
		[OperationContract(Name = "GetMountPoint")]
		[ServiceKnownType(typeof(MountPointDetails))]
		MountPointInfo GetMountPoint(string udid, MelreDex.Model.MountPointType type);

		[OperationContract(Name = "GetApplications")]
		ApplicationList GetApplications(string udid);

		[OperationContract(Name = "GetApplication")]
		ApplicationInfo GetApplication(string udid, string bundleId);

		[OperationContract(IsOneWay = true, Name = "RenameDevice")]
		void RenameDevice(string udid, string newName);

		[OperationContract(IsOneWay = true, Name = "DeleteDevice")]
		void DeleteDevice(string udid);

		[OperationContract(IsOneWay = true, Name = "SetRemountOnConnect")]
		void SetRemountOnConnect(string udid, bool value);

		[OperationContract(IsOneWay = true, Name = "SetIsWiFiEnabled")]
		void SetIsWiFiEnabled(string udid, bool value);

		[OperationContract(IsOneWay = true, Name = "Wakeup")]
		void Wakeup(string udid);

		/// <summary>
		/// The same known type is declared for the parameter, so a MountPointDetails can be passed
		/// in as well.
		/// </summary>
		[OperationContract(IsOneWay = true, Name = "ChangeMountPoint")]
		[ServiceKnownType(typeof(MountPointDetails))]
		void ChangeMountPoint(MountPointInfo mountPoint);

		[OperationContract(Name = "IsWriteSupported")]
		bool IsWriteSupported(MelreDex.Model.MountPointType mountPointType, string udid);

		/// <summary>
		/// IsOneWay=false is spelled out: the caller blocks until the service replies, even though
		/// nothing is returned.
		/// </summary>
		[OperationContract(IsOneWay = false, Name = "InstallDrivers")]
		void InstallDrivers();

		[OperationContract(IsOneWay = false, Name = "InstallDriversFinished")]
		void InstallDriversFinished(bool result);

		[OperationContract(IsOneWay = true, Name = "FindAndWakeupDevices")]
		void FindAndWakeupDevices();
	}
	#endregion
}
