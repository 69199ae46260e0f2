/*
 * Keeps the tray's context menu in step with the phone devices and mount points that
 * ServiceUsbDeviceManager reports, and passes connection and mount changes on through its own
 * events. Load connects to the service, subscribes to its events and adds a block for each
 * connected device: a header item, that device's mount point items, then a separator tied to the
 * device. Service handlers read from the service on their own threads and change the menu list
 * only through App.CurrentApp.Dispatcher.Invoke. When the list becomes empty, a 'no device' item
 * and an untied separator are put in, and adding a connected device takes them out again. A mount
 * change requested through ChangeMountPoint is remembered per UDID, so the next change event for
 * that mount point can open it in Explorer.
 */
using System.Collections.Generic;
using PhoneStickTrayAgent.Views;
using Common.UI.Presenters;
using System.Collections.Specialized;
using System.Threading;
using System.Windows.Threading;
using System;
using MelreDex.Model;
using ActivationClient;
using MelreDex.Mount.Service;
using Common.Core.Collections;
using NativeInterop;


namespace PhoneStickTrayAgent.Presenters
{
    /// <summary>
    /// Two locks are used: the instance itself serializes whole device block rebuilds, and
    /// savedStates guards only the state map.
    /// </summary>
    public sealed class TrayPresenterHelper : PropertyChangedClass
    {
        /// <summary>
        /// Created on the first read of Current and never reset by this class.
        /// </summary>
        static TrayPresenterHelper _current;
        ContextMenuItemColletionPresenter _contextMenuItemColletionPresenter;
        /// <summary>
        /// Last connection state seen for each UDID. Current_DeviceConnectionStateChanged compares
        /// against it to decide whether to rebuild a device's menu block or only update its header
        /// state. Every use locks it: the service's events and the rebuild threads arrive on
        /// different threads.
        /// </summary>
        Dictionary<string, DriveFlags> savedStates = new Dictionary<string, DriveFlags>();
        /// <summary>
        /// Set to true for a UDID after a rebuild for a connected state raises DeviceConnected with
        /// the device name.
        /// </summary>
        Dictionary<string, bool> baloonShown = new Dictionary<string, bool>();
        /// <summary>
        /// UDIDs whose mount points were changed through ChangeMountPoint, with the mount point
        /// types still waiting for their change event. A type appears more than once if it is
        /// requested again before its event arrives; each event removes one entry, and a UDID is
        /// dropped when its list empties.
        /// </summary>
        Dictionary<string, List<MountPointType>> udidToOpenExplorer = new Dictionary<string, List<MountPointType>>();

        /// <summary>
        /// Raised with null by AddDeviceToCollection for each connected device it adds, Load
        /// included, and with the device name after a rebuild for a connected state.
        /// </summary>
        internal event Action<string> DeviceConnected;

        /// <summary>
        /// Raised at the end of Current_MountPointChanged with the mount point the service sent,
        /// except when a new app mount point has no Backup or Restore item to go under.
        /// </summary>
        internal event Action<MountPointInfo> MountPointChanged;

        /// <summary>
        /// Raised from the collection-changed handler when the menu list empties while addNoDevice
        /// is true; AddNoDeviceLabel filling an already empty list does not raise it.
        /// </summary>
        internal event EventHandler NoDeviceConnected;
        void RaiseNoDeviceConnected()
        {
            // The handler is copied to a local first, so a handler removed between the null check
            // and the call cannot lead to a call on null.
            var raiseEvent = NoDeviceConnected;
            if (raiseEvent != null)
                raiseEvent(this, EventArgs.Empty);
        }

        void RaiseMountPointChanged(MountPointInfo mountPoint)
        {
            var raiseEvent = MountPointChanged;

            if (raiseEvent != null)
                raiseEvent(mountPoint);
        }

        void RaiseDeviceConnected(string deviceName)
        {
            var raiseEvent = DeviceConnected;

            if (raiseEvent != null)
                raiseEvent(deviceName);
        }

        public static TrayPresenterHelper Current
        {
            get
            {
                if (_current == null)
                    _current = new TrayPresenterHelper();

                return _current;
            }
        }

        public ContextMenuItemColletionPresenter ContextMenuItemColletionPresenter
        {
            get
            {
                return _contextMenuItemColletionPresenter;
            }
            set
            {
                // Setting the same instance again raises no PropertyChanged.
                if (_contextMenuItemColletionPresenter == value) return;

                _contextMenuItemColletionPresenter = value;

                OnPropertyChanged("ContextMenuItemColletionPresenter");
            }
        }

        public TrayPresenterHelper()
        {
            ContextMenuItemColletionPresenter = new ContextMenuItemColletionPresenter();

            // The handler is attached to the collection of this first presenter only.
            ContextMenuItemColletionPresenter.ContextMenuItemColletion.CollectionChanged += new NotifyCollectionChangedEventHandler(ContextMenuItemColletion_CollectionChanged);
        }

        void ContextMenuItemColletion_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ObservableList<DeviceContextMenuItemPresenter> observableList = sender as ObservableList<DeviceContextMenuItemPresenter>;

            // Acts only when the sender is the menu list, that list has just become empty and
            // addNoDevice is true. AddDeviceToCollection clears addNoDevice while it removes the
            // placeholder, so a removal that empties the list does not put the placeholder
            // straight back.
            if ((observableList == null) || (observableList.Count != 0) || (!addNoDevice))
                return;

            // Example: Current_DeviceDeleted removes a block of header, one mount point and
            // separator, Count drops to 0, and this raises NoDeviceConnected and then adds the 'no
            // device' item and a separator.
            App.CurrentApp.Dispatcher.Invoke(DispatcherPriority.Normal, (Common.Core.Action)delegate()
            {

                RaiseNoDeviceConnected();

                ContextMenuItemColletionPresenter.ContextMenuItemColletion.Add(new NoDeviceMenuItemPresenter());

                ContextMenuItemColletionPresenter.ContextMenuItemColletion.Add(new SeparatorContextMenuItemPresenter());
            
            });
        }

        /// <summary>
        /// Returns without subscribing any handler or adding any item, not even the 'no device'
        /// placeholder, if the service cannot be connected or its external API is unavailable.
        /// </summary>
        public void Load()
        {
            if (!ServiceUsbDeviceManager.Current.Connect()) return;

            if (!ServiceUsbDeviceManager.Current.IsExternalAPIAvailable()) return;

            // Handlers are subscribed before the device list is read, so a state change that
            // arrives during the read still reaches Current_DeviceConnectionStateChanged.
            ServiceUsbDeviceManager.Current.DeviceConnectionStateChanged += Current_DeviceConnectionStateChanged;

            ServiceUsbDeviceManager.Current.DeviceRenamed += Current_DeviceRenamed;

            ServiceUsbDeviceManager.Current.DeviceDeleted += Current_DeviceDeleted;

            ServiceUsbDeviceManager.Current.MountPointChanged += Current_MountPointChanged;

            var deviceList = ServiceUsbDeviceManager.Current.WmdcDeviceList();

            // A null Devices list counts as no devices.
            if (deviceList.Devices != null)
                foreach (var device in deviceList.Devices)
                    AddDeviceToCollection(device);

            // Needed here because, with no connected device, nothing was added or removed, so the
            // collection-changed handler never ran to add the placeholder.
            AddNoDeviceLabel();
        }

        /// <summary>
        /// True when the service reports iOS 7.0 or later, so 7.1 gives true and 6.1.3 gives false;
        /// a null version gives false.
        /// </summary>
        public bool GetIsIos7(string udid)
        {
            Version ver = ServiceUsbDeviceManager.Current.GetIosVersion(udid);

            if (ver != null)
                return (ver >= new Version(7, 0));
            return false;
        }

        void Current_IsWiFiEnabledChanged(string udid, bool isEnabled)
        {
            
        }

        void Current_WakeupStarted(string udid)
        {

        }

        void Current_WakeupFinished(string udid, bool connected)
        {
             
        }

        /// <summary>
        /// Guards the collection-changed handler; it is false only while AddDeviceToCollection
        /// removes the 'no device' placeholder.
        /// </summary>
        bool addNoDevice = true;

        /// <summary>
        /// Records the device's flags in savedStates for every device, but adds menu items only
        /// when device.IsConnected is true. The block goes in as the header with name and flags,
        /// then the mount point items, then a separator whose AssociatedDevice is the device, so a
        /// predicate on AssociatedDevice and UDID later removes the whole block, separator
        /// included.
        /// </summary>
        void AddDeviceToCollection(DeviceInfo device)
        {
            // Holding the instance lock keeps one device's removal and re-add on a rebuild thread
            // from interleaving with another device being added; the rebuild thread re-enters this
            // lock when it calls this method.
            lock (this)
            {
                DeviceContextMenuItemPresenter devicePresenter = new DeviceContextMenuItemPresenter();

                devicePresenter.AssociatedDevice = device;

                devicePresenter.Header = device.Name;

                devicePresenter.State = device.Flags;

                lock (savedStates)
                {
                    if (!savedStates.ContainsKey(device.Udid))
                        savedStates.Add(device.Udid, device.Flags);
                    else
                        savedStates[device.Udid] = device.Flags;
                }

                if (device.IsConnected)
                {
                    RaiseDeviceConnected(null);

                    addNoDevice = false;

                    App.CurrentApp.Dispatcher.Invoke(DispatcherPriority.Normal, (Common.Core.Action)delegate()
                    {

                        // Removes the 'no device' item and only the separator with no
                        // AssociatedDevice, the one added with it; separators of devices stay.
                        // Exact type checks are used, so subclasses of these presenters never
                        // match.
                        ContextMenuItemColletionPresenter.ContextMenuItemColletion.RemoveAll((DeviceContextMenuItemPresenter presenter) =>
                        {
                            if (presenter.GetType() == typeof(NoDeviceMenuItemPresenter))
                                return true;

                            if (presenter.GetType() == typeof(SeparatorContextMenuItemPresenter))
                                return (presenter.AssociatedDevice == null);

                            return false;
                        });

                    });

                    // Dispatcher.Invoke returns after the removal has run, so the guard is
                    // restored only once the placeholder is gone.
                    addNoDevice = true;

                    // Mount points are read from the service on the calling thread, before any
                    // item of this device is in the menu.
                    var mountPoints = ServiceUsbDeviceManager.Current.GetListOfMountPoints(device.Udid);

                    App.CurrentApp.Dispatcher.Invoke(DispatcherPriority.Normal, (Common.Core.Action)delegate()
                    {
                        ContextMenuItemColletionPresenter.ContextMenuItemColletion.Add(devicePresenter);
                    });

                    // App mount points are listed only while Mounted is set, and a non-App
                    // mount point is always listed.
                    foreach (var mountPoint in mountPoints.MountPoints)
                    {
                        if (mountPoint.Type == MountPointType.App)
                        {
                            AppMountPointContextMenuItemPresenter appMountPointContextMenuItemPresenter = new AppMountPointContextMenuItemPresenter();

                            MountPointDetails appMountPoint = mountPoint as MountPointDetails;

                            if ((appMountPoint!=null)&&(appMountPoint.Mounted))
                            {
                                appMountPointContextMenuItemPresenter.AssociatedApp = appMountPoint.Application;
                                appMountPointContextMenuItemPresenter.AssociatedDevice = device;
                                appMountPointContextMenuItemPresenter.AssociatedMountPoint = mountPoint;

                                App.CurrentApp.Dispatcher.Invoke(DispatcherPriority.Normal, (Common.Core.Action)delegate()
                                {
                                    ContextMenuItemColletionPresenter.ContextMenuItemColletion.Add(appMountPointContextMenuItemPresenter);
                                });
                            }
                        }
                        else
                        {
                            MountPointContextMenuItemPresenter mountPointContextMenuItemPresenter = new MountPointContextMenuItemPresenter();

                            mountPointContextMenuItemPresenter.AssociatedDevice = device;
                            mountPointContextMenuItemPresenter.AssociatedMountPoint = mountPoint;
                            mountPointContextMenuItemPresenter.DeviceType = device.ModelType;

                            App.CurrentApp.Dispatcher.Invoke(DispatcherPriority.Normal, (Common.Core.Action)delegate()
                            {
                                ContextMenuItemColletionPresenter.ContextMenuItemColletion.Add(mountPointContextMenuItemPresenter);
                            });
                        }
                    }

                    App.CurrentApp.Dispatcher.Invoke(DispatcherPriority.Normal, (Common.Core.Action)delegate()
                    {
                        ContextMenuItemColletionPresenter.ContextMenuItemColletion.Add(new SeparatorContextMenuItemPresenter() { AssociatedDevice = device });
                    });
                }
            }
        }

        /// <summary>
        /// Chooses by state: None removes the device's block; an unknown UDID, or a move between
        /// Paired and a connected state, rebuilds the block on a background thread; any other
        /// change only updates the header's State. Example: saved Paired with a new connected state
        /// gives a rebuild, while a connected device moving to another connected state keeps its
        /// block and gets the new State.
        /// </summary>
        void Current_DeviceConnectionStateChanged(string udid, DriveFlags state)
        {
            if (state != DriveFlags.None)
            {
                bool isRebuildNeeded;
                lock (savedStates)
                {
                    // A UDID never seen before always needs a rebuild, since it has no block and
                    // no recorded state to compare with.
                    isRebuildNeeded = (!savedStates.ContainsKey(udid)) ||
                        ((savedStates[udid] == DriveFlags.Paired) && (DeviceInfo.IsConnectedState(state))) ||
                        ((DeviceInfo.IsConnectedState(savedStates[udid])) && (state == DriveFlags.Paired));
                    // The state is recorded with the comparison, before the background rebuild
                    // starts. A second event for the same UDID then compares against the new state
                    // and does not start another rebuild.
                    savedStates[udid] = state;
                }
                if (isRebuildNeeded)
                {
                    // Runs on a background thread because WmdcDevice and the mount point
                    // query go to the service. The menu is changed only through the dispatcher.
                    new Thread(delegate()
                    {
                        lock (this)
                        {
                            // The device is fetched again so the rebuilt block has its current
                            // name, flags and mount points.
                            DeviceInfo device = ServiceUsbDeviceManager.Current.WmdcDevice(udid);

                            App.CurrentApp.Dispatcher.Invoke(DispatcherPriority.Normal, (Common.Core.Action)delegate()
                            {
                                // Removes every item tied to this UDID, header, mount points and
                                // separator, so AddDeviceToCollection adds the new block at the
                                // end of the list. If this empties the list, the
                                // collection-changed handler puts in the placeholder, and
                                // AddDeviceToCollection takes it out again when the device is
                                // connected.
                                ContextMenuItemColletionPresenter.ContextMenuItemColletion.RemoveAll((DeviceContextMenuItemPresenter presenter) => 
                                {
                                    if ((presenter.AssociatedDevice != null) && (presenter.UDID == udid))
                                        return true;

                                    return false;
                                });
                            });

                            AddDeviceToCollection(device);

                            // AddDeviceToCollection has already raised DeviceConnected with null
                            // if the device is connected, so subscribers can get a null and then a
                            // name for a single rebuild.
                            if (DeviceInfo.IsConnectedState(state))
                            {
                                RaiseDeviceConnected(device.Name);

                                baloonShown[udid] = true;
                            }
                        }

                    }) { IsBackground = true }.Start();
                    return;
                }

                // The exact type check skips the mount point items and separator of the same UDID,
                // which also have AssociatedDevice, so only the header's State changes. This
                // search runs on the calling thread, not through the dispatcher.
                DeviceContextMenuItemPresenter oldPresenter = ContextMenuItemColletionPresenter.ContextMenuItemColletion.Find((device) =>
                {
                    if ((device!=null)&&(device.AssociatedDevice!=null)&&(device.UDID==udid)&&(device.GetType()==typeof(DeviceContextMenuItemPresenter)))
                        return true;

                    return false;
                });

                // No header is found when the device has no block, for example because it was not
                // connected at its last rebuild; the new state is then kept only in savedStates.
                if (oldPresenter!=null)
                    oldPresenter.State = state;

                return;
            }

            // For state None the whole block is removed, and the UDID stays in savedStates with
            // None recorded, so a later state is compared against None and not treated as a new
            // UDID.
            App.CurrentApp.Dispatcher.Invoke(DispatcherPriority.Normal, (Common.Core.Action)delegate()
            {
                ContextMenuItemColletionPresenter.ContextMenuItemColletion.RemoveAll((device) =>
                {
                    if ((device.AssociatedDevice != null) && (device.UDID == udid))
                        return true;
                    return false;
                });
            });

            // Adds the placeholder only if the list is still empty; when the removal itself
            // emptied it, the collection-changed handler has already added one and Count is no
            // longer 0.
            AddNoDeviceLabel();

            lock (savedStates)
            {
                savedStates[udid] = state;
            }
        }

        /// <summary>
        /// Queues one open-in-Explorer request for the mount point's type under its UDID, creating
        /// the list on first use.
        /// </summary>
        void AddMountPointToOpenExplorerList(MountPointInfo mountPoint)
        {
            if (udidToOpenExplorer.ContainsKey(mountPoint.Udid))
            {
                List<MountPointType> mountPoints = udidToOpenExplorer[mountPoint.Udid];
                mountPoints.Add(mountPoint.Type);
            }
            else
            {
                udidToOpenExplorer.Add(mountPoint.Udid, new List<MountPointType>() { mountPoint.Type});
            }
        }

        /// <summary>
        /// Removes one entry of the type, and removes the UDID's key once its list is empty, so a
        /// present key means at least one request is waiting.
        /// </summary>
        void RemoveMountPointFromOpenExplorerList(MountPointInfo mountPoint)
        {
            if (udidToOpenExplorer.ContainsKey(mountPoint.Udid))
            {
                List<MountPointType> mountPoints = udidToOpenExplorer[mountPoint.Udid];
                mountPoints.Remove(mountPoint.Type);
                if (mountPoints.Count == 0)
                    udidToOpenExplorer.Remove(mountPoint.Udid);
            }
        }

        /// <summary>
        /// Uses up a waiting request for the presenter's UDID and type: Explorer opens only if the
        /// presenter reports IsMounted after its mount point was replaced, and the request is
        /// dropped either way, so a change that leaves it unmounted does not keep it waiting.
        /// </summary>
        void TryRunOpenExplorer(MountPointContextMenuItemPresenter mountPointContextMenuItemPresenter)
        {
            if (udidToOpenExplorer.ContainsKey(mountPointContextMenuItemPresenter.AssociatedMountPoint.Udid))
            {
                List<MountPointType> mountPoints = udidToOpenExplorer[mountPointContextMenuItemPresenter.AssociatedMountPoint.Udid];

                if (mountPoints.Contains(mountPointContextMenuItemPresenter.AssociatedMountPoint.Type))
                {
                    if (mountPointContextMenuItemPresenter.IsMounted)
                        mountPointContextMenuItemPresenter.OpenInExplorerCommand.Execute(null);

                    RemoveMountPointFromOpenExplorerList(mountPointContextMenuItemPresenter.AssociatedMountPoint);
                }
            }
        }

        /// <summary>
        /// A request is queued only when the mount point's Mounted is true at the time of the call;
        /// the service is asked to change the mount point either way, and its later change event
        /// leads to TryRunOpenExplorer.
        /// </summary>
        public void ChangeMountPoint(MountPointContextMenuItemPresenter presenter)
        {
            MountPointInfo mountPoint = presenter.AssociatedMountPoint;

            if (mountPoint.Mounted)
                AddMountPointToOpenExplorerList(mountPoint);

            ServiceUsbDeviceManager.Current.ChangeMountPoint(mountPoint);
        }

        /// <summary>
        /// Removes the deleted device's whole block on the UI thread, then adds the placeholder if
        /// the list is empty. The device's savedStates entry is left as it was.
        /// </summary>
        void Current_DeviceDeleted(string udid)
        {
            App.CurrentApp.Dispatcher.Invoke(DispatcherPriority.Normal, (Common.Core.Action)delegate()
            {
                ContextMenuItemColletionPresenter.ContextMenuItemColletion.RemoveAll((device) =>
                {
                    if ((device.AssociatedDevice != null) && (device.UDID == udid))
                        return true;
                    return false;
                });

                AddNoDeviceLabel();
            });
        }

        /// <summary>
        /// A mount point sent as MountPointDetails is an app mount point; any other one is matched
        /// against plain mount point items.
        /// </summary>
        void Current_MountPointChanged(MountPointInfo mountPoint)
        {
            bool isAppMountPoint = !(mountPoint as MountPointDetails == null);

            // Finds the existing item with the same UDID and mount type, using the app item class
            // for app mount points and the plain mount point class otherwise.
            DeviceContextMenuItemPresenter mountPointMenuItemPresenter = !isAppMountPoint ? (DeviceContextMenuItemPresenter)(ContextMenuItemColletionPresenter.ContextMenuItemColletion.Find((device) =>
            {
                return ((device.GetType() == typeof(MountPointContextMenuItemPresenter)) && (device is MountPointContextMenuItemPresenter) && ((device as MountPointContextMenuItemPresenter).AssociatedMountPoint != null) &&
                    ((device as MountPointContextMenuItemPresenter).AssociatedMountPoint.Udid == mountPoint.Udid) && ((device as MountPointContextMenuItemPresenter).MountType == mountPoint.Type));
            }) as MountPointContextMenuItemPresenter) :
            ContextMenuItemColletionPresenter.ContextMenuItemColletion.Find((device) => 
            {
                return ((device.GetType() == typeof(AppMountPointContextMenuItemPresenter)) && (device is AppMountPointContextMenuItemPresenter) && ((device as AppMountPointContextMenuItemPresenter).AssociatedMountPoint != null) &&
                    ((device as AppMountPointContextMenuItemPresenter).AssociatedMountPoint.Udid == mountPoint.Udid) && ((device as AppMountPointContextMenuItemPresenter).MountType == mountPoint.Type));
            }) as AppMountPointContextMenuItemPresenter;

            if (mountPointMenuItemPresenter!=null)
            {
                if (!isAppMountPoint)
                {
                    MountPointContextMenuItemPresenter mountPointPresenter = mountPointMenuItemPresenter as MountPointContextMenuItemPresenter;

                    // A plain mount point item is updated in place with the new mount point, and
                    // only such items can trigger a waiting open-in-Explorer request.
                    if (mountPointPresenter != null)
                        mountPointPresenter.AssociatedMountPoint = mountPoint;

                    TryRunOpenExplorer(mountPointPresenter);
                }
                else
                {
                    // An existing app item is taken out whatever the new Mounted value is, and the
                    // predicate removes every app item of that UDID, not only the one that
                    // matched.
                    App.CurrentApp.Dispatcher.Invoke(DispatcherPriority.Normal, (Common.Core.Action)delegate()
                    {
                        ContextMenuItemColletionPresenter.ContextMenuItemColletion.RemoveAll((device) => 
                        {
                            if ((device.GetType() == typeof(AppMountPointContextMenuItemPresenter)) && (device.AssociatedDevice != null) && 
                                (device.UDID == mountPoint.Udid))
                                return true;
                            return false;
                        });
                    });
                }
            }
            else if (isAppMountPoint)
            {
                // With no app item yet, the new one goes directly after the device's Backup item,
                // or after its Restore item if there is no Backup. Example: a block of header,
                // Backup, separator with Backup at index 1 gets the app item at index 2, between
                // Backup and the separator.
                int index = ContextMenuItemColletionPresenter.ContextMenuItemColletion.FindIndex(0, (device) => 
                {
                    if ((device != null) && (device.GetType() == typeof(MountPointContextMenuItemPresenter)) && (device is MountPointContextMenuItemPresenter) && 
                        ((device as MountPointContextMenuItemPresenter).AssociatedMountPoint != null) && ((device as MountPointContextMenuItemPresenter).AssociatedMountPoint.Udid == mountPoint.Udid) && 
                        ((device as MountPointContextMenuItemPresenter).MountType == MountPointType.Backup))
                        return true;
                    return false; 
                });

                if (index == -1)
                {
                    index = ContextMenuItemColletionPresenter.ContextMenuItemColletion.FindIndex(0, (device) =>
                    {
                        if ((device != null) && (device.GetType() == typeof(MountPointContextMenuItemPresenter)) && (device is MountPointContextMenuItemPresenter) && 
                            ((device as MountPointContextMenuItemPresenter).AssociatedMountPoint != null) && ((device as MountPointContextMenuItemPresenter).AssociatedMountPoint.Udid == mountPoint.Udid) && 
                            ((device as MountPointContextMenuItemPresenter).MountType == MountPointType.Restore))
                            return true;
                        return false;
                    });
                }

                // With neither item, the device has no block to join, and the method returns
                // without raising MountPointChanged.
                if (index == -1)
                    return;

                AppMountPointContextMenuItemPresenter appMountPointContextMenuItemPresenter = new AppMountPointContextMenuItemPresenter();

                MountPointDetails appMountPoint = mountPoint as MountPointDetails;
                // An app mount point that is not Mounted adds nothing, but MountPointChanged is
                // still raised.
                if ((appMountPoint != null) && (appMountPoint.Mounted))
                {
                    appMountPointContextMenuItemPresenter.AssociatedApp = appMountPoint.Application;
                    appMountPointContextMenuItemPresenter.AssociatedMountPoint = mountPoint;
                    // The device is taken from the Backup or Restore item found, since the event
                    // carries only the mount point with its UDID.
                    appMountPointContextMenuItemPresenter.AssociatedDevice = ContextMenuItemColletionPresenter.ContextMenuItemColletion[index].AssociatedDevice;

                    App.CurrentApp.Dispatcher.Invoke(DispatcherPriority.Normal, (Common.Core.Action)delegate()
                    {
                        ContextMenuItemColletionPresenter.ContextMenuItemColletion.Insert(index + 1, appMountPointContextMenuItemPresenter);
                    });
                }
            }

            RaiseMountPointChanged(mountPoint);
        }

        void Current_DeviceRenamed(string udid, string newName)
        {
            // Find returns the first item of the UDID, which is the header because
            // AddDeviceToCollection adds it before the device's other items; only its Header gets
            // the new name.
            DeviceContextMenuItemPresenter oldPresenter = ContextMenuItemColletionPresenter.ContextMenuItemColletion.Find((device) =>
            {
                if ((device != null) && (device.AssociatedDevice != null) && (device.UDID == udid))
                    return true;

                return false;
            });

            if (oldPresenter != null)
                oldPresenter.Header = newName;
        }

        /// <summary>
        /// Fetches the device on a background thread, adds its block and raises DeviceConnected
        /// with its name; unlike the rebuild path, it removes no old items first and sets nothing
        /// in baloonShown.
        /// </summary>
        void Current_DeviceConnected(string udid)
        {
            new Thread(delegate()
            {
                DeviceInfo device = ServiceUsbDeviceManager.Current.WmdcDevice(udid);

                AddDeviceToCollection(device);

                RaiseDeviceConnected(device.Name);

            })
            { IsBackground = true }.Start();
        }

        void AddNoDeviceLabel()
        {
            if (ContextMenuItemColletionPresenter.ContextMenuItemColletion.Count == 0)
            {
                App.CurrentApp.Dispatcher.Invoke(DispatcherPriority.Normal, (Common.Core.Action)delegate()
                {
                    ContextMenuItemColletionPresenter.ContextMenuItemColletion.Add(new NoDeviceMenuItemPresenter());

                    ContextMenuItemColletionPresenter.ContextMenuItemColletion.Add(new SeparatorContextMenuItemPresenter());
                });
            }
        }

        /// <summary>
        /// Returns the Icon bytes from the service's icon info for the app with this bundle id on
        /// the given device.
        /// </summary>
        public byte[] ApplicationIcon(string udid, string bundleId)
        {
            var info = ServiceUsbDeviceManager.Current.GetIconForApp(udid, bundleId);

            return info.Icon;
        }
    }
}
