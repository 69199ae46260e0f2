using System;
using System.ServiceModel;
using ActivationClient;
using MelreDex.Model;
using MelreDex.WCFServices;
using MelreDex.WCFServices.PSDataService;

namespace MelreDex.Mount.Service
{
	/// <summary>
	/// Client of the service's device data contract (IPSDataService); the service's updates are
	/// raised here as events, on the WCF thread.
	/// </summary>
	[CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
	public sealed class ServiceUsbDeviceManager : DuplexServiceClient<IPSDataService>, IPSDataServiceUpdatesSubscriber
	{
		/// <summary>
		/// The only instance, since the constructor is private; it is created when the type is
		/// first used.
		/// </summary>
		private static readonly ServiceUsbDeviceManager current = new ServiceUsbDeviceManager();
		public static ServiceUsbDeviceManager Current
		{
			get { return current; }
		}

		private ServiceUsbDeviceManager()
		{
		}

		protected override Uri Address
		{
			get { return WcfUriProvider.GetPsDataServiceUri(); }
		}

		/// <summary>
		/// Registers this client for the service's update callbacks under SubscriberId and passes
		/// the service's answer back unchanged.
		/// </summary>
		protected override bool Subscribe(IPSDataService service)
		{
			return service.SubscribeToDataUpdates(SubscriberId);
		}

		/// <summary>
		/// Because of the CallbackBehavior above, these events fire on WCF threads, possibly
		/// several at once. Handlers that touch the UI must marshal to its dispatcher themselves.
		/// </summary>
		public event Action<string, DriveFlags> DeviceConnectionStateChanged;
		public event Action<string, bool> IsWiFiEnabledChanged;
		public event Action<string> WakeupStarted;
		public event Action<string, bool> WakeupFinished;
		public event Action<string, string> DeviceRenamed;
		public event Action<string> DeviceDeleted;
		public event Action<MountPointInfo> MountPointChanged;
		public event Action<MountPointInfo> MountPointChanging;
		public event Action<ApplicationInfo> ApplicationInstalled;
		public event Action<ApplicationInfo> ApplicationUninstalled;

		public bool IsExternalAPIAvailable()
		{
			return Call(service => service.IsAMDeviceExternalAPIAvailable());
		}

		public bool IsDokanAvailable()
		{
			// Answers with the service's IsMountingExternalAPIAvailable, whatever the local name
			// suggests.
			return Call(service => service.IsMountingExternalAPIAvailable());
		}

		public Version GetIosVersion(string udid)
		{
			return Call(service => service.GetIosVersion(udid));
		}

		public DeviceList WmdcDeviceList()
		{
			return Call(service => service.GetDevices());
		}

		public DeviceInfo WmdcDevice(string udid)
		{
			return Call(service => service.GetDevice(udid));
		}

		public MountPointList GetListOfMountPoints(string udid)
		{
			return Call(service => service.GetMountPoints(udid));
		}

		public MountPointInfo GetMountPoint(string udid, MountPointType type)
		{
			return Call(service => service.GetMountPoint(udid, type));
		}

		public ApplicationList GetDeviceApps(string udid)
		{
			return Call(service => service.GetApplications(udid));
		}

		/// <summary>
		/// Returns the whole ApplicationInfo the service's GetApplication gives for the bundle, not
		/// only an icon.
		/// </summary>
		public ApplicationInfo GetIconForApp(string udid, string bundleId)
		{
			return Call(service => service.GetApplication(udid, bundleId));
		}

		public bool IsRedirectionAllowed(MountPointType mountPointType, string udid)
		{
			return Call(service => service.IsWriteSupported(mountPointType, udid));
		}

		public void DeleteDeviceEntry(string udid)
		{
			Call(service => service.DeleteDevice(udid));
		}

		public void RenameDevice(string udid, string newName)
		{
			Call(service => service.RenameDevice(udid, newName));
		}

		public void WakeupDevice(string udid)
		{
			Call(service => service.Wakeup(udid));
		}

		public void FindAndWakeupDevices()
		{
			Call(service => service.FindAndWakeupDevices());
		}

		public void SetWifiSettings(string udid, bool isEnabled)
		{
			Call(service => service.SetIsWiFiEnabled(udid, isEnabled));
		}

		public void SetRemountOnConnect(string udid, bool value)
		{
			Call(service => service.SetRemountOnConnect(udid, value));
		}

		public void ChangeMountPoint(MountPointInfo mountPoint)
		{
			Call(service => service.ChangeMountPoint(mountPoint));
		}

		#region IPSDataServiceUpdatesSubscriber

		/// <summary>
		/// The callbacks are explicit interface members, so only holders of the interface can fire
		/// them. Each forwards its arguments unchanged to the matching event.
		/// </summary>
		void IPSDataServiceUpdatesSubscriber.OnDeviceConnectionStateChanged(string udid, DriveFlags newValue)
		{
			Raise(DeviceConnectionStateChanged, udid, newValue);
		}

		void IPSDataServiceUpdatesSubscriber.OnDeviceDeleted(string udid)
		{
			Raise(DeviceDeleted, udid);
		}

		void IPSDataServiceUpdatesSubscriber.OnDeviceRenamed(string udid, string newName)
		{
			Raise(DeviceRenamed, udid, newName);
		}

		void IPSDataServiceUpdatesSubscriber.OnIsWiFiEnabledChanged(string udid, bool newValue)
		{
			Raise(IsWiFiEnabledChanged, udid, newValue);
		}

		void IPSDataServiceUpdatesSubscriber.OnApplicationInstalled(ApplicationInfo app)
		{
			Raise(ApplicationInstalled, app);
		}

		void IPSDataServiceUpdatesSubscriber.OnApplicationUninstalled(ApplicationInfo app)
		{
			Raise(ApplicationUninstalled, app);
		}

		void IPSDataServiceUpdatesSubscriber.OnWakeupStarted(string udid)
		{
			Raise(WakeupStarted, udid);
		}

		void IPSDataServiceUpdatesSubscriber.OnWakeupFinished(string udid, bool connected)
		{
			Raise(WakeupFinished, udid, connected);
		}

		void IPSDataServiceUpdatesSubscriber.OnMountPointChanging(MountPointInfo mountPoint)
		{
			Raise(MountPointChanging, mountPoint);
		}

		void IPSDataServiceUpdatesSubscriber.OnMountPointChanged(MountPointInfo mountPoint)
		{
			Raise(MountPointChanged, mountPoint);
		}

		#endregion
	}
}
