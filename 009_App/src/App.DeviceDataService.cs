/*
 * Keeps a persisted list of known devices and answers a single shared service endpoint about them,
 * their mount points and their applications, while reacting to session events raised by
 * DeviceFileCache. Session-added and session-updated events are handed to background threads.
 * Those threads take the model lock, update the stored device record and push notifications to
 * every subscribed callback channel through EnumerateSubscribers. Methods read the model with
 * PersistedState.Load(null), edit records in place under mrwModel and call SaveModel, which only
 * sets a dirty flag that a one-shot two-minute timer later turns into a save. Wakeup requests
 * leave a SignalHandle in msWakeupInfo that a later connection of that device, or disabling its
 * Wi-Fi, signals to end the wait. Requests to change a single mount point go through
 * ChangeMountPoint, which decides between unmounting and mounting and writes the resulting entry
 * back to the model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.ServiceModel;
using Common.Core.Logging;
using MelreDex.WCFServices.PSDataService;
using Common.WinInterop.Win32;
using Common.WinInterop.Helpers;
using ActivationClient;
using DriversInstaller;

namespace App
{
    /// <summary>
    /// Service
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class DeviceDataService : IPSDataService
    {
        /// <summary>
        /// Interval of the save check in milliseconds (120000 ms is two minutes); the timer is
        /// armed one-shot with this value and re-armed after each check, so checks never overlap.
        /// </summary>
        private const int kSaveModelTimerInterval = 120000;

        /// <summary>
        /// Guards the model, the subscriber dictionary and the wakeup list. It is built with the
        /// recursion-supporting policy because methods that hold it call others that enter it
        /// again; for example ConnectDevice holds the write lock and calls UpdateDeviceRecord,
        /// which enters the write lock once more.
        /// </summary>
        private Common.WinInterop.Synchronization.ReaderWriterLockSlim mrwModel = new Common.WinInterop.Synchronization.ReaderWriterLockSlim(Common.WinInterop.Synchronization.LockRecursionPolicy.SupportsRecursion);
        /// <summary>
        /// Callback channels keyed by the subscriber id passed to SubscribeToDataUpdates; a
        /// repeated id replaces the earlier channel, and a channel whose call throws is dropped by
        /// EnumerateSubscribers.
        /// </summary>
        private Dictionary<string, IPSDataServiceUpdatesSubscriber> mDataUpdatesSubscribers = new Dictionary<string,IPSDataServiceUpdatesSubscriber>();
        /// <summary>
        /// Pending wakeups, one SignalHandle per Wakeup call for a known device, whose Name is the
        /// device udid; several can exist for the same udid, and UpdateDeviceRecord and
        /// SetIsWiFiEnabled signal and remove all of them for that udid.
        /// </summary>
        private List<SignalHandle> msWakeupInfo = new List<SignalHandle>();
        /// <summary>
        /// Udids for which UpdateDeviceRecord started a process when the device connected; each
        /// udid is added at most once.
        /// </summary>
        private List<String> mAutomaticWakeupUdid = new List<string>();

        private Timer mSaveModelNeededCheckTimer;
        /// <summary>
        /// Serializes InstallDrivers, so the manager is created once and two starts cannot
        /// interleave.
        /// </summary>
        private readonly object mDriversInstallationLock = new object();
        private DriversInstallationManager mDriversInstallationManager;
        /// <summary>
        /// Dirty flag, 1 when the model has unsaved changes and 0 otherwise; it is read and written
        /// only through Interlocked.Exchange, so the timer thread and request threads need no lock
        /// for it.
        /// </summary>
        private int mSaveModelNeeded = 0;

        /// <summary>
        /// The single instance, created at type initialization, so its constructor loads the model
        /// and subscribes to the cache events once.
        /// </summary>
        private static DeviceDataService sInstance = new DeviceDataService();

        public static DeviceDataService Instance
        {
            get
            {
                return sInstance;
            }
        }

        /// <summary>
        /// Raised by ConfirmRemount before a mount when nothing is mounted yet; handlers receive a
        /// box holding true and may set it to false to refuse.
        /// </summary>
        public event Action<Common.Core.Types.Boxed<bool>> RemountConfirmation;

        /// <summary>
        /// Called after each edit to the model. Several edits between two timer ticks coalesce into
        /// one save: a rename at 10 s and a Wi-Fi toggle at 50 s after the last check are both
        /// written by the tick at 120 s.
        /// </summary>
        private void SaveModel()
        {
            // Only mark the model for saving and let a timer save it after a period of time to optimize perfomance and reduce disk writes.
            Interlocked.Exchange(ref mSaveModelNeeded, 1);
    }

        /// <summary>
        /// Loads the persisted state with a saver built from settings and starts from an empty
        /// DeviceStateData when Load returns null; the immediate Save(null) writes that state out
        /// at startup. The save timer is started first, then the session filter and event handlers
        /// are attached, and OnAvailabilityChanged runs once with the cache's current state, so the
        /// cache is started or stopped according to its state at construction.
        /// </summary>
        public DeviceDataService()
        {
            PersistedState model = PersistedState.Load(SettingsLoader.GetSaver(StringResources.ReadString(5900)));
            if (model == null)
            {
                model = new PersistedState();
                model.Data = new DeviceStateData();
            }
            model.Save(null);

            // The first check runs 120000 ms after construction; Timeout.Infinite as the period
            // makes the timer one-shot, and SaveModelNeededCheckTimer re-arms it.
            mSaveModelNeededCheckTimer = new Timer(SaveModelNeededCheckTimer, null, kSaveModelTimerInterval, Timeout.Infinite);

            // The cache consults this filter for sessions; IsConnectionAllowed returns false only
            // for a non-USB session of a known device whose Wi-Fi is disabled.
            DeviceFileCache.Instance.SessionFilter = AcceptSession;
            DeviceFileCache.Instance.SessionAdded += OnSessionAdded;
            DeviceFileCache.Instance.SessionUpdated += OnSessionUpdated;
            DeviceFileCache.Instance.SessionRemoved += OnSessionRemoved;
            DeviceFileCache.Instance.AvailabilityChanged += OnAvailabilityChanged;
            DeviceFileCache.Instance.IconChanged += OnApplicationIconChanged;
            DeviceFileCache.Instance.AppDataChanged += OnApplicationDataChanged;
            DeviceFileCache.Instance.TransferFinished += OnTransferFinished;

            OnAvailabilityChanged(DeviceFileCache.Instance.IsEnabled);

            NativeCode.LoadLibrary(StringResources.ReadString(5921));
        }

        #region Private Methods

        /// <summary>
        /// Calls the action for every subscriber and drops any subscriber whose call throws, such
        /// as a closed callback channel. Removal happens after the loop because the dictionary
        /// cannot change while it is being enumerated. The removal edits the dictionary, so this
        /// takes the write lock: notifications from threads that hold no lock (a session update, a
        /// finished wakeup) then cannot enumerate it while another removes from it.
        /// </summary>
        private void EnumerateSubscribers(Action<string, IPSDataServiceUpdatesSubscriber> action)
        {
            bool fLockTaken = false;

            try
            {
                mrwModel.EnterWriteLock();
                fLockTaken = true;

                List<String> keysToRemove = new List<string>();
                foreach (var subscriber in mDataUpdatesSubscribers)
                {
                    try
                    {
                        // Each call gets the subscriber's key and channel; any exception, not only
                        // a communication failure, marks that subscriber for removal while the
                        // others are still called.
                        action(subscriber.Key, subscriber.Value);
                    }
                    catch
                    {
                        keysToRemove.Add(subscriber.Key);
                    }
                }

                foreach (var key in keysToRemove)
                {
                    mDataUpdatesSubscribers.Remove(key);
                }
            }
            finally
            {
                if (fLockTaken)
                {
                    mrwModel.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Starts the device cache when the device library is available and stops it otherwise; it
        /// runs from the constructor, from the AvailabilityChanged event and after a successful
        /// driver installation.
        /// </summary>
        private void OnAvailabilityChanged(bool available)
        {
            if (available)
            {
                DeviceFileCache.Instance.TryStart();
            }
            else
            {
                DeviceFileCache.Instance.TryStop();
            }
        }

        private bool AcceptSession(DeviceConnection connection)
        {
            return IsConnectionAllowed(connection);
        }

        /// <summary>
        /// ConnectDevice waits for the write lock and calls subscribers, so it runs on its own
        /// background thread instead of the thread that raised the event; being a background thread
        /// it does not keep the process alive.
        /// </summary>
        private void OnSessionAdded(DeviceConnection connection)
        {
            Thread thread = new Thread(() => ConnectDevice(connection));
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// As for a new session, the notification runs on a background thread so the raising thread
        /// does not wait for the lock or the subscribers.
        /// </summary>
        private void OnSessionUpdated(DeviceConnection connection)
        {
            Thread thread = new Thread(() => NotifyDeviceUpdated(connection));
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Unlike added and updated sessions, removal is handled on the raising thread, which waits
        /// for the write lock.
        /// </summary>
        private void OnSessionRemoved(DeviceConnection connection)
        {
            DisconnectDevice(connection);
        }

        /// <summary>
        /// A USB session is always accepted; a Wi-Fi session is refused only when the model knows
        /// the device and its WiFiEnabled is false. A missing model, a missing device list or an
        /// unknown udid all accept, so a new device can connect over Wi-Fi before it has a record.
        /// </summary>
        private bool IsConnectionAllowed(DeviceConnection connection)
        {
            bool fLockTaken = false;

            try
            {
                mrwModel.EnterReadLock();
                fLockTaken = true;

                if (connection.IsUsb)
                {
                    return true;
                }

                PersistedState model = PersistedState.Load(null);
                if (model != null && model.Data != null && model.Data.Devices != null)
                {
                    DeviceRecord modelDevice = model.Data.Devices.Find(device => device.Udid == connection.Udid);
                    if (modelDevice != null)
                    {
                        return modelDevice.WiFiEnabled;
                    }
                }

                return true;
            }
            finally
            {
                if (fLockTaken)
                {
                    mrwModel.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Runs on a background thread for each new session. Under the write lock it makes sure the
        /// model has data and a device list, reports the connection, creates a record for an
        /// unknown udid, and refreshes the record through UpdateDeviceRecord when the session is
        /// USB or the device has Wi-Fi enabled. A connection already closed by the time the lock is
        /// held is skipped.
        /// </summary>
        private void ConnectDevice(DeviceConnection connection)
        {
            bool fLockTaken = false;

            try
            {
                mrwModel.EnterWriteLock();
                fLockTaken = true;

                // The inner try ends the work silently if the connection is disposed during any
                // step, while the outer finally still releases the lock.
                try
                {
                    PersistedState model = PersistedState.Load(null);
                    if (model != null && !connection.IsClosed)
                    {
                        if (model.Data == null)
                        {
                            model.Data = new DeviceStateData();
                        }
                        if (model.Data.Devices == null)
                        {
                            model.Data.Devices = new DeviceRecordList();
                        }

                        // Any IsFirstConnection value other than true, null included, selects the
                        // second connection kind, the same as false; the track is sent on every
                        // accepted connection, not only the first.
                        string connectionKind = connection.IsFirstConnection == true ? StringResources.ReadString(5605) : StringResources.ReadString(5602);
                        TrackReporter.Instance.SendTrack(MelreDex.TrackReporting.TrackTypes.DeviceConnected, new string[] { connection.ModelType.ToString(), connectionKind });

                        DeviceRecord modelDevice = model.Data.Devices.Find(device => device.Udid == connection.Udid);
                        // A new record copies its identity fields from the connection after a
                        // Refresh; its mount points start as an empty collection, which
                        // UpdateDeviceRecord fills.
                        if (modelDevice == null)
                        {
                            connection.Refresh();
                            modelDevice = new DeviceRecord();
                            modelDevice.Udid = connection.Udid;
                            modelDevice.ProductType = connection.ProductType;
                            modelDevice.HardwareModel = connection.HardwareModel;
                            modelDevice.ModelNumber = connection.ModelNumber;
                            modelDevice.MountPoints = new MountPointCollection();
                            model.Data.Devices.Add(modelDevice);
                            SaveModel();
                        }

                        // A Wi-Fi session of a device whose Wi-Fi is off keeps its record but gets
                        // no update, no notification and no wakeup release.
                        if (modelDevice.WiFiEnabled || connection.IsUsb)
                        {
                            UpdateDeviceRecord(connection, modelDevice);
                        }
                    }
                }
                catch (ObjectDisposedException)
                {
                }
            }
            finally
            {
                if (fLockTaken)
                {
                    mrwModel.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Runs on a background thread; the flags combine the connection's transports with the
        /// stored pairing record, so an unknown udid is reported with DriveFlags.None.
        /// </summary>
        private void NotifyDeviceUpdated(DeviceConnection connection)
        {
            OnDeviceConnectionStateChanged(connection.Udid, GetMountFlags(connection.Udid, connection.IsUsb, connection.IsWiFi));
        }

        /// <summary>
        /// Reports the device as on neither transport, leaving only Paired if a pairing record is
        /// stored, then removes the session's mounts; both steps run under the write lock.
        /// </summary>
        private void DisconnectDevice(DeviceConnection connection)
        {
            bool fLockTaken = false;

            try
            {
                mrwModel.EnterWriteLock();
                fLockTaken = true;

                OnDeviceConnectionStateChanged(connection.Udid, GetMountFlags(connection.Udid, false, false));
                DeviceFileCache.Instance.TryRemoveSessionMounts(connection.Udid);
            }
            finally
            {
                if (fLockTaken)
                {
                    mrwModel.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Copies the connection's current details into the record and rebuilds its mount entries,
        /// then notifies subscribers, releases pending wakeups for the device and either remounts
        /// what was mounted before or starts a process in the user session. ConnectDevice calls it
        /// with the write lock already held, and it enters the lock again.
        /// </summary>
        private void UpdateDeviceRecord(DeviceConnection connection, DeviceRecord modelDevice)
        {
            bool fLockTaken = false;

            try
            {
                mrwModel.EnterWriteLock();
                fLockTaken = true;

                // Refresh runs first so the pairing record, trust state, name and version read
                // below are current.
                connection.Refresh();

                // Each value overwrites the record only when the connection supplies it; a null
                // pairing record, an unknown trust state or a null name keeps what was stored.
                byte[] pairingRecord = connection.GetPairingRecord();
                if (pairingRecord != null)
                {
                    modelDevice.PairingRecord = pairingRecord;
                }

                bool? isTrusted = connection.IsTrusted;
                if (isTrusted.HasValue)
                {
                    modelDevice.IsTrusted = isTrusted.Value;
                }

                // RenameDevice sets NameConfirmed, after which the device's own name no longer
                // overwrites the stored one.
                if (!modelDevice.NameConfirmed)
                {
                    string name = connection.DeviceName;
                    if (name != null)
                    {
                        modelDevice.Name = name;
                    }
                }

                // HardwareModel is filled only when empty, whereas ProductVersion is replaced each
                // time the connection reports one.
                if (string.IsNullOrEmpty(modelDevice.HardwareModel))
                {
                    modelDevice.HardwareModel = connection.HardwareModel;
                }

                if (connection.ProductVersion != null)
                {
                    modelDevice.ProductVersion = connection.ProductVersion;
                }

                // The old entries stay in existingEntries because the remount step below needs
                // their Mounted flags after the record's entries are replaced.
                MountPointEntryList existingEntries = modelDevice.MountPoints.Entries;
                MountPointEntryList newEntries = new MountPointEntryList();

                // The five fixed types pair with defaultWritable by index: AFC6, Media and Docs
                // default to writable, Containers_Data and Containers_Bundle to read-only.
                MelreDex.Model.MountPointType[] types =
                {
                    MelreDex.Model.MountPointType.AFC6,
                    MelreDex.Model.MountPointType.Media,
                    MelreDex.Model.MountPointType.Docs,
                    MelreDex.Model.MountPointType.Containers_Data,
                    MelreDex.Model.MountPointType.Containers_Bundle
                };
                bool[] defaultWritable = { true, true, true, false, false };

                // Each new entry keeps the stored writability when an entry of its type exists and
                // otherwise takes the default; Mounted always starts false. For example, a stored
                // Media entry with Writable false stays false, and a missing Containers_Data entry
                // becomes false.
                for (int i = 0; i < types.Length; i++)
                {
                    MelreDex.Model.MountPointType type = types[i];
                    MountPointEntry existingEntry = existingEntries != null ? existingEntries.Find(x => x.Type == type) : null;
                    newEntries.Add(new MountPointEntry
                    {
                        Type = type,
                        Writable = existingEntry != null ? existingEntry.Writable : defaultWritable[i],
                        Mounted = false
                    });
                }

                // The App entry is added last; it keeps its bundle id and stays writable only when
                // a stored App entry exists and was writable, so a record with no App entry gets a
                // read-only App entry with no bundle id.
                ApplicationMountPointEntry existingAppEntry = existingEntries != null ? existingEntries.Find(x => x.Type == MelreDex.Model.MountPointType.App) as ApplicationMountPointEntry : null;
                newEntries.Add(new ApplicationMountPointEntry
                {
                    Type = MelreDex.Model.MountPointType.App,
                    Writable = existingAppEntry != null && existingAppEntry.Writable,
                    BundleId = existingAppEntry != null ? existingAppEntry.BundleId : null,
                    Mounted = false
                });

                // Replacing the whole list also drops any stored entry of a type outside these
                // six.
                modelDevice.MountPoints.Entries = newEntries;
                SaveModel();

                // Uses the record's pairing record as just updated, so a device paired during this
                // connection is reported with Paired.
                OnDeviceConnectionStateChanged(modelDevice.Udid, GetMountFlags(connection.IsUsb, connection.IsWiFi, modelDevice.PairingRecord != null));

                // The device's arrival ends every pending wakeup for its udid: setting the event
                // releases the wait in WakeupDevice, and the handle leaves the list.
                List<SignalHandle> wakeupInfoListToBeRemoved = msWakeupInfo.FindAll(x => x.Name == modelDevice.Udid);
                if (wakeupInfoListToBeRemoved != null && wakeupInfoListToBeRemoved.Count > 0)
                {
                    for (var i = 0; i < wakeupInfoListToBeRemoved.Count; i++)
                    {
                        wakeupInfoListToBeRemoved[i].SignalEvent.Set();
                        msWakeupInfo.Remove(wakeupInfoListToBeRemoved[i]);
                    }
                }

                bool showWelcomeScreen = SettingsStore.Instance.GetShowWelcomeScreen();
                // With RemountOnConnect set, each old entry is passed back to ChangeMountPoint
                // marked as an automatic remount. ToMountPoint reports an old entry as mounted
                // only if it was mounted and the session exists, and since every new entry starts
                // unmounted, ChangeMountPoint tries to mount exactly those; old unmounted entries
                // are written back unmounted with their writability.
                if (modelDevice.RemountOnConnect)
                {
                    if (existingEntries != null)
                    {
                        for (int i = 0; i < existingEntries.Count; i++)
                        {
                            MountPointInfo mountPoint = ToMountPoint(modelDevice.Udid, existingEntries[i]);
                            mountPoint.IsAutoRemount = true;
                            ChangeMountPoint(mountPoint);
                        }
                    }
                }
                else if (SettingsStore.Instance.GetShowAutoPlay() || showWelcomeScreen)
                {
                    // The device-specific process, given the sanitized udid as its argument,
                    // starts only when the welcome screen is off and the named process is not
                    // already running; in every other case the second executable starts without
                    // arguments.
                    if (!showWelcomeScreen && !ProcessHelper.ProcessExists(StringResources.ReadString(5055), -1))
                    {
                        // Keeps only letters, digits and '-', so the udid cannot add extra
                        // arguments to the command line; "ab-12 x;y" becomes "ab-12xy", and a null
                        // udid gives an empty string.
                        string safeUdid = new string((modelDevice.Udid ?? string.Empty).Where(c => char.IsLetterOrDigit(c) || c == '-').ToArray());
                        ProcessHelper.CreateProcessAsUser(PathResolver.GetFullPath(StringResources.ReadString(5608)), String.Format(StringResources.ReadString(5653), safeUdid), null, StringResources.ReadString(5530), SessionWatcherService.Instance.ActiveSessionId, 10u);
                    }
                    else
                    {
                        ProcessHelper.CreateProcessAsUser(PathResolver.GetFullPath(StringResources.ReadString(5672)), string.Empty, null, StringResources.ReadString(5530), SessionWatcherService.Instance.ActiveSessionId, 10u);
                    }

                    if (!mAutomaticWakeupUdid.Contains(modelDevice.Udid))
                    {
                        mAutomaticWakeupUdid.Add(modelDevice.Udid);
                    }
                }
            }
            finally
            {
                if (fLockTaken)
                {
                    mrwModel.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Reports the changed application as installed so subscribers refresh it; the lookup
        /// leaves out hidden applications and the icon, so a hidden or unknown bundle id is
        /// reported as null.
        /// </summary>
        private void OnApplicationIconChanged(string udid, string bundleId)
        {
            OnApplicationInstalled(GetApplication(udid, bundleId, false, false));
        }

        /// <summary>
        /// When an application's data changes, an App mount currently showing that bundle id is
        /// unmounted and cleared through ChangeMountPoint, and subscribers are told the application
        /// was uninstalled; this lookup includes hidden applications.
        /// </summary>
        private void OnApplicationDataChanged(string udid, string bundleId)
        {
            bool fLockTaken = false;

            try
            {
                mrwModel.EnterWriteLock();
                fLockTaken = true;

                // GetMountPoint builds a MountPointDetails for the App type, so the cast yields
                // null only when the device or its App entry is missing.
                MountPointDetails applicationMountPoint = GetMountPoint(udid, MelreDex.Model.MountPointType.App) as MountPointDetails;
                if (applicationMountPoint != null &&
                    applicationMountPoint.Application != null &&
                    applicationMountPoint.Application.BundleId == bundleId &&
                    applicationMountPoint.Mounted)
                {
                    applicationMountPoint.Mounted = false;
                    applicationMountPoint.Application = null;
                    ChangeMountPoint(applicationMountPoint);
                }

                OnApplicationUninstalled(GetApplication(udid, bundleId, true, false));
            }
            finally
            {
                if (fLockTaken)
                {
                    mrwModel.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Records the byte count of the last finished transfer for a known device, which
        /// GetMountProgress reads back; unknown udids are ignored.
        /// </summary>
        private void OnTransferFinished(string udid, ulong transferredBytes)
        {
            bool fLockTaken = false;

            try
            {
                mrwModel.EnterWriteLock();
                fLockTaken = true;

                PersistedState model = PersistedState.Load(null);
                if (model != null && model.Data != null && model.Data.Devices != null)
                {
                    DeviceRecord modelDevice = model.Data.Devices.Find(device => device.Udid == udid);
                    if (modelDevice != null)
                    {
                        modelDevice.TransferredBytes = transferredBytes;
                        SaveModel();
                    }
                }
            }
            finally
            {
                if (fLockTaken)
                {
                    mrwModel.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Each notifier below forwards one call to every subscriber through EnumerateSubscribers
        /// and so enters the write lock, re-entering it when the calling thread already holds it.
        /// </summary>
        private void OnWakeupStarted(String udid)
        {
            EnumerateSubscribers(delegate(string key, IPSDataServiceUpdatesSubscriber subscriber)
            {
                subscriber.OnWakeupStarted(udid);
            }
            );
        }

        /// <summary>
        /// WakeupDevice passes false for an unknown device or a timeout, and otherwise a value
        /// derived from the handle.
        /// </summary>
        private void OnWakeupFinished(String udid, bool success)
        {
            EnumerateSubscribers(delegate(string key, IPSDataServiceUpdatesSubscriber subscriber)
            {
                subscriber.OnWakeupFinished(udid, success);
            }
            );
        }

        private void OnDeviceConnectionStateChanged(String udid, DriveFlags flags)
        {
            EnumerateSubscribers(delegate(string key, IPSDataServiceUpdatesSubscriber subscriber)
            {
                subscriber.OnDeviceConnectionStateChanged(udid, flags);
            }
            );
        }

        /// <summary>
        /// newName is null when RenameDevice did not find the device.
        /// </summary>
        private void OnDeviceRenamed(String currentUdid, String newName)
        {
            EnumerateSubscribers(delegate(string key, IPSDataServiceUpdatesSubscriber subscriber)
            {
                subscriber.OnDeviceRenamed(currentUdid, newName);
            }
            );
        }

        private void OnDeviceDeleted(String currentUdid)
        {
            EnumerateSubscribers(delegate(string key, IPSDataServiceUpdatesSubscriber subscriber)
            {
                subscriber.OnDeviceDeleted(currentUdid);
            }
            );
        }

        /// <summary>
        /// value is the stored Wi-Fi state after the request, which can differ from the requested
        /// one.
        /// </summary>
        private void OnIsWiFiEnabledChanged(string currentUdid, bool value)
        {
            EnumerateSubscribers(delegate(string key, IPSDataServiceUpdatesSubscriber subscriber)
            {
                subscriber.OnIsWiFiEnabledChanged(currentUdid, value);
            }
            );
        }

        private void OnApplicationInstalled(ApplicationInfo installedApplication)
        {
            EnumerateSubscribers(delegate(string key, IPSDataServiceUpdatesSubscriber subscriber)
            {
                subscriber.OnApplicationInstalled(installedApplication);
            }
            );
        }

        private void OnApplicationUninstalled(ApplicationInfo installedApplication)
        {
            EnumerateSubscribers(delegate(string key, IPSDataServiceUpdatesSubscriber subscriber)
            {
                subscriber.OnApplicationUninstalled(installedApplication);
            }
            );
        }

        private void OnMountPointChanging(MountPointInfo mountPoint)
        {
            EnumerateSubscribers(delegate(string key, IPSDataServiceUpdatesSubscriber subscriber)
            {
                subscriber.OnMountPointChanging(mountPoint);
            }
            );
        }

        private void OnMountPointChanged(MountPointInfo mountPoint)
        {
            EnumerateSubscribers(delegate(string key, IPSDataServiceUpdatesSubscriber subscriber)
            {
                subscriber.OnMountPointChanged(mountPoint);
            }
            );
        }

        /// <summary>
        /// All RemountConfirmation handlers share one box that starts as true, so its value after
        /// the last handler decides, and with no handler the answer is true. The read lock is held
        /// during the callbacks, so the model cannot be written while a handler decides.
        /// </summary>
        private bool ConfirmRemount()
        {
            bool fLockTaken = false;

            try
            {
                mrwModel.EnterReadLock();
                fLockTaken = true;

                Action<Common.Core.Types.Boxed<bool>> handler = RemountConfirmation;
                if (handler != null)
                {
                    Common.Core.Types.Boxed<bool> confirmed = (Common.Core.Types.Boxed<bool>)true;
                    handler(confirmed);
                    return (bool)confirmed;
                }

                return true;
            }
            finally
            {
                if (fLockTaken)
                {
                    mrwModel.ExitReadLock();
                }
            }
        }

        #endregion

        #region IPSDataService Methods

        /// <summary>
        /// Writes the model now under the read lock, so no writer can change it during the save;
        /// returns false when no model is loaded or Save reports failure.
        /// </summary>
        public bool SaveState()
        {
            Logger.Log(StringResources.ReadString(5701), LogMessageLevel.Debug);

            bool saved;
            bool fLockTaken = false;
            try
            {
                mrwModel.EnterReadLock();
                fLockTaken = true;

                PersistedState model = PersistedState.Load(null);
                if (model != null)
                {
                    Logger.Log(StringResources.ReadString(5754), LogMessageLevel.Trace);
                    saved = model.Save(null);
                }
                else
                {
                    saved = false;
                }
            }
            finally
            {
                if (fLockTaken)
                {
                    mrwModel.ExitReadLock();
                }
            }

            Logger.Log(StringResources.ReadString(5823) + saved, LogMessageLevel.Debug);

            return saved;
        }

        /// <summary>
        /// Clears the dirty flag atomically and saves only when it was set; a clean model reports
        /// true without writing. On a failed save the flag is set again so the next tick retries,
        /// and any edit after the flag was cleared sets it anew for the following tick.
        /// </summary>
        public bool SaveStateIfDirty()
        {
            int exchangeResult = Interlocked.Exchange(ref mSaveModelNeeded, 0);
            if (exchangeResult == 0)
            {
                return true;
            }

            bool saved = SaveState();

            if (!saved)
            {
                SaveModel();
            }

            return saved;
        }

        /// <summary>
        /// Saves if dirty and only then re-arms the one-shot timer, so the next check comes 120000
        /// ms after this one finishes and a slow save never overlaps another check.
        /// </summary>
        private void SaveModelNeededCheckTimer(Object state)
        {
            SaveStateIfDirty();
            mSaveModelNeededCheckTimer.Change(kSaveModelTimerInterval, Timeout.Infinite);
        }

        /// <summary>
        /// Asks the cache to look for the device library again before reporting whether it is
        /// enabled.
        /// </summary>
        public Boolean IsAMDeviceExternalAPIAvailable()
        {
            DeviceFileCache.Instance.RefreshEnabled();

            return DeviceFileCache.Instance.IsEnabled;
        }

        /// <summary>
        /// Refreshes the mounting libraries' state before reporting whether they are available.
        /// </summary>
        public Boolean IsMountingExternalAPIAvailable()
        {
            MountRegistry.Instance.RefreshLibsState();

            return MountRegistry.Instance.LibsAvailable;
        }

        /// <summary>
        /// The iOS version the device reported when it last connected; null for an unknown device.
        /// </summary>
        public Version GetIosVersion(string udid)
        {
            bool fLockTaken = false;
            try
            {
                mrwModel.EnterReadLock();
                fLockTaken = true;

                PersistedState model = PersistedState.Load(null);
                if (model != null && model.Data != null && model.Data.Devices != null)
                {
                    DeviceRecord modelDevice = model.Data.Devices.Find(device => device.Udid == udid);
                    Version version;
                    // Version.TryParse needs at least major and minor parts, so "17.2.1" gives
                    // 17.2.1, while "17", an empty or a null ProductVersion gives null.
                    if (modelDevice != null && Version.TryParse(modelDevice.ProductVersion, out version))
                    {
                        return version;
                    }
                }
            }
            finally
            {
                if (fLockTaken)
                {
                    mrwModel.ExitReadLock();
                }
            }

            return null;
        }

        /// <summary>
        /// Stores the caller's WCF callback channel under subscriberId, replacing any earlier
        /// channel for that id. Any failure, such as a call outside a service operation where
        /// OperationContext.Current is null, returns false, and the finally block still releases
        /// the lock.
        /// </summary>
        public Boolean SubscribeToDataUpdates(String subscriberId)
        {
            bool fLockTaken = false;

            try
            {
                mrwModel.EnterWriteLock();
                fLockTaken = true;

                IPSDataServiceUpdatesSubscriber subscriber = OperationContext.Current.GetCallbackChannel<IPSDataServiceUpdatesSubscriber>();
                mDataUpdatesSubscribers[subscriberId] = subscriber;
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (fLockTaken)
                {
                    mrwModel.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Removing an unknown id does nothing.
        /// </summary>
        public void UnsubscribeFromDataUpdates(String subscriberId)
        {
            bool fLockTaken = false;

            try
            {
                mrwModel.EnterWriteLock();
                fLockTaken = true;

                mDataUpdatesSubscribers.Remove(subscriberId);
            }
            finally
            {
                if (fLockTaken)
                {
                    mrwModel.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Builds one DeviceInfo per stored record, in stored order, through GetDevice, which
        /// re-enters the read lock. With no records the Devices array is left unset, and with no
        /// model or data the result is null.
        /// </summary>
        public DeviceList GetDevices()
        {
            bool fLockTaken = false;
            try
            {
                mrwModel.EnterReadLock();
                fLockTaken = true;

                PersistedState model = PersistedState.Load(null);

                if (model != null && model.Data != null)
                {
                    DeviceList retModel = new DeviceList();
                    DeviceRecordList devices = model.Data.Devices;
                    if (devices != null && devices.Count > 0)
                    {
                        retModel.Devices = new DeviceInfo[devices.Count];
                        for (int i = 0; i < retModel.Devices.Length; i++)
                        {
                            DeviceRecord device = devices[i];
                            DeviceInfo retDevice = GetDevice(device.Udid);
                            retModel.Devices[i] = retDevice;
                        }
                    }
                    return retModel;
                }
            }
            finally
            {
                if (fLockTaken)
                {
                    mrwModel.ExitReadLock();
                }
            }
            return null;
        }

        /// <summary>
        /// Combines the stored record with live state: the model type is resolved from the stored
        /// identity fields, and the flags join the session's current transports with whether a
        /// pairing record is stored. An unknown udid gives null.
        /// </summary>
        public DeviceInfo GetDevice(String udid)
        {
            bool fLockTaken = false;
            try
            {
                mrwModel.EnterReadLock();
                fLockTaken = true;

                PersistedState model = PersistedState.Load(null);

                if (model != null && model.Data != null && model.Data.Devices != null)
                {
                    DeviceRecord modelDevice = model.Data.Devices.Find(device => device.Udid == udid);
                    if (modelDevice != null)
                    {
                        DeviceInfo device = new DeviceInfo();
                        device.Udid = udid;
                        device.Name = modelDevice.Name;
                        device.ModelType = DeviceModelResolver.Resolve(modelDevice.ProductType, modelDevice.HardwareModel, modelDevice.ModelNumber);
                        device.Flags = GetMountFlags(udid, modelDevice.PairingRecord != null);
                        // Wi-Fi is reported available only when it is enabled for the device and
                        // the device trusts this host.
                        device.IsWiFiAvailable = modelDevice.WiFiEnabled ? DeviceFileCache.Instance.IsSessionTrusted(udid) : false;
                        device.IsTrusted = modelDevice.IsTrusted;

                        return device;
                    }                    
                }
            }
            finally
            {
                if (fLockTaken)
                {
                    mrwModel.ExitReadLock();
                }
            }

            return null;
        }

        /// <summary>
        /// Stored pairing plus the transports the caller passes; returns None for an unknown udid,
        /// so a device without a record never shows Paired or a transport.
        /// </summary>
        private DriveFlags GetMountFlags(String udid, bool isUsb, bool isWiFi)
        {
            bool fLockTaken = false;
            try
            {
                mrwModel.EnterReadLock();
                fLockTaken = true;

                PersistedState model = PersistedState.Load(null);
                if (model != null && model.Data != null && model.Data.Devices != null)
                {
                    DeviceRecord modelDevice = model.Data.Devices.Find(device => device.Udid == udid);
                    if (modelDevice != null)
                    {
                        return GetMountFlags(isUsb, isWiFi, modelDevice.PairingRecord != null);
                    }
                }

                return DriveFlags.None;
            }
            finally
            {
                if (fLockTaken)
                {
                    mrwModel.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Stored pairing plus the transports the cache currently reports for the session; None for
        /// an unknown udid.
        /// </summary>
        private DriveFlags GetMountFlags(String udid)
        {
            bool fLockTaken = false;
            try
            {
                mrwModel.EnterReadLock();
                fLockTaken = true;

                PersistedState model = PersistedState.Load(null);
                if (model != null && model.Data != null && model.Data.Devices != null)
                {
                    DeviceRecord modelDevice = model.Data.Devices.Find(device => device.Udid == udid);
                    if (modelDevice != null)
                    {
                        return GetMountFlags(udid, modelDevice.PairingRecord != null);
                    }
                }

                return DriveFlags.None;
            }
            finally
            {
                if (fLockTaken)
                {
                    mrwModel.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Reads the session's transports from the cache; unlike the overloads above it neither
        /// reads the model nor takes the lock.
        /// </summary>
        private DriveFlags GetMountFlags(String udid, bool isPaired)
        {
            bool isUsb;
            bool isWiFi;
            DeviceFileCache.Instance.ReadSessionFlags(udid, out isUsb, out isWiFi);
            return GetMountFlags(isUsb, isWiFi, isPaired);
        }

        /// <summary>
        /// Each true input adds one bit: a paired device on USB only gives Paired | Usb, and all
        /// three false give None.
        /// </summary>
        private DriveFlags GetMountFlags(bool isUsb, bool isWiFi, bool isPaired)
        {
            DriveFlags flags = DriveFlags.None;
            if (isPaired)
            {
                flags |= DriveFlags.Paired;
            }
            if (isUsb)
            {
                flags |= DriveFlags.Usb;
            }
            if (isWiFi)
            {
                flags |= DriveFlags.WiFi;
            }
            return flags;
        }

        /// <summary>
        /// Returns 6 entries when the session is locked, adding Containers_Bundle before App,
        /// otherwise 5 entries with App last. So App's index is 5 or 4, depending on that flag.
        /// </summary>
        public MountPointList GetMountPoints(String udid)
        {
            bool fLockTaken = false;
            try
            {
                mrwModel.EnterReadLock();
                fLockTaken = true;

                PersistedState model = PersistedState.Load(null);
                if (model != null && model.Data != null && model.Data.Devices != null)
                {
                    DeviceRecord modelDevice = model.Data.Devices.Find(device => device.Udid == udid);
                    if (modelDevice != null && modelDevice.MountPoints != null)
                    {
                        MountPointList result = new MountPointList();
                        result.Udid = udid;

                        // Any result other than true counts as not locked, giving the five-entry
                        // list.
                        bool extended = DeviceFileCache.Instance.IsSessionLocked(udid) == true;
                        result.MountPoints = new MountPointInfo[extended ? 6 : 5];
                        result.MountPoints[0] = GetMountPoint(udid, MelreDex.Model.MountPointType.AFC6);
                        result.MountPoints[1] = GetMountPoint(udid, MelreDex.Model.MountPointType.Media);
                        result.MountPoints[2] = GetMountPoint(udid, MelreDex.Model.MountPointType.Docs);
                        result.MountPoints[3] = GetMountPoint(udid, MelreDex.Model.MountPointType.Containers_Data);
                        if (extended)
                        {
                            result.MountPoints[4] = GetMountPoint(udid, MelreDex.Model.MountPointType.Containers_Bundle);
                            result.MountPoints[5] = GetMountPoint(udid, MelreDex.Model.MountPointType.App);
                        }
                        else
                        {
                            result.MountPoints[4] = GetMountPoint(udid, MelreDex.Model.MountPointType.App);
                        }

                        return result;
                    }
                }
            }
            finally
            {
                if (fLockTaken)
                {
                    mrwModel.ExitReadLock();
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the stored entry of the given type and converts it with ToMountPoint; null when
        /// the device, its mount points or an entry of that type is missing.
        /// </summary>
        public MountPointInfo GetMountPoint(String udid, MelreDex.Model.MountPointType type)
        {
            bool fLockTaken = false;
            try
            {
                mrwModel.EnterReadLock();
                fLockTaken = true;

                PersistedState model = PersistedState.Load(null);
                if (model != null && model.Data != null && model.Data.Devices != null)
                {
                    DeviceRecord modelDevice = model.Data.Devices.Find(device => device.Udid == udid);

                    if (modelDevice != null && modelDevice.MountPoints != null && modelDevice.MountPoints.Entries != null)
                    {
                        MountPointEntry modelMountPoint = modelDevice.MountPoints.Entries.Find(mountPoint => mountPoint.Type == type);
                        if (modelMountPoint != null)
                        {
                            return ToMountPoint(udid, modelMountPoint);
                        }
                    }
                }
            }
            finally
            {
                if (fLockTaken)
                {
                    mrwModel.ExitReadLock();
                }
            }

            return null;
        }

        /// <summary>
        /// Converts a stored entry to the service type: App entries become MountPointDetails with
        /// their application, other types plain MountPointInfo. A stored Mounted flag is reported
        /// only while the cache still has a session for the device, so entries left mounted from
        /// before a disconnect read as unmounted.
        /// </summary>
        private MountPointInfo ToMountPoint(String udid, MountPointEntry psModelMountPoint)
        {
            bool fLockTaken = false;

            try
            {
                mrwModel.EnterReadLock();
                fLockTaken = true;

                MountPointInfo mountPoint;

                if (psModelMountPoint.Type != MelreDex.Model.MountPointType.App)
                {
                    mountPoint = new MountPointInfo();
                }
                else
                {
                    mountPoint = new MountPointDetails();
                }

                mountPoint.Udid = udid;
                mountPoint.Type = psModelMountPoint.Type;
                mountPoint.Writable = psModelMountPoint.Writable;
                mountPoint.Mounted = psModelMountPoint.Mounted ? DeviceFileCache.Instance.ContainsSession(udid) : false;

                if (psModelMountPoint.Type == MelreDex.Model.MountPointType.App)
                {
                    ApplicationMountPointEntry psModelApplicationMountPoint = psModelMountPoint as ApplicationMountPointEntry;
                    if (psModelApplicationMountPoint != null)
                    {
                        MountPointDetails modelApplicationMountPoint = (MountPointDetails)mountPoint;
                        // The application is looked up with hidden ones included and with its
                        // icon; a null bundle id or an application missing from the session gives
                        // null.
                        modelApplicationMountPoint.Application = GetApplication(udid, psModelApplicationMountPoint.BundleId, true, true);
                    }
                }

                mountPoint.DriveLetter = DeviceFileCache.Instance.GetMountDriveLetter(mountPoint);

                return mountPoint;
            }
            finally
            {
                if (fLockTaken)
                {
                    mrwModel.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// The reverse of ToMountPoint, used by ChangeMountPoint to store a request's final state.
        /// The drive letter is not stored, and an App request that is not a MountPointDetails or
        /// has no application stores a null bundle id.
        /// </summary>
        private MountPointEntry ToMountPointEntry(MountPointInfo mountPoint)
        {
            MelreDex.Model.MountPointType type = mountPoint.Type;
            MountPointEntry entry;

            if (type != MelreDex.Model.MountPointType.App)
            {
                entry = new MountPointEntry();
            }
            else
            {
                entry = new ApplicationMountPointEntry();
            }

            entry.Type = type;
            entry.Writable = mountPoint.Writable;
            entry.Mounted = mountPoint.Mounted;

            if (type == MelreDex.Model.MountPointType.App)
            {
                MountPointDetails applicationMountPoint = mountPoint as MountPointDetails;
                if (applicationMountPoint != null)
                {
                    ((ApplicationMountPointEntry)entry).BundleId = applicationMountPoint.Application == null ? null : applicationMountPoint.Application.BundleId;
                }
            }

            return entry;
        }

        /// <summary>
        /// Lists the session's applications, skipping hidden ones and leaving out icons. A known
        /// device with no session applications returns a list whose array is left unset; an unknown
        /// device returns null.
        /// </summary>
        public ApplicationList GetApplications(string udid)
        {
            bool fLockTaken = false;

            try
            {
                mrwModel.EnterReadLock();
                fLockTaken = true;

                PersistedState model = PersistedState.Load(null);

                if (model != null && model.Data != null && model.Data.Devices != null)
                {
                    DeviceRecord modelDevice = model.Data.Devices.Find(device => device.Udid == udid);
                    if (modelDevice != null)
                    {
                        ApplicationList result = new ApplicationList();

                        Dictionary<string, ApplicationRecord> modelApplications = DeviceFileCache.Instance.GetSessionApplications(udid);
                        if (modelApplications != null && modelApplications.Count > 0)
                        {
                            // The keys are copied once so each bundle id and its record are read
                            // together in one order.
                            List<string> bundleIds = new List<string>(modelApplications.Keys);
                            List<ApplicationInfo> applications = new List<ApplicationInfo>(bundleIds.Count);
                            for (int i = 0; i < bundleIds.Count; i++)
                            {
                                ApplicationRecord item = modelApplications[bundleIds[i]];
                                if (!item.IsHidden)
                                {
                                    applications.Add(new ApplicationInfo
                                    {
                                        Udid = udid,
                                        BundleId = bundleIds[i],
                                        Name = item.Name
                                    });
                                }
                            }
                            result.Applications = applications.ToArray();
                        }

                        return result;
                    }
                }
            }
            finally
            {
                if (fLockTaken)
                {
                    mrwModel.ExitReadLock();
                }
            }

            return null;
        }

        /// <summary>
        /// The public lookup leaves out hidden applications and includes the icon.
        /// </summary>
        public ApplicationInfo GetApplication(string udid, string bundleId)
        {
            return GetApplication(udid, bundleId, false, true);
        }

        /// <summary>
        /// A null bundle id, an unknown device, an application missing from the session, or a
        /// hidden one when includeHidden is false all give null; includeIcon adds the icon from the
        /// cache.
        /// </summary>
        private ApplicationInfo GetApplication(string udid, string bundleId, bool includeHidden, bool includeIcon)
        {
            bool fLockTaken = false;

            try
            {
                mrwModel.EnterReadLock();
                fLockTaken = true;

                PersistedState model = PersistedState.Load(null);
                if (bundleId != null && model != null && model.Data != null && model.Data.Devices != null)
                {
                    DeviceRecord modelDevice = model.Data.Devices.Find(device => device.Udid == udid);
                    if (modelDevice != null)
                    {
                        ApplicationRecord modelApplication = DeviceFileCache.Instance.GetSessionApplication(udid, bundleId);
                        if (modelApplication != null && (includeHidden || !modelApplication.IsHidden))
                        {
                            ApplicationInfo application = new ApplicationInfo
                            {
                                Udid = udid,
                                BundleId = bundleId,
                                Name = modelApplication.Name
                            };

                            if (includeIcon)
                            {
                                application.Icon = DeviceFileCache.Instance.GetApplicationIcon(modelApplication);
                            }

                            return application;
                        }
                    }
                }
            }
            finally
            {
                if (fLockTaken)
                {
                    mrwModel.ExitReadLock();
                }
            }

            return null;
        }

        /// <summary>
        /// Stores the name and sets NameConfirmed so UpdateDeviceRecord stops replacing it with the
        /// device's own name. Subscribers are notified in every case, with a null name when the
        /// udid is unknown.
        /// </summary>
        public void RenameDevice(String udid, String newName)
        {
            bool fLockTaken = false;

            try
            {
                mrwModel.EnterWriteLock();
                fLockTaken = true;

                String eventNewName = null;

                PersistedState model = PersistedState.Load(null);
                if (model != null && model.Data != null && model.Data.Devices != null)
                {
                    DeviceRecord device = model.Data.Devices.Find(x => x.Udid == udid);
                    if (device != null)
                    {
                        device.Name = newName;
                        device.NameConfirmed = true;
                        eventNewName = newName;
                        SaveModel();
                    }
                }

                OnDeviceRenamed(udid, eventNewName);
            }
            finally
            {
                if (fLockTaken)
                {
                    mrwModel.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Removes the record, clears the Wi-Fi message flag for the udid and marks the model
        /// dirty. Subscribers hear of the deletion even for an unknown udid, but session mounts are
        /// removed only when a record was found.
        /// </summary>
        public void DeleteDevice(String udid)
        {
            bool fLockTaken = false;

            try
            {
                mrwModel.EnterWriteLock();
                fLockTaken = true;

                DeviceRecord deviceToBeRemoved = null;

                PersistedState model = PersistedState.Load(null);
                if (model != null && model.Data != null && model.Data.Devices != null)
                {
                    deviceToBeRemoved = model.Data.Devices.Find(x => x.Udid == udid);
                    if (deviceToBeRemoved != null)
                    {
                        model.Data.Devices.Remove(deviceToBeRemoved);
                        SettingsStore.Instance.SetWiFiMessageShown(udid, false);
                        SaveModel();
                    }
                }

                OnDeviceDeleted(udid);

                if (deviceToBeRemoved != null)
                {
                    DeviceFileCache.Instance.TryRemoveSessionMounts(deviceToBeRemoved.Udid);
                }
            }
            finally
            {
                if (fLockTaken)
                {
                    mrwModel.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Disabling applies to any known device; enabling applies only when the cache reports the
        /// session ready, and otherwise the stored value stays. Subscribers get the resulting
        /// value: enabling a device whose session is not ready reports its stored value, for
        /// example false, and an unknown udid reports true.
        /// </summary>
        public void SetIsWiFiEnabled(String udid, bool value)
        {
            bool fLockTaken = false;

            try
            {
                List<SignalHandle> wakeupInfoListToBeRemoved = null;

                mrwModel.EnterWriteLock();
                fLockTaken = true;

                bool isWiFiEnabled = true;

                PersistedState model = PersistedState.Load(null);
                if (model != null && model.Data != null && model.Data.Devices != null)
                {
                    DeviceRecord modelDevice = model.Data.Devices.Find(x => x.Udid == udid);
                    if (modelDevice != null)
                    {
                        if (!value || DeviceFileCache.Instance.IsSessionReady(udid))
                        {
                            modelDevice.WiFiEnabled = value;
                            isWiFiEnabled = value;
                            SaveModel();

                            // Disabling Wi-Fi ends every pending wakeup for the device through
                            // Signal(), and WakeupDevice then derives the result from the handle's
                            // IsSignaled.
                            if (!value)
                            {
                                wakeupInfoListToBeRemoved = msWakeupInfo.FindAll(x => x.Name == modelDevice.Udid);
                                for (var i = 0; i < wakeupInfoListToBeRemoved.Count;i++ )
                                {
                                    wakeupInfoListToBeRemoved[i].Signal();
                                    msWakeupInfo.Remove(wakeupInfoListToBeRemoved[i]);
                                }
                            }
                        }
                        else
                        {
                            isWiFiEnabled = modelDevice.WiFiEnabled;
                        }
                    }
                }

                OnIsWiFiEnabledChanged(udid, isWiFiEnabled);

            }
            finally
            {
                if (fLockTaken)
                {
                    mrwModel.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Notifies that the wakeup started and, for a known device, registers a SignalHandle under
        /// the write lock, then leaves the sending and waiting to a background thread so the call
        /// returns at once. For an unknown udid that thread reports failure straight away.
        /// </summary>
        public void Wakeup(string udid)
        {
            bool fLockTaken = false;
            DeviceRecord modelDevice = null;
            SignalHandle newWakeup = null;

            try
            {
                mrwModel.EnterWriteLock();
                fLockTaken = true;

                OnWakeupStarted(udid);

                PersistedState model = PersistedState.Load(null);
                if (model != null && model.Data != null && model.Data.Devices != null)
                {
                    modelDevice = model.Data.Devices.Find(x => x.Udid == udid);
                    if (modelDevice != null)
                    {
                        newWakeup = new SignalHandle(udid);
                        msWakeupInfo.Add(newWakeup);
                    }
                }
            }
            finally
            {
                if (fLockTaken)
                {
                    mrwModel.ExitWriteLock();
                }
            }

            // modelDevice and newWakeup are either both null or both set, which WakeupDevice
            // relies on when it uses wakeupInfo after checking only modelDevice.
            Thread thread = new Thread(() => WakeupDevice(udid, modelDevice, newWakeup));
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Sends the wakeup with the stored pairing record and waits up to 60000 ms, without
        /// holding the lock, for the handle's event. When it is set, success is reported as the
        /// opposite of IsSignaled, so the outcome depends on how the handle was signaled, not only
        /// on the wait.
        /// </summary>
        private void WakeupDevice(String udid, DeviceRecord modelDevice, SignalHandle wakeupInfo)
        {
            if (modelDevice == null)
            {
                OnWakeupFinished(udid, false);
                return;
            }

            DeviceConnection.Wakeup(modelDevice.PairingRecord);

            if (wakeupInfo.SignalEvent.WaitOne(60000))
            {
                OnWakeupFinished(wakeupInfo.Name, !wakeupInfo.IsSignaled);
                return;
            }

            // After the timeout the lock is taken and the event checked again for 100 ms, because
            // UpdateDeviceRecord or SetIsWiFiEnabled may have signaled and removed the handle
            // between the timeout and taking the lock; only when it is still unset does this
            // remove the handle and report failure.
            bool fLockTaken = false;
            try
            {
                mrwModel.EnterWriteLock();
                fLockTaken = true;

                if (wakeupInfo.SignalEvent.WaitOne(100))
                {
                    OnWakeupFinished(wakeupInfo.Name, !wakeupInfo.IsSignaled);
                }
                else
                {
                    msWakeupInfo.Remove(wakeupInfo);
                    OnWakeupFinished(wakeupInfo.Name, false);
                }
            }
            finally
            {
                if (fLockTaken)
                {
                    mrwModel.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Sends a wakeup for every pairing record the connection layer returns, whether or not the
        /// model knows the device; it registers no handle, waits for nothing and takes no lock.
        /// </summary>
        public void FindAndWakeupDevices()
        {
            Dictionary<string, byte[]> pairingRecords = DeviceConnection.GetPairingRecords();
            if (pairingRecords != null)
            {
                foreach (KeyValuePair<string, byte[]> pairingRecord in pairingRecords)
                {
                    DeviceConnection.Wakeup(pairingRecord.Value);
                }
            }
        }

        /// <summary>
        /// Downloads, unpacks and installs the device drivers from the DriversDownloadAddress
        /// setting; the outcome comes back through InstallDriversFinished. A call while an
        /// installation runs does nothing.
        /// </summary>
        public void InstallDrivers()
        {
            lock (mDriversInstallationLock)
            {
                // The manager and its two handlers are set up on the first call only, so later
                // calls reuse them without attaching the handlers twice.
                if (mDriversInstallationManager == null)
                {
                    mDriversInstallationManager = new DriversInstallationManager(ComponentNames.MainComponentName, ComponentNames.VendorName);
                    mDriversInstallationManager.DriversInstallationProcessFinished += result => InstallDriversFinished(result == DriversInstallationProcessResult.Successful);
                    mDriversInstallationManager.ExceptionOccurs += (errors, exception, showSendReport, showTryAgain) =>
                        Logger.Log("Drivers installation error " + (errors != null && errors.Count > 0 ? errors[0].Code : -1) + ": " + exception, LogMessageLevel.Warning);
                }
                else if (mDriversInstallationManager.NeedShowAsterisk())
                {
                    return;
                }

                // An empty or missing setting passes null as the address; a value that is not a
                // valid absolute URI makes the Uri constructor throw inside the lock.
                string address = System.Configuration.ConfigurationManager.AppSettings["DriversDownloadAddress"];
                mDriversInstallationManager.StartDriverInstallationProcess(InstallOption.Advanced, string.IsNullOrEmpty(address) ? null : new Uri(address));
            }
        }

        /// <summary>
        /// After a successful installation the device library is looked for again, and the device
        /// cache starts once it is there.
        /// </summary>
        public void InstallDriversFinished(bool result)
        {
            Logger.Log("Drivers installation finished: " + result, LogMessageLevel.Info);
            if (result)
            {
                OnAvailabilityChanged(IsAMDeviceExternalAPIAvailable());
            }
        }

        #endregion
        

        #region IPSMountService methods

        /// <summary>
        /// Returns the bytes of the last finished transfer stored by OnTransferFinished, or -1 for
        /// an unknown udid.
        /// </summary>
        public long GetMountProgress(String udid)
        {
            bool fLockTaken = false;

            try
            {
                mrwModel.EnterReadLock();
                fLockTaken = true;

                PersistedState model = PersistedState.Load(null);
                if (model != null && model.Data != null && model.Data.Devices != null)
                {
                    DeviceRecord modelDevice = model.Data.Devices.Find(device => device.Udid == udid);

                    if (modelDevice != null)
                    {
                        return (long)modelDevice.TransferredBytes;
                    }
                }
            }
            finally
            {
                if (fLockTaken)
                {
                    mrwModel.ExitReadLock();
                }
            }

            return -1;
        }

        /// <summary>
        /// Stores the flag UpdateDeviceRecord reads on the device's next connection to remount its
        /// previous mount points; unknown udids are ignored.
        /// </summary>
        public void SetRemountOnConnect(String udid, bool value)
        {
            bool fLockTaken = false;

            try
            {
                mrwModel.EnterWriteLock();
                fLockTaken = true;

                PersistedState model = PersistedState.Load(null);
                if (model != null && model.Data != null && model.Data.Devices != null)
                {
                    DeviceRecord modelDevice = model.Data.Devices.Find(x => x.Udid == udid);

                    if (modelDevice != null)
                    {
                        modelDevice.RemountOnConnect = value;
                        SaveModel();
                    }
                }
            }
            finally
            {
                if (fLockTaken)
                {
                    mrwModel.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Only AFC6 depends on the session being paired; every other type reports write support.
        /// </summary>
        public bool IsWriteSupported(MelreDex.Model.MountPointType mountPointType, String udid)
        {
            if (mountPointType == MelreDex.Model.MountPointType.AFC6)
            {
                return DeviceFileCache.Instance.IsSessionPaired(udid);
            }
            return true;
        }

        /// <summary>
        /// Applies a requested mount state and reports the outcome back in the same object. Under
        /// an upgradeable read lock it announces the change, reads the stored mount point and
        /// device, unmounts and mounts as needed, writes the result into the model under the write
        /// lock and announces the final state. A request that cannot be met is put back to the
        /// stored state, and a type with no stored entry is reported unmounted.
        /// </summary>
        public void ChangeMountPoint(MountPointInfo mountPoint)
        {
            bool fLockTakenUpgradeable = false;

            try
            {
                // The upgradeable read lock lets this thread read through the nested getters and
                // later enter the write lock to store the result, while other upgradeable or write
                // requests wait.
                mrwModel.EnterUpgradeableReadLock();
                fLockTakenUpgradeable = true;

                String udid = mountPoint.Udid;

                OnMountPointChanging(mountPoint);

                MountPointInfo modelMountPoint = GetMountPoint(mountPoint.Udid, mountPoint.Type);

                DeviceInfo modelDevice = GetDevice(mountPoint.Udid);

                if (modelMountPoint != null)
                {
                    bool handled = true;

                    // A writable request for a type that cannot be written is made read-only
                    // before the comparison below, so it cannot force an unmount by itself.
                    if (mountPoint.Writable && !IsWriteSupported(mountPoint.Type, mountPoint.Udid))
                    {
                        mountPoint.Writable = false;
                    }

                    // An unmount is needed only when the drive is mounted now and the request
                    // either unmounts it, flips writability, or points an App mount at a different
                    // application (another bundle id; the stored application is built afresh on
                    // each read). An App entry whose current application is null never forces an
                    // unmount on its own.
                    bool unmountNeeded = modelMountPoint.Mounted &&
                        (!mountPoint.Mounted ||
                         modelMountPoint.Writable != mountPoint.Writable ||
                         (modelMountPoint.Type == MelreDex.Model.MountPointType.App &&
                          ((MountPointDetails)modelMountPoint).Application?.BundleId != ((MountPointDetails)mountPoint).Application?.BundleId &&
                          ((MountPointDetails)modelMountPoint).Application != null));

                    // A mount is needed when the request wants it mounted and it is either not
                    // mounted yet or about to be unmounted for a change. An App mount also needs
                    // an application, and Containers_Bundle needs a locked session.
                    bool mountNeeded = mountPoint.Mounted &&
                        (unmountNeeded || !modelMountPoint.Mounted) &&
                        (modelMountPoint.Type != MelreDex.Model.MountPointType.App || ((MountPointDetails)mountPoint).Application != null) &&
                        (mountPoint.Type != MelreDex.Model.MountPointType.Containers_Bundle || DeviceFileCache.Instance.IsSessionLocked(udid) == true);

                    // For example, a mounted writable Media drive with a request for mounted and
                    // read-only gives unmountNeeded and mountNeeded both true: it is removed and
                    // then mounted again read-only. If the removal fails, the request reverts to
                    // mounted and writable, handled becomes false and the mount step is skipped.
                    if (unmountNeeded)
                    {
                        if (DeviceFileCache.Instance.TryRemoveMount(modelMountPoint))
                        {
                            handled = true;
                            mountPoint.Mounted = false;
                            // '\0' means no drive letter.
                            mountPoint.DriveLetter = '\0';
                            // Once the device has no mounts left, the session is refreshed.
                            if (MountRegistry.Instance.CountMounts(udid) == 0)
                            {
                                DeviceFileCache.Instance.TryRefreshSession(udid);
                            }
                        }
                        else
                        {
                            handled = false;
                            mountPoint.Mounted = true;
                            mountPoint.Writable = modelMountPoint.Writable;
                            if (mountPoint.Type == MelreDex.Model.MountPointType.App)
                            {
                                ((MountPointDetails)mountPoint).Application = ((MountPointDetails)modelMountPoint).Application;
                            }
                        }
                    }

                    // A failed unmount leaves handled false, so no mount is tried and the drive
                    // stays as it was.
                    if (handled && mountNeeded)
                    {
                        // Mounting asks for confirmation only when nothing at all is mounted yet;
                        // a handler of RemountConfirmation can veto by setting the box to false.
                        if (modelDevice != null && modelDevice.IsConnected &&
                            (MountRegistry.Instance.CountMounts() != 0 || ConfirmRemount()) &&
                            DeviceFileCache.Instance.IsSessionActive(udid) &&
                            DeviceFileCache.Instance.TryProcessMountRequest(mountPoint, modelDevice != null ? modelDevice.Name : null))
                        {
                            handled = true;
                            mountPoint.Mounted = true;
                            mountPoint.DriveLetter = DeviceFileCache.Instance.GetMountDriveLetter(mountPoint);
                        }
                        else
                        {
                            // Any failed condition leaves the request unmounted with the stored
                            // writability and application, so a drive unmounted above for a change
                            // ends up unmounted rather than in its old state.
                            handled = false;
                            mountPoint.Mounted = false;
                            mountPoint.Writable = modelMountPoint.Writable;
                            if (mountPoint.Type == MelreDex.Model.MountPointType.App)
                            {
                                ((MountPointDetails)mountPoint).Application = ((MountPointDetails)modelMountPoint).Application;
                            }
                        }
                    }

                    // The entry is built from the request's final state, so what is stored matches
                    // what subscribers are told.
                    MountPointEntry entry = ToMountPointEntry(mountPoint);

                    PersistedState model = PersistedState.Load(null);
                    if (model != null && model.Data != null && model.Data.Devices != null)
                    {
                        DeviceRecord device = model.Data.Devices.Find(x => x.Udid == mountPoint.Udid);
                        if (device != null && device.MountPoints != null && device.MountPoints.Entries != null)
                        {
                            bool fLockTaken = false;
                            try
                            {
                                // Entering the write lock here upgrades the upgradeable read lock
                                // this thread already holds.
                                mrwModel.EnterWriteLock();
                                fLockTaken = true;

                                MountPointEntry existingEntry = device.MountPoints.Entries.Find(x => x.Type == mountPoint.Type);
                                if (existingEntry != null)
                                {
                                    // Replacing by remove and append changes the list order, which
                                    // is harmless because readers find entries by type, not by
                                    // position.
                                    device.MountPoints.Entries.Remove(existingEntry);
                                }
                                device.MountPoints.Entries.Add(entry);
                                SaveModel();
                            }
                            finally
                            {
                                if (fLockTaken)
                                {
                                    mrwModel.ExitWriteLock();
                                }
                            }
                        }
                    }
                }
                else
                {
                    // With no stored entry of this type the request is reported unmounted and
                    // nothing is stored.
                    mountPoint.Mounted = false;
                }

                // Subscribers receive the same object the caller passed, now holding the final
                // state.
                OnMountPointChanged(mountPoint);
            }
            finally
            {
                if (fLockTakenUpgradeable)
                {
                    mrwModel.ExitUpgradeableReadLock();
                }
            }
        }

        #endregion
    }
}
