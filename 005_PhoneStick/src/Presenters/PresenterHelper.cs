/*
 * Keeps one process-wide set of device view-models in step with two services. It handles device,
 * connection, mount-point, application and size events from ServiceUsbDeviceManager and
 * MountServiceClient, finds the matching DevicePresenter by UDID, and posts the changes to the
 * application dispatcher with BeginInvoke. The private constructor runs once, from the static
 * Current field: it creates the device collection, subscribes to the service events, connects, and
 * starts a scan of devices. The public commands only forward requests to the services.
 * ChangeMountPoint also records mount requests per UDID, so that a later mount-point change for
 * that type can open Explorer and may show a tutorial once per user.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Common.Core.Collections;
using ActivationClient;
using MelreDex.Model;
using MelreDex.Mount.Service;
using Common.UI.Presenters;
using Common.WinInterop.Helpers;
using Common.WinInterop.ManagedProgram;
using Microsoft.Win32;
using PhoneStick.Windows;
using System.Windows.Controls;
using Action = Common.Core.Action;

namespace PhoneStick.Presenters
{
	public sealed partial class PresenterHelper : PropertyChangedClass
	{
		public event System.Action<MountPointType> MountPointMounted;
		/// <summary>
		/// Copying the delegate into a local before the null check means that a handler removed
		/// between the check and the call cannot cause a NullReferenceException. The other Raise
		/// methods use the same pattern.
		/// </summary>
		public void RaiseMountPointMounted(MountPointType mountPoint)
		{
			System.Action<MountPointType> mountPointMounted = this.MountPointMounted;
			if (mountPointMounted != null)
				mountPointMounted(mountPoint);
		}
		
		public event EventHandler MountStarted;
		public void RaiseMountStarted(System.EventArgs e)
		{
			EventHandler mountStarted = this.MountStarted;
			if (mountStarted != null)
				mountStarted(this, e);
		}
		
		public event EventHandler AtLeastOneDeviceConnected;
		public void RaiseAtLeastOneDeviceConnected(System.EventArgs e)
		{
			EventHandler atLeastOneDeviceConnected = this.AtLeastOneDeviceConnected;
			if (atLeastOneDeviceConnected != null)
				atLeastOneDeviceConnected(this, e);
		}
		
		public event EventHandler NoDeviceConnected;
		public void RaiseNoDeviceConnected(System.EventArgs e)
		{
			EventHandler noDeviceConnected = this.NoDeviceConnected;
			if (noDeviceConnected != null)
				noDeviceConnected(this, e);
		}
		
		/// <summary>
		/// Raises exactly one of the two events. AtLeastOneDeviceConnected fires as soon as the
		/// first presenter with IsConnected is found, and the loop stops there. NoDeviceConnected
		/// fires only when no presenter is connected, including when the collection is empty. Both
		/// events fire on every call, not only when the state changes.
		/// </summary>
		private void RaiseEventsAboutConnectedDeviceCount()
		{
			foreach (DevicePresenter devPresenter in this.DeviceCollectionPresenter.DeviceCollection)
			{
				if (!devPresenter.IsConnected)
					continue;
				
				this.RaiseAtLeastOneDeviceConnected(System.EventArgs.Empty);
				return;
			}
			
			this.RaiseNoDeviceConnected(System.EventArgs.Empty);
		}

		/// <summary>
		/// The order matters. The collection must exist before subscribing, because every handler
		/// looks devices up in it. Subscribing comes before ConnectToService, so events the
		/// services raise once connected reach the handlers.
		/// </summary>
		private PresenterHelper()
		{
			DeviceCollectionPresenter = new DeviceCollectionPresenter();
			this.DeviceCollectionPresenter.DeviceCollection.CollectionChanged += DeviceCollection_CollectionChanged;
			
			this.SubscribeToServicesEvents();
			
			this.ConnectToService();
		}

		/// <summary>
		/// HasAnyDevice follows the collection count on every add, remove or clear. If sender is
		/// not an ObservableList&lt;DevicePresenter&gt;, the change is ignored.
		/// </summary>
		private void DeviceCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			ObservableList<DevicePresenter> devices = sender as ObservableList<DevicePresenter>;
			if (null == devices)
				return;
			
			this.HasAnyDevice = 0 != devices.Count;
		}

		#region CurrentApp
		/// <summary>
		/// Static initializers run in textual order, so this field is assigned before the
		/// initializer of _current below runs the constructor.
		/// </summary>
		private static Application _currentApp = App.CurrentApp;
		public static Application CurrentApp
		{
			get { return _currentApp; }
			set { _currentApp = value;}
		}
		#endregion

		/// <summary>
		/// Creating the instance here means the constructor runs during type initialization, which
		/// includes subscribing to the services and trying to connect.
		/// </summary>
		private static PresenterHelper _current = new PresenterHelper();

		#region Current
		public static PresenterHelper Current
		{
			get { return _current; }
		}
		#endregion

		#region IsExternalAPIAvailable
		private bool _isExternalApiAvailable = true;
		/// <summary>
		/// Starts as true and is overwritten only by a successful ConnectToService. If the
		/// connection fails, it keeps its earlier value.
		/// </summary>
		public bool IsExternalAPIAvailable
		{
			get
			{
				return this._isExternalApiAvailable;
			}
			set
			{
				if (this._isExternalApiAvailable == value)
					return;
				this._isExternalApiAvailable = value;
				this.OnPropertyChanged("IsExternalAPIAvailable");
			}
		}
		#endregion

		#region IsDokanAvailable
		private bool _isDokanAvailable = true;
		public bool IsDokanAvailable
		{
			get
			{
				return this._isDokanAvailable;
			}
			set
			{
				if (this._isDokanAvailable == value)
					return;
				this._isDokanAvailable = value;
				this.OnPropertyChanged("IsDokanAvailable");
			}
		}
		#endregion

		#region IsServiceAvailable
		private bool _isServiceAvailable = true;
		public bool IsServiceAvailable
		{
			get
			{
				// Reading this property while it is false retries the connection. Each read after
				// a failure therefore calls both services again, and a success can set the value
				// back to true and raise PropertyChanged from inside the getter.
				if (!this._isServiceAvailable)
					this.ConnectToService();
				return this._isServiceAvailable;
			}
			set
			{
				if (this._isServiceAvailable == value)
					return;
				this._isServiceAvailable = value;
				this.OnPropertyChanged("IsServiceAvailable");
			}
		}
		#endregion

		#region DeviceCollectionPresenter
		private DeviceCollectionPresenter _deviceCollectionPresenter;
		public DeviceCollectionPresenter DeviceCollectionPresenter
		{
			get
			{
				return this._deviceCollectionPresenter;
			}
			set
			{
				if (this._deviceCollectionPresenter == value)
					return;
				this._deviceCollectionPresenter = value;
				this.OnPropertyChanged("DeviceCollectionPresenter");
			}
		}
		#endregion

		#region CurrentDevicePresenter
		private DevicePresenter _currentDevicePresenter;
		public DevicePresenter CurrentDevicePresenter
		{
			get
			{
				return this._currentDevicePresenter;
			}
			set
			{
				if (this._currentDevicePresenter == value)
					return;
				this._currentDevicePresenter = value;
				this.OnPropertyChanged("CurrentDevicePresenter");
			}
		}
		#endregion

		#region HasAnyDevice
		private bool _hasAnyDevice;
		public bool HasAnyDevice
		{
			get
			{
				return this._hasAnyDevice;
			}
			set
			{
				if (this._hasAnyDevice == value)
					return;
				this._hasAnyDevice = value;
				this.OnPropertyChanged("HasAnyDevice");
			}
		}
		#endregion

		#region Service

		/// <summary>
		/// All handlers are instance methods of the singleton. No matching unsubscription appears
		/// here, so the services hold this object for as long as they live.
		/// </summary>
		private void SubscribeToServicesEvents()
		{
			ServiceUsbDeviceManager.Current.DeviceConnectionStateChanged += Current_DeviceConnectionStateChanged;
			ServiceUsbDeviceManager.Current.IsWiFiEnabledChanged += Current_IsWiFiEnabledChanged;
			ServiceUsbDeviceManager.Current.WakeupStarted += Current_WakeupStarted;
			ServiceUsbDeviceManager.Current.WakeupFinished += Current_WakeupFinished;
			ServiceUsbDeviceManager.Current.DeviceRenamed += Current_DeviceRenamed;
			ServiceUsbDeviceManager.Current.DeviceDeleted += Current_DeviceDeleted;
			ServiceUsbDeviceManager.Current.MountPointChanged += Current_MountPointChanged;
			ServiceUsbDeviceManager.Current.MountPointChanging += Current_MountPointChanging;
			ServiceUsbDeviceManager.Current.ApplicationInstalled += Current_ApplicationInstalled;
			ServiceUsbDeviceManager.Current.ApplicationUninstalled += Current_ApplicationUninstalled;
			MountServiceClient.Current.UsbStickSizeChanged += Current_UsbStickSizeChanged;
			MountServiceClient.Current.UsedSpaceChanged += Current_UsedSpaceChanged;
		}

		private bool ConnectToService()
		{
			// The && short-circuits: if ServiceUsbDeviceManager fails to connect,
			// MountServiceClient.Connect is never attempted.
			bool isConnected = ServiceUsbDeviceManager.Current.Connect() && MountServiceClient.Current.Connect();

			// On failure only IsServiceAvailable changes. IsExternalAPIAvailable and
			// IsDokanAvailable keep whatever they held before.
			if (false == isConnected)
			{
				this.IsServiceAvailable = false;
				return isConnected;
			}

			this.IsServiceAvailable     = true;
			this.IsExternalAPIAvailable = ServiceUsbDeviceManager.Current.IsExternalAPIAvailable();
			this.IsDokanAvailable       = ServiceUsbDeviceManager.Current.IsDokanAvailable();
						
			// The scan is started only after both connections succeed, because UpdateDevicesSync
			// queries ServiceUsbDeviceManager for the device list.
			this.UpdateDevicesAsync();

			return isConnected;
		}

		private void UpdateDevicesAsync()
		{
			ServiceUsbDeviceManager.Current.ExecuteAsync(UpdateDevicesSync);
		}

		/// <summary>
		/// Merges the service's device list into the collection. Devices already present by UDID
		/// are left untouched, and presenters for devices missing from the list are not removed
		/// here.
		/// </summary>
		private void UpdateDevicesSync()
		{
			DeviceList devices = ServiceUsbDeviceManager.Current.WmdcDeviceList();
			// A null list or a null Devices array ends the scan without changes, and the current
			// item is not reset.
			if (null == devices || null == devices.Devices)
				return;

			// The Find below reads the collection before earlier additions have landed, because
			// AddDeviceToCollection posts its Add to the dispatcher. Two entries with the same
			// UDID can both pass this check, and the re-check inside that callback keeps only the
			// first.
			for (int i = 0; i < devices.Devices.Length; i++)
			{
				// Find device among existing
				var device = this.DeviceCollectionPresenter.DeviceCollection.Find(
					devPresenter => devPresenter.UDID == devices.Devices[i].Udid);

				// Add into collection if device is new
				if (null == device)
				{
					this.AddDeviceToCollection(devices.Devices[i]);
				}
			}

			// Activate current device
			CurrentApp.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
			    {
			    	// Dispatcher operations at the same priority run in the order they were
			    	// queued, so this runs after the Add callbacks queued by the loop above. If at
			    	// least one device was added, the view therefore selects the first item.
			    	if (!this.DeviceCollectionPresenter.DeviceCollectionView.IsEmpty)
			    		this.DeviceCollectionPresenter.DeviceCollectionView.MoveCurrentToFirst();
			    });
		}

		/// <summary>
		/// The lookup runs on the thread that raised the event, and only the assignment is posted
		/// to the dispatcher. An unknown UDID is ignored.
		/// </summary>
		private void Current_WakeupStarted(string udid)
		{
			// Run in GUI Thread
			var devicePresenter = this.DeviceCollectionPresenter.DeviceCollection.Find(device => device.UDID == udid);
			if (null != devicePresenter)
			{
				CurrentApp.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
				                                                                    {
				                                                                    	devicePresenter.VisualState = DeviceVisualState.Awakening;
				                                                                    });
			}
		}

		/// <summary>
		/// Only a failed wake-up changes the visual state here. When isConnected is true, nothing
		/// is done.
		/// </summary>
		private void Current_WakeupFinished(string udid, bool isConnected)
		{
			var devicePresenter = this.DeviceCollectionPresenter.DeviceCollection.Find(device => device.UDID == udid);

			if (null != devicePresenter && !isConnected)
			{
				CurrentApp.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
				                                                                    {
				                                                                    	devicePresenter.VisualState = DeviceVisualState.Disconnected;
				                                                                    });
			}
		}

		/// <summary>
		/// The new value from the service replaces IsWifiEnabled only. IsWifiSupported is left
		/// unchanged.
		/// </summary>
		private void Current_IsWiFiEnabledChanged(string udid, bool newValue)
		{
			// Run in GUI Thread
			var devicePresenter = this.DeviceCollectionPresenter.DeviceCollection.Find(device => device.UDID == udid);
			if (null != devicePresenter)
			{
				CurrentApp.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
																				    {
																				    	devicePresenter.IsWifiEnabled = newValue;
				                                                                    });
			}
		}

		/// <summary>
		/// Handles three cases. An unknown UDID is added only when the state counts as connected. A
		/// known device that becomes connected after being disconnected gets its WiFi flags, sizes
		/// and mount points refreshed. A known device that is no longer connected loses its
		/// connection flags and all its mount points.
		/// </summary>
		private void Current_DeviceConnectionStateChanged(string udid, DriveFlags connectionState)
		{
			// Find device presenter
			DevicePresenter devicePresenter = this.DeviceCollectionPresenter.DeviceCollection.Find(device => device.UDID == udid);
			if (null == devicePresenter)
			{
				// Add device if is connected, nothing if any other status
				if (DeviceInfo.IsConnectedState(connectionState))
				{
					DeviceInfo newDeviceProperties = ServiceUsbDeviceManager.Current.WmdcDevice(udid);
					
					AddDeviceToCollection(newDeviceProperties);
				}
			}
			else
			{
				// The Paired flag can only set CanWakeup to true here. Losing the flag never
				// clears it in this handler.
				if (DeviceInfo.HasConnectionFlag(connectionState, DriveFlags.Paired))
				{
					CurrentApp.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
				                                                                    {
				                                                                    	devicePresenter.CanWakeup = true;
				                                                                    });
				}

				// IsConnected is read below before the queued flag updates run, so it still
				// reflects the state from before this event. The refresh therefore happens only on
				// a transition from disconnected to connected.
				if (DeviceInfo.IsConnectedState(connectionState))
				{
					// Only if device is disconnected - we need to update device data
					if (false == devicePresenter.IsConnected)
					{
						// The device is fetched again so that the WiFi flags come from the
						// service's current data. Both flags take IsWiFiAvailable, matching
						// AddDeviceToCollection.
						DeviceInfo connectedDevice = ServiceUsbDeviceManager.Current.WmdcDevice(udid);

						CurrentApp.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
						                                                                    {
						                                                                    	devicePresenter.IsWifiSupported = connectedDevice.IsWiFiAvailable;
						                                                                    	devicePresenter.IsWifiEnabled   = connectedDevice.IsWiFiAvailable;
						                                                                    });

						UpdateSizesAsync(devicePresenter);

						// This is the synchronous variant, so the mount-point query runs on the
						// event's thread and only the additions are posted to the dispatcher.
						this.AddAllMountPoints(devicePresenter);
					}					
					
					// Each flag follows its own bit. For example, a state with Usb set and WiFi
					// clear gives IsUSBConnected true and IsWiFiConnected false. The count events
					// are raised after both flags are set, so IsConnected is current when they are
					// checked.
					CurrentApp.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
					                                                                    {
					                                                                    	devicePresenter.IsUSBConnected = DeviceInfo.HasConnectionFlag(connectionState, DriveFlags.Usb);
					                                                                    	devicePresenter.IsWiFiConnected = DeviceInfo.HasConnectionFlag(connectionState, DriveFlags.WiFi);
					                                                                    	
					                                                                    	RaiseEventsAboutConnectedDeviceCount();
					                                                                    });
				}
				else
				{
					// A disconnected device keeps its presenter but loses every mount point. They
					// are listed again by AddAllMountPoints on the next connection.
					CurrentApp.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
					                                                                    {
					                                                                    	devicePresenter.IsUSBConnected = false;
					                                                                    	devicePresenter.IsWiFiConnected = false;

					                                                                    	devicePresenter.MountPoints.MountCollection.Clear();

					                                                                    	RaiseEventsAboutConnectedDeviceCount();
					                                                                    });
				}
			}
		}

		private static void UpdateSizesAsync(DevicePresenter devicePresenter)
		{
			MountServiceClient.Current.ExecuteAsync(UpdateSizesSync, devicePresenter);
		}

		/// <summary>
		/// Both service calls run on the caller's thread. Only the assignment to the presenter is
		/// posted to the dispatcher.
		/// </summary>
		private static void UpdateSizesSync(DevicePresenter devicePresenter)
		{
			DataSize partAndTotalBytesCount = MountServiceClient.Current.GetUsedSpace(devicePresenter.UDID);
			long usbStickSize = MountServiceClient.Current.GetUsbStickSize(devicePresenter.UDID);

			// A negative size is clamped to 0 before the cast to ulong below. Without the clamp,
			// -1 would become 18446744073709551615.
			if (usbStickSize < 0)
			{
				usbStickSize = 0;
			}

			CurrentApp.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
			                                                                    {
			                                                                    	// Capacity is the sum of the two counters and
			                                                                    	// FreeSpace is the reserved part. For example, 3000
			                                                                    	// transferred and 1000 reserved give Capacity 4000
			                                                                    	// and FreeSpace 1000. A null result leaves both
			                                                                    	// unchanged, while UsbStickSize is still updated.
			                                                                    	if (null != partAndTotalBytesCount)
			                                                                    	{
			                                                                    		devicePresenter.Capacity  = partAndTotalBytesCount.TransferredBytesOfSpaceReservation + partAndTotalBytesCount.BytesReservedForTransfer;
			                                                                    		devicePresenter.FreeSpace = partAndTotalBytesCount.BytesReservedForTransfer;
			                                                                    	}

			                                                                    	devicePresenter.UsbStickSize = (ulong)usbStickSize;
			                                                                    });
		}

		/// <summary>
		/// Only FreeSpace is updated from the new size. Capacity keeps the value from the last
		/// UpdateSizesSync, and a null newSize is ignored.
		/// </summary>
		private void Current_UsedSpaceChanged(string udid, DataSize newSize)
		{
			// Run in GUI Thread
			var devicePresenter = this.DeviceCollectionPresenter.DeviceCollection.Find(device => device.UDID == udid);
			if (null != devicePresenter && null != newSize)
			{
				CurrentApp.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
				                                                                    {
				                                                                    	devicePresenter.FreeSpace = newSize.BytesReservedForTransfer;
				                                                                    });
			}
		}

		private void Current_UsbStickSizeChanged(string udid, ulong newSize)
		{
			// Run in GUI Thread
			var devicePresenter = this.DeviceCollectionPresenter.DeviceCollection.Find(device => device.UDID == udid);
			if (null != devicePresenter)
			{
				CurrentApp.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
				                                                                    {
				                                                                    	devicePresenter.UsbStickSize = newSize;
				                                                                    });
			}
		}

		/// <summary>
		/// The presenter is filled on the calling thread before it is added to the collection,
		/// which happens only in the dispatcher callback below.
		/// </summary>
		private void AddDeviceToCollection(DeviceInfo device)
		{
			DevicePresenter devicePresenter = new DevicePresenter();
			devicePresenter.AssociatedDevice = device;

			devicePresenter.DeviceName      = device.Name;
			devicePresenter.IsWifiSupported = device.IsWiFiAvailable;
			devicePresenter.IsWifiEnabled   = device.IsWiFiAvailable;
			devicePresenter.IsUSBConnected  = device.HasConnectionFlag(DriveFlags.Usb);
			devicePresenter.IsWiFiConnected = device.HasConnectionFlag(DriveFlags.WiFi);
			devicePresenter.CanWakeup       = device.HasConnectionFlag(DriveFlags.Paired);
			devicePresenter.DeviceType      = device.ModelType;

			// Only if device is connected - we need to get sizes
			if (devicePresenter.IsConnected)
			{
				// IsConnected is read after the connection flags above are set, so sizes and mount
				// points are requested only for a device that arrives connected. Both requests
				// target this presenter object directly.
				UpdateSizesAsync(devicePresenter);

				this.AddAllMountPointsAsync(devicePresenter);
			}

			CurrentApp.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
			                                                                    {
			                                                                    	// Check if it is already added
			                                                                    	var device2 = this.DeviceCollectionPresenter.DeviceCollection.Find(deviceTmp => deviceTmp.UDID == devicePresenter.UDID);
			                                                                    	// This re-check on the dispatcher thread is what
			                                                                    	// prevents duplicates by UDID. When an entry already
			                                                                    	// exists, it stays and this new presenter is not
			                                                                    	// added.
			                                                                    	if (null == device2)
			                                                                    	{
			                                                                    		this.DeviceCollectionPresenter.DeviceCollection.Add(devicePresenter);
			                                                                    	}
			                                                                    	
			                                                                    	// Runs for every call, even when nothing was added,
			                                                                    	// so listeners receive a count event after each
			                                                                    	// arrival.
			                                                                    	this.RaiseEventsAboutConnectedDeviceCount();
			                                                                    });
		}

		private void AddAllMountPointsAsync(DevicePresenter devicePresenter)
		{
			// Runs AddAllMountPoints on a thread-pool thread so that the caller does not wait for
			// the service query.
			ThreadPool.QueueUserWorkItem(state => this.AddAllMountPoints((DevicePresenter)state), devicePresenter);
		}

		/// <summary>
		/// Builds one presenter per mount point the service reports. The dispatcher callback keeps
		/// at most one presenter per MountType for each device. A null list from the service adds
		/// nothing.
		/// </summary>
		private void AddAllMountPoints(DevicePresenter devicePresenter)
		{
			var mountPoints = ServiceUsbDeviceManager.Current.GetListOfMountPoints(devicePresenter.UDID);
			if (null == mountPoints)
				return;

			foreach(var mountPoint in mountPoints.MountPoints)
			{
				MountPointPresenter mountPointPresenter = null;

				if (MountPointType.App == mountPoint.Type)
				{
					// App mount points must arrive as MountPointDetails for this cast to succeed.
					// Their application list is loaded synchronously next, and that list's
					// additions are posted before the mount point itself is posted.
					mountPointPresenter = new AppMountPointPresenter((MountPointDetails)mountPoint) { DeviceType = devicePresenter.DeviceType };

					UpdateAppsSync(mountPointPresenter);
				}
				else
				{
					mountPointPresenter = new MountPointPresenter(mountPoint) { DeviceType = devicePresenter.DeviceType };
					// IsStaticReadOnly is the negation of the service's redirection permission for
					// this type and device.
					mountPointPresenter.IsStaticReadOnly = !ServiceUsbDeviceManager.Current.IsRedirectionAllowed(mountPoint.Type, devicePresenter.UDID);
				}

				CurrentApp.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
				                                                                    {
				                                                                    	// A mount type already present on the device keeps
				                                                                    	// its existing presenter, and this new one is
				                                                                    	// dropped.
				                                                                    	var devMountPoint = devicePresenter.MountPoints.MountCollection.Find(mountPointTmp => mountPointTmp.MountType == mountPointPresenter.MountType);
				                                                                    	if (null == devMountPoint)
				                                                                    	{
				                                                                    		devicePresenter.MountPoints.MountCollection.Add(mountPointPresenter);
				                                                                    	}
				                                                                    });
			}
		}

		private static void UpdateAppsAsync(MountPointPresenter mountPointPresenter)
		{
			// To update it in different thread..
			ServiceUsbDeviceManager.Current.ExecuteAsync(UpdateAppsSync, mountPointPresenter);
		}

		/// <summary>
		/// Loads the device's installed applications into an app mount point. A null result or a
		/// null Applications array adds nothing.
		/// </summary>
		private static void UpdateAppsSync(MountPointPresenter mountPointPresenter)
		{
			var deviceApps = ServiceUsbDeviceManager.Current.GetDeviceApps(mountPointPresenter.AssociatedMountPoint.Udid);
			if (null == deviceApps || null == deviceApps.Applications)
				return;

			// Sort
			Array.Sort(deviceApps.Applications, (app1, app2) => String.Compare(app1.Name, app2.Name));

			// Sorting before the dispatch means the initial list appears in String.Compare order
			// by name. Later installs from Current_ApplicationInstalled are appended at the end.
			CurrentApp.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
			                                                                    {
			                                                                    	foreach (var wpfApp in deviceApps.Applications)
			                                                                    	{
			                                                                    		(mountPointPresenter as AppMountPointPresenter).DeviceApps.AppCollection.Add(new AppPresenter(wpfApp));
			                                                                    	}
			                                                                    });
		}

		private void Current_ApplicationUninstalled(ApplicationInfo uninstalledApp)
		{
			string udid = uninstalledApp.Udid;

			// Run in GUI Thread
			var devicePresenter = this.DeviceCollectionPresenter.DeviceCollection.Find(device => device.UDID == udid);
			if (null != devicePresenter)
			{
				AppMountPointPresenter mountPointPresenter = devicePresenter.MountPoints.MountCollection.Find(point => MountPointType.App == point.MountType) as AppMountPointPresenter;
				if (null != mountPointPresenter)
				{
					// Applications are matched with ApplicationInfo.IsAppsEquals rather than by
					// reference. Only the first match is removed, and an app that is not in the
					// list is ignored.
					AppPresenter uninstalledAppPresenter = mountPointPresenter.DeviceApps.AppCollection.Find(app => ApplicationInfo.IsAppsEquals(app.AssociatedApp, uninstalledApp));
					if (uninstalledAppPresenter != null)
					{
						CurrentApp.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
				                                                                    {
				                                                                    	mountPointPresenter.DeviceApps.AppCollection.Remove(uninstalledAppPresenter);
				                                                                    });
					}
				}
			}
		}

		private void Current_ApplicationInstalled(ApplicationInfo installedApp)
		{
			string udid = installedApp.Udid;

			// Run in GUI Thread
			var devicePresenter = this.DeviceCollectionPresenter.DeviceCollection.Find(device => device.UDID == udid);
			if (null != devicePresenter)
			{
				AppMountPointPresenter mountPointPresenter = devicePresenter.MountPoints.MountCollection.Find(point => MountPointType.App == point.MountType) as AppMountPointPresenter;
				if (null != mountPointPresenter)
				{
					CurrentApp.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
				                                                                    {
				                                                                    	// Nothing happens if the device has no App mount
				                                                                    	// point yet. The new entry is appended without
				                                                                    	// re-sorting.
				                                                                    	mountPointPresenter.DeviceApps.AppCollection.Add(new AppPresenter(installedApp));
				                                                                    });
				}
			}
		}

		/// <summary>
		/// Called when the service reports a finished mount or eject. The presenter found by device
		/// and type receives the reported mount point and returns to the Stable state.
		/// </summary>
		private void Current_MountPointChanged(MountPointInfo mountPoint)
		{
			string udid = mountPoint.Udid;

			// Run in GUI Thread
			var devicePresenter = this.DeviceCollectionPresenter.DeviceCollection.Find(device => device.UDID == udid);
			if (null != devicePresenter)
			{
				// get MountPointPresenter
				MountPointPresenter mountPointPresenter = devicePresenter.MountPoints.MountCollection.Find(point => point.MountType == mountPoint.Type);
				if (null != mountPointPresenter)
				{
					CurrentApp.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
					                                                                    {
						                                                                    mountPointPresenter.AssociatedMountPoint = mountPoint;
						                                                                    mountPointPresenter.MountState = MountPointStates.Stable;

						                                                                    // This must run after AssociatedMountPoint is
						                                                                    // replaced, because TryRunOpenExplorer reads its
						                                                                    // Udid, Type and mounted state. Running it on the
						                                                                    // dispatcher thread also keeps all access to
						                                                                    // udidToOpenExplorer on that thread in this path.
						                                                                    this.TryRunOpenExplorer(mountPointPresenter);
					});
				}
			}
		}
		
		private void Current_MountPointChanging(MountPointInfo mountPoint)
		{
			string udid = mountPoint.Udid;

			// Run in GUI Thread
			var devicePresenter = this.DeviceCollectionPresenter.DeviceCollection.Find(device => device.UDID == udid);
			if (null != devicePresenter)
			{
				// get MountPointPresenter
				MountPointPresenter mountPointPresenter = devicePresenter.MountPoints.MountCollection.Find(point => point.MountType == mountPoint.Type);
				if (null != mountPointPresenter)
				{
					// The state changes only when the reported Mounted value differs from what the
					// presenter shows. A repeated report of the same state does nothing.
					if (mountPointPresenter.IsMounted != mountPoint.Mounted)
					{
						CurrentApp.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
					                                                                    {
					                                                                    	// The choice follows the presenter's current state.
					                                                                    	// A presenter that is not mounted is going to mount,
					                                                                    	// so it shows Mounting. One that is mounted shows
					                                                                    	// Ejecting.
					                                                                    	if (!mountPointPresenter.IsMounted)
					                                                                    	{
					                                                                    		mountPointPresenter.MountState = MountPointStates.Mounting;
					                                                                    	}
					                                                                    	else
					                                                                    	{
					                                                                    		mountPointPresenter.MountState = MountPointStates.Ejecting;
					                                                                    	}
					                                                                    
					                                                                    });
					}
				}
			}
		}

		private void Current_DeviceDeleted(string udid)
		{
			// Run in GUI Thread
			CurrentApp.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
			                                                                    {
			                                                                    	// Removes every presenter with this UDID, even
			                                                                    	// several. The removal raises CollectionChanged and
			                                                                    	// so updates HasAnyDevice. The connected-count
			                                                                    	// events are not raised here.
			                                                                    	int count = this.DeviceCollectionPresenter.DeviceCollection.RemoveAll(device => device.UDID == udid);
			                                                                    	Debug.WriteLine("Current_DeviceDeleted: " + count + " " + "udid:" + udid);
			                                                                    });
		}

		private void Current_DeviceRenamed(string udid, string newName)
		{
			// Run in GUI Thread
			var devicePresenter = this.DeviceCollectionPresenter.DeviceCollection.Find(device => device.UDID == udid);
			if (null != devicePresenter)
			{
				CurrentApp.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
				                                                                    {
				                                                                    	devicePresenter.DeviceName = newName;	
				                                                                    });
			}
		}

		#endregion

		#region Commands

		/// <summary>
		/// Only forwards the request. The presenter is removed only when the service raises
		/// DeviceDeleted.
		/// </summary>
		public void DeleteDevice(string udid)
		{
			ServiceUsbDeviceManager.Current.DeleteDeviceEntry(udid);
		}

		/// <summary>
		/// The displayed DeviceName changes only when Current_DeviceRenamed runs. Nothing is set
		/// locally.
		/// </summary>
		public void RenameDevice(string udid, string newName)
		{
			ServiceUsbDeviceManager.Current.RenameDevice(udid, newName);
		}

		public void WakeupDevice(string udid)
		{
			ServiceUsbDeviceManager.Current.WakeupDevice(udid);
		}

		public void EnableWiFi(string udid)
		{
			ServiceUsbDeviceManager.Current.SetWifiSettings(udid, true);
		}

		public void DisableWiFi(string udid)
		{
			ServiceUsbDeviceManager.Current.SetWifiSettings(udid, false);
		}

		/// <summary>
		/// Returns the raw icon bytes from the service, or null when the service returns no entry
		/// for this UDID and bundle id.
		/// </summary>
		public byte[] ApplicationIcon(string udid, string bundleId)
		{
			var app = ServiceUsbDeviceManager.Current.GetIconForApp(udid, bundleId);
			if (null == app)
				return null;
			
			return app.Icon;
		}

		/// <summary>
		/// The Mounted value of the presenter's AssociatedMountPoint is taken as the requested
		/// target state: true asks to mount and false asks to eject. The presenter's state is set
		/// first, a pending Explorer request is recorded, and the request is sent to the service
		/// last.
		/// </summary>
		public void ChangeMountPoint(MountPointPresenter mountPoint, bool changeMountState = true, bool openExplorer = true)
		{
			var tmpMountPoint = mountPoint.AssociatedMountPoint;
			// For App mount points, a copy is sent whose Application carries only Udid, BundleId
			// and Name, with Icon set to null. The presenter's own AssociatedMountPoint stays
			// unchanged.
			if (MountPointType.App == tmpMountPoint.Type)
			{
				var tmp = new MountPointDetails();
				tmp.Udid       = tmpMountPoint.Udid;
				tmp.Mounted  = tmpMountPoint.Mounted;
				tmp.DriveLetter = tmpMountPoint.DriveLetter;
				tmp.Type  = tmpMountPoint.Type;
				tmp.Application = new ApplicationInfo
				{
					Udid          = tmp.Udid,
					Icon          = null,
					BundleId      = ((MountPointDetails)tmpMountPoint).Application.BundleId,
					Name          = ((MountPointDetails)tmpMountPoint).Application.Name,
				};

				tmpMountPoint = tmp;
			}

			var devicePresenter = this.DeviceCollectionPresenter.DeviceCollection.Find(device => device.UDID == tmpMountPoint.Udid);
			if (null != devicePresenter)
			{
				var point = devicePresenter.MountPoints.MountCollection.Find(p => p.MountType == tmpMountPoint.Type);
					if (null != point)
					{
						// Passing changeMountState as false skips the transitional state. The
						// presenter then keeps its current state until Current_MountPointChanged
						// sets it to Stable.
						if (changeMountState)
						{
							if (tmpMountPoint.Mounted)
							{
								point.MountState = MountPointStates.Mounting;
							}
							else
							{
								point.MountState = MountPointStates.Ejecting;
							}
						}
					}
			}

			// Only mount requests with openExplorer set are recorded. Ejects and silent mounts
			// neither open Explorer nor raise MountStarted.
			if (tmpMountPoint.Mounted && openExplorer)
			{
				AddMountPointToOpenExplorerList(tmpMountPoint);
				RaiseMountStarted(EventArgs.Empty);
			}

			ServiceUsbDeviceManager.Current.ChangeMountPoint(tmpMountPoint);
		}

		/// <summary>
		/// Holds the pending "open Explorer after mount" requests as a list of mount types for each
		/// UDID. A type requested twice appears twice, and each completion removes one occurrence.
		/// </summary>
		private Dictionary<string, List<MountPointType>> udidToOpenExplorer = new Dictionary<string, List<MountPointType>>();
		private void AddMountPointToOpenExplorerList(MountPointInfo mountPoint)
		{
			if (udidToOpenExplorer.ContainsKey(mountPoint.Udid))
			{
				udidToOpenExplorer[mountPoint.Udid].Add(mountPoint.Type);
			}
			else
			{
				udidToOpenExplorer.Add(mountPoint.Udid, new List<MountPointType>() { mountPoint.Type });
			}
		}

		/// <summary>
		/// Removes one occurrence of the type, and drops the UDID key once its list is empty. For
		/// example, {"A": [Tracks, Books]} becomes {"A": [Books]} after Tracks completes, and the
		/// key is removed after Books completes.
		/// </summary>
		private void RemoveMountPointFromOpenExplorerList(MountPointInfo mountPoint)
		{
			if (udidToOpenExplorer.ContainsKey(mountPoint.Udid))
			{
				var list = udidToOpenExplorer[mountPoint.Udid];
				list.Remove(mountPoint.Type);
				if (0 == list.Count)
				{
					udidToOpenExplorer.Remove(mountPoint.Udid);
				}
			}
		}

		/// <summary>
		/// Consumes a pending request recorded by ChangeMountPoint. Explorer opens only if the
		/// mount point is now mounted, and the request is removed either way.
		/// </summary>
		private void TryRunOpenExplorer(MountPointPresenter mountPointPresenter)
		{
			if (udidToOpenExplorer.ContainsKey(mountPointPresenter.AssociatedMountPoint.Udid))
			{
				var list = udidToOpenExplorer[mountPointPresenter.AssociatedMountPoint.Udid];
				if (list.Contains(mountPointPresenter.AssociatedMountPoint.Type))
				{
					// A request whose mount ended unmounted is still consumed below, so a later
					// mount of that type opens Explorer only if it is requested again.
					if (mountPointPresenter.IsMounted)
					{
						mountPointPresenter.OpenInExplorerCommand.Execute(null);

						bool autoMusicImport     = true;
						bool autoDocumentsImport = true;
						bool autoPicturesImport  = true;

						// If the settings service cannot be reached, the flags stay true and the
						// tutorial is offered. Otherwise each flag is the negation of the stored
						// "already shown" value for the current Windows user.
						if (SettingsServiceClient.Current.Connect())
						{
							autoMusicImport     = !SettingsServiceClient.Current.GetIsShownMountTutorialTracks(Environment.UserName);
							autoDocumentsImport = !SettingsServiceClient.Current.GetIsShownMountTutorialBooks(Environment.UserName);
							autoPicturesImport  = !SettingsServiceClient.Current.GetIsShownMountTutorialUSB(Environment.UserName);
						}

						// Only Tracks, Books and USB have tutorials. For any other type, or when
						// the tutorial was already shown, MountPointMounted is not raised from
						// here.
						switch (mountPointPresenter.MountType)
						{
							case MountPointType.Tracks:
								{
									if (autoMusicImport)
									{
										// The background thread waits 1000 ms and then shows the
										// modal tutorial on the GUI thread. RaiseMountPointMounted
										// fires only after the dialog closes. The tutorial is
										// then stored as shown for this user, so later mounts
										// do not offer it again.
										new Thread(() =>
										               	{
										               		Thread.Sleep(1000);
										               		App.CurrentApp.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action) delegate
										               		{
										               			Window wnd = new TutorialWindow(Windows.Tutorials.Music) { Topmost = true };
										               			wnd.ShowDialog();

										               			this.RaiseMountPointMounted(mountPointPresenter.MountType);
										               			SettingsServiceClient.Current.SetIsShownMountTutorialTracks(Environment.UserName, true);
										               		});
										               	}
											) { IsBackground = true }.Start();
									}
								} break;
							case MountPointType.Books:
								{
									if (autoDocumentsImport)
									{
										// Follows the Tracks case, with the Books tutorial and its
										// own stored flag. IsBackground keeps this thread from
										// holding the process open during its one-second wait.
										new Thread(() =>
										               	{
										               		Thread.Sleep(1000);
										               		App.CurrentApp.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action) delegate
										               		{
										               			Window wnd = new TutorialWindow(Windows.Tutorials.Books) { Topmost = true };
										               			wnd.ShowDialog();

										               			this.RaiseMountPointMounted(mountPointPresenter.MountType);
										               			SettingsServiceClient.Current.SetIsShownMountTutorialBooks(Environment.UserName, true);
										               		});
										               	}
											) { IsBackground = true }.Start();
									}
								} break;
							// Follows the Tracks case, with the Points tutorial and the stored USB
							// flag.
							case MountPointType.USB:
								{
									if (autoPicturesImport)
									{
										new Thread(() =>
										{
											Thread.Sleep(1000);
											App.CurrentApp.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
											{
												Window wnd = new TutorialWindow(Windows.Tutorials.Points) { Topmost = true };
												wnd.ShowDialog();

												this.RaiseMountPointMounted(mountPointPresenter.MountType);
												SettingsServiceClient.Current.SetIsShownMountTutorialUSB(Environment.UserName, true);
											});
										}
										){ IsBackground = true }.Start();
									}
									
								} break;
						}
					}

					// Runs whether or not the mount point is mounted, so one completion clears one
					// pending request for this type.
					this.RemoveMountPointFromOpenExplorerList(mountPointPresenter.AssociatedMountPoint);
				}
			}
		}

		
		/// <summary>
		/// Reads a per-user registry setting. It returns true unless the stored ShowTweet value
		/// parses as false.
		/// </summary>
		private bool ShowTweet()
		{
			bool shouldShowTweet = true;

			RegistryKey key = null;
			try
			{
				// The key is opened with write access and created if it is missing, so the first
				// read leaves an empty key behind.
				RegistryKey _key = RegistryHelper.SafeOpenSubKey(Registry.CurrentUser, @"Software\GartaLia\PhoneStick", true);
				if (null == _key)
				{
					_key = RegistryHelper.SafeCreateSubKey(Registry.CurrentUser, @"Software\GartaLia\PhoneStick");
				}

				key = _key;

				// A missing value returns null and keeps the default true. bool.TryParse ignores
				// case and surrounding whitespace, so "False" gives false, while "no" fails to
				// parse and gives true.
				var property = RegistryHelper.SafeGetValue(key, "ShowTweet", null, RegistryValueOptions.None);
				if (null != property)
				{
					// If could not parse - then default(true)
					try
					{
						string text = property.ToString();
						// A failed TryParse sets shouldShowTweet to false, so the default is put back.
						var result = bool.TryParse(text, out shouldShowTweet);
						if (!result)
							shouldShowTweet = true;
					}
					catch
					{ }
				}
			}
			catch
			{ }
			finally
			{
				// The key is closed in every case, including when an exception was swallowed
				// above.
				if (key != null)
					key.Close();
			}

			// Any exception while opening or reading also ends here with the default true.
			return shouldShowTweet;
		}
		#endregion
	}
}
