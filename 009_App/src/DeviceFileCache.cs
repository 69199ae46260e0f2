/*
 * Keeps one DeviceConnection per connected device serial number, built from connect and disconnect
 * notifications, and exposes it to the rest of the app through serial-number queries, drive
 * mounting and re-raised events. TryStart attaches handlers to DeviceNotifier and starts it. The
 * connect handler then creates a session or extends an existing one, and the disconnect handler
 * detaches a handle and drops the session once no USB or Wi-Fi link is left. Mount requests turn a
 * MountPointInfo into a physical path, a CacheKey, a volume label and an icon file, then pass them
 * to MountRegistry. Progress, size, status and file messages coming back from MountRegistry are
 * filtered or reshaped and raised again as this class's own events, keyed by serial number.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using Common.Core.Logging;
using Common.WinInterop.ManagedProgram;
using Common.WinInterop.Helpers;
using MelreDex.TrackReporting;
using Common.WinInterop.Imaging;
using WelvoLin;
using AMDeviceLib;
using MelreDex;
using MelreDex.Model;
using ActivationClient;
using App.FileSystem;

namespace App
{
    /// <summary>
    /// There is one process-wide instance, reached through Instance; the private constructor stops
    /// callers from creating others.
    /// </summary>
    public class DeviceFileCache
    {
        /// <summary>
        /// Runs once, while the static instance field is initialised. RefreshEnabled runs before
        /// anyone can reach Instance, so any AvailabilityChanged it raises here has no handlers;
        /// callers learn the starting state only by reading IsEnabled.
        /// </summary>
        private DeviceFileCache()
        {
            RefreshEnabled();
            // MountRegistry reports by serial number, physical path and CacheKey. The handlers
            // below reduce that to serial number and operation before raising this class's own
            // events.
            MountRegistry.Instance.TransferProgress += OnTransferProgress;
            MountRegistry.Instance.SizeReported += OnSizeReported;
            MountRegistry.Instance.MessageLogged += OnMessageLogged;
            MountRegistry.Instance.ErrorRaised += OnErrorRaised;
            MountRegistry.Instance.StatusChanged += OnStatusChanged;
            MountRegistry.Instance.OperationFailed += OnOperationFailed;
            MountRegistry.Instance.FileOperationReported += OnFileOperationReported;
        }

        /// <summary>
        /// True only between a TryStart whose DeviceNotifier.Start succeeded and a TryStop that got
        /// as far as detaching the handlers; written under lock(this).
        /// </summary>
        bool isSubscribed;
        /// <summary>
        /// Last result of DeviceSupportChecker.CanBeServed as seen by RefreshEnabled. TryStop also
        /// uses it to decide whether an exception from Stop is ignored.
        /// </summary>
        bool isEnabled;
        /// <summary>
        /// Keyed by serial number, so several device handles for the same physical device share one
        /// entry. The connect and disconnect handlers change it under lock(this), and the query
        /// methods below read it from other threads without that lock, so it is a concurrent
        /// dictionary.
        /// </summary>
        ConcurrentDictionary<string, DeviceConnection> sessions = new ConcurrentDictionary<string, DeviceConnection>();
        /// <summary>
        /// Converted 32x32 JPEG icon bytes, keyed by ApplicationRecord.Identifier. It is a plain
        /// Dictionary, so GetApplicationIcon only touches it under lock(iconCache). An entry is
        /// added only after a successful conversion, so a failed icon is tried again on the next
        /// call.
        /// </summary>
        Dictionary<string, byte[]> iconCache = new Dictionary<string, byte[]>();

        /// <summary>
        /// Created during type initialisation, before Instance can return it, so the constructor's
        /// MountRegistry subscriptions are in place by the time any caller sees the object.
        /// </summary>
        private static DeviceFileCache instance = new DeviceFileCache();
        public static DeviceFileCache Instance
        {
            get
            {
                return DeviceFileCache.instance;
            }
        }

        /// <summary>
        /// Read without the lock, so it can lag behind a TryStart or TryStop running on another
        /// thread.
        /// </summary>
        public bool IsSubscribed
        {
            get
            {
                return this.isSubscribed;
            }
        }

        public bool IsEnabled
        {
            get
            {
                return this.isEnabled;
            }
        }

        /// <summary>
        /// Re-reads support from DeviceSupportChecker and raises AvailabilityChanged only when the
        /// answer differs from the stored one. Example: stored false and CanBeServed true, so the
        /// stored value becomes true and handlers get true; an immediate second call raises
        /// nothing.
        /// </summary>
        public void RefreshEnabled()
        {
            bool _CanBeServed = DeviceSupportChecker.CanBeServed();
            if (_CanBeServed != this.isEnabled)
            {
                this.isEnabled = _CanBeServed;
                this.RaiseAvailabilityChanged(_CanBeServed);
            }
        }

        /// <summary>
        /// Carries the new value and is raised only from RefreshEnabled, when that value changes.
        /// </summary>
        public event Action<bool> AvailabilityChanged;

        /// <summary>
        /// Copies the delegate to a local before the null test, so a handler removed on another
        /// thread between the check and the call cannot make the call throw. Every Raise method
        /// below follows the same pattern.
        /// </summary>
        void RaiseAvailabilityChanged(bool value)
        {
            Action<bool> handler = this.AvailabilityChanged;
            if (handler != null)
            {
                handler(value);
            }
        }

        /// <summary>
        /// Returns whether watching is active after the call. It is true at once if already
        /// subscribed, and false if DeviceSupportChecker.Initialize fails or Start throws. Because
        /// &amp;&amp; short-circuits, Initialize is only called while not subscribed.
        /// </summary>
        public bool TryStart()
        {
            lock (this)
            {
                // Handlers are attached before Start so a connect event raised during startup is
                // not missed. If Start throws, they are detached again so a later retry does not
                // attach them twice. While watching runs, nothing is attached or started again.
                if (!isSubscribed && DeviceSupportChecker.Initialize())
                {
                    DeviceNotifier.Connected += What_ConnectHandler;
                    DeviceNotifier.Disconnected += What_DisconnectHandler;
                    try
                    {
                        DeviceNotifier.Start();
                        isSubscribed = true;
                    }
                    catch
                    {
                        DeviceNotifier.Connected -= What_ConnectHandler;
                        DeviceNotifier.Disconnected -= What_DisconnectHandler;
                    }
                }
                return isSubscribed;
            }
        }

        /// <summary>
        /// Returns true once the handlers are detached and isSubscribed is cleared. When isEnabled
        /// is false, an exception from Stop is swallowed and detaching goes ahead. When it is true,
        /// a throw from Stop skips the detaching and leaves isSubscribed as it was, so the result
        /// is false if watching had been active.
        /// </summary>
        public bool TryStop()
        {
            lock (this)
            {
                try
                {
                    if (!isEnabled)
                    {
                        try
                        {
                            DeviceNotifier.Stop();
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        DeviceNotifier.Stop();
                    }

                    DeviceNotifier.Connected -= What_ConnectHandler;
                    DeviceNotifier.Disconnected -= What_DisconnectHandler;
                    isSubscribed = false;
                }
                catch
                {
                }
                return isSubscribed == false;
            }
        }

        /// <summary>
        /// Runs on the notifier's thread under lock(this), so connect and disconnect handling for
        /// all devices is serialised, and SessionAdded or SessionUpdated handlers run while that
        /// lock is held. Each incoming handle is wrapped in a temporary DeviceConnection. On each
        /// non-throwing path that wrapper is released unless it becomes the stored session: when
        /// invalid, rejected by the filter, without a serial number, or already known.
        /// </summary>
        void What_ConnectHandler(DeviceConnectionArgs args)
        {
            lock (this)
            {
                // Any exception in this block, including one thrown by a SessionAdded or
                // SessionUpdated handler, is caught and reduced to a "Failed" log line, so it
                // never reaches the notifier.
                try
                {
                    // Every connect produces a fresh wrapper, even for a device already in
                    // sessions; the serial number read from it decides whether the wrapper is
                    // kept.
                    var _Model = DeviceConnection.FromHandle(args.AMDeviceHandle);
                    ProgramBase.Current.Log("What_ConnectHandler()::_Model." + _Model.GetHashCode(), LogMessageLevel.ImportantInformation);
                    if (_Model.IsValid())
                    {
                        if (ShouldAcceptSession(_Model))
                        {
                            ProgramBase.Current.Log("What_ConnectHandler()::Serviced.", LogMessageLevel.Information);
                            // Without a serial number the device cannot be keyed, so its wrapper
                            // is released and no event is raised.
                            var _SerialNumber = _Model.Udid;
                            if (_SerialNumber != null)
                            {
                                ProgramBase.Current.Log("What_ConnectHandler()::SerialNumber::" + _SerialNumber);
                                DeviceConnection _MyModel;
                                // A further handle for a known serial number is added to the
                                // stored session and the fresh wrapper is released, so one session
                                // owns all handles of that device and SessionUpdated is raised
                                // instead of SessionAdded.
                                if (sessions.TryGetValue(_SerialNumber, out _MyModel))
                                {
                                    _MyModel.AttachHandle(args.AMDeviceHandle);
                                    _Model.Release();
                                    RaiseSessionUpdated(_MyModel);
                                }
                                else
                                {
                                    // Query methods, which do not take the lock, can find the
                                    // entry from this line on. SessionAdded is raised only after
                                    // the cache directory and the icon and app-data hooks are in
                                    // place.
                                    sessions[_SerialNumber] = _Model;
                                    _Model.CacheDirectory = DirectoryHelper.CreateCacheDirectory(_SerialNumber);
                                    // Both hooks are removed again in What_DisconnectHandler,
                                    // before the session is released.
                                    _Model.IconChanged += OnApplicationIconChanged;
                                    _Model.AppDataChanged += OnApplicationDataChanged;
                                    RaiseSessionAdded(_Model);
                                }
                            }
                            else
                            {
                                _Model.Release();
                            }
                        }
                        else
                        {
                            _Model.Release();
                        }
                    }
                    else
                    {
                        _Model.Release();
                    }
                    ProgramBase.Current.Log("What_ConnectHandler()::MappingComplete." + _Model.GetHashCode(), LogMessageLevel.ImportantInformation);
                }
                catch
                {
                    ProgramBase.Current.Log("What_ConnectHandler()::Failed", LogMessageLevel.ImportantInformation);
                }
            }
        }
        /// <summary>
        /// Sessions are keyed by serial number, but a disconnect carries only a handle, so the
        /// dictionary is scanned for the session holding it and the first match is used. The raw
        /// handle number is used only in the log lines.
        /// </summary>
        void What_DisconnectHandler(DeviceConnectionArgs args)
        {
            lock (this)
            {
                // Exceptions in this block are swallowed without a log line, unlike in the connect
                // handler.
                try
                {
                    var _RawID = args.AMDeviceHandle.DangerousGetHandle().ToInt64();
                    ProgramBase.Current.Log("What_DisconnectHandler()::RawID::" + _RawID,
                                            LogMessageLevel.ImportantInformation);
                    string _Key = null;
                    DeviceConnection _MyModel = null;
                    foreach (var _Kvp in sessions)
                    {
                        if (_Kvp.Value.HasHandle(args.AMDeviceHandle))
                        {
                            _Key = _Kvp.Key;
                            _MyModel = _Kvp.Value;
                            break;
                        }
                    }
                    if (_Key != null
                        && _MyModel != null)
                    {
                        ProgramBase.Current.Log("What_DisconnectHandler()::SerialNumber::" + _Key);
                        // After detaching, IsUsb and IsWiFi tell whether any link remains.
                        // Example: a device on both USB and Wi-Fi that loses USB still has IsWiFi
                        // true, so it stays and SessionUpdated is raised; losing the last link
                        // removes it.
                        _MyModel.DetachHandle(args.AMDeviceHandle);
                        if (!_MyModel.IsUsb
                            && !_MyModel.IsWiFi)
                        {
                            // SessionRemoved is raised before the hooks are removed, the session
                            // is released and the entry is dropped, so handlers can still look up
                            // the serial number and read the session.
                            RaiseSessionRemoved(_MyModel);
                            _MyModel.IconChanged -= OnApplicationIconChanged;
                            _MyModel.AppDataChanged -= OnApplicationDataChanged;
                            _MyModel.Release();
                            sessions.TryRemove(_Key, out _);
                        }
                        else
                        {
                            RaiseSessionUpdated(_MyModel);
                        }
                    }
                    ProgramBase.Current.Log("What_DisconnectHandler()::Completed::_RawID::" + _RawID,
                                            LogMessageLevel.ImportantInformation);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Optional predicate checked for every valid new handle in What_ConnectHandler. When it is
        /// null every session is accepted; when it returns false the wrapper is released and
        /// nothing is added or raised.
        /// </summary>
        private Common.Core.Func<bool, DeviceConnection> sessionFilter = null;
        public Common.Core.Func<bool, DeviceConnection> SessionFilter
        {
            get
            {
                return this.sessionFilter;
            }
            set
            {
                this.sessionFilter = value;
            }
        }

        /// <summary>
        /// Reads the field into a local once, so a concurrent change to SessionFilter cannot swap
        /// or null it between the check and the call.
        /// </summary>
        public bool ShouldAcceptSession(DeviceConnection session)
        {
            var _Func = this.sessionFilter;
            if (_Func != null)
            {
                return _Func(session);
            }
            return true;
        }

        /// <summary>
        /// Raised once per serial number, when its first accepted handle arrives. SessionUpdated
        /// follows when a handle is added to or removed from a session that stays, and
        /// SessionRemoved when the last link goes. All three come from the notifier thread inside
        /// lock(this).
        /// </summary>
        public event Action<DeviceConnection> SessionAdded;

        public event Action<DeviceConnection> SessionUpdated;

        public event Action<DeviceConnection> SessionRemoved;

        void RaiseSessionAdded(DeviceConnection session)
        {
            Action<DeviceConnection> handler = this.SessionAdded;
            if (handler != null)
            {
                handler(session);
            }
        }

        void RaiseSessionUpdated(DeviceConnection session)
        {
            Action<DeviceConnection> handler = this.SessionUpdated;
            if (handler != null)
            {
                handler(session);
            }
        }

        void RaiseSessionRemoved(DeviceConnection session)
        {
            Action<DeviceConnection> handler = this.SessionRemoved;
            if (handler != null)
            {
                handler(session);
            }
        }

        /// <summary>
        /// This and the query methods below look up by serial number without lock(this) and rely on
        /// the concurrent dictionary. Any exception thrown by the session while it is read is
        /// turned into the default answer of each method.
        /// </summary>
        public bool ContainsSession(string serialNumber)
        {
            return this.sessions.ContainsKey(serialNumber);
        }

        /// <summary>
        /// Both outputs are false for an unknown serial number or when reading either property
        /// throws. If IsUsb succeeds and IsWiFi then throws, both are reset to false.
        /// </summary>
        public void ReadSessionFlags(string serialNumber, out bool hasPrimaryConnection, out bool hasSecondaryConnection)
        {
            DeviceConnection _Model;
            if (this.sessions.TryGetValue(serialNumber, out _Model))
            {
                try
                {
                    hasPrimaryConnection = _Model.IsUsb;
                    hasSecondaryConnection = _Model.IsWiFi;
                }
                catch
                {
                    hasPrimaryConnection = false;
                    hasSecondaryConnection = false;
                }
            }
            else
            {
                hasPrimaryConnection = false;
                hasSecondaryConnection = false;
            }
        }

        /// <summary>
        /// IsTrusted is nullable; an undecided trust state reads as false, as does an exception.
        /// </summary>
        public bool IsSessionTrusted(string serialNumber)
        {
            DeviceConnection _Model;
            if (this.sessions.TryGetValue(serialNumber, out _Model))
            {
                try
                {
                    return _Model.IsTrusted ?? false;
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }

        public bool IsSessionReady(string serialNumber)
        {
            DeviceConnection _Model;
            if (this.sessions.TryGetValue(serialNumber, out _Model))
            {
                try
                {
                    return _Model.IsReady();
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }

        public bool IsSessionActive(string serialNumber)
        {
            DeviceConnection _Model;
            if (this.sessions.TryGetValue(serialNumber, out _Model))
            {
                try
                {
                    return _Model.IsActive();
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// For a known session this returns false only when Refresh throws.
        /// </summary>
        public bool TryRefreshSession(string serialNumber)
        {
            DeviceConnection _Model;
            if (this.sessions.TryGetValue(serialNumber, out _Model))
            {
                try
                {
                    _Model.Refresh();
                    return true;
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Null means unknown: no session for the serial number, a null IsLocked, or an exception
        /// while reading it.
        /// </summary>
        public bool? IsSessionLocked(string serialNumber)
        {
            DeviceConnection _Model;
            if (this.sessions.TryGetValue(serialNumber, out _Model))
            {
                try
                {
                    return _Model.IsLocked;
                }
                catch
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// False for an unknown serial number, for an exception, or for an unpaired device.
        /// </summary>
        public bool IsSessionPaired(string serialNumber)
        {
            DeviceConnection _Model;
            if (this.sessions.TryGetValue(serialNumber, out _Model))
            {
                try
                {
                    return _Model.IsPaired;
                }
                catch
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns null, not an empty dictionary, when the session is missing or GetApplications
        /// throws, so callers must tell null apart from an empty result.
        /// </summary>
        public Dictionary<string, ApplicationRecord> GetSessionApplications(string serialNumber)
        {
            DeviceConnection _Model;
            if (this.sessions.TryGetValue(serialNumber, out _Model))
            {
                try
                {
                    return _Model.GetApplications();
                }
                catch
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Null when the session is missing or GetApplication throws; otherwise whatever
        /// GetApplication returns for the id.
        /// </summary>
        public ApplicationRecord GetSessionApplication(string serialNumber, string applicationId)
        {
            DeviceConnection _Model;
            if (this.sessions.TryGetValue(serialNumber, out _Model))
            {
                try
                {
                    return _Model.GetApplication(applicationId);
                }
                catch
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// The first successful call for an Identifier reads the raw icon from the record, converts
        /// it to a 32x32 JPEG and stores the bytes. Later calls return that same array without
        /// touching the device. The lock is held during conversion, so concurrent callers wait on
        /// each other. Null input, missing icon data or a failed conversion give null.
        /// </summary>
        public byte[] GetApplicationIcon(ApplicationRecord application)
        {
            lock (this.iconCache)
            {
                if (application != null)
                {
                    byte[] _Image;
                    if (this.iconCache.TryGetValue(application.Identifier, out _Image))
                    {
                        return _Image;
                    }

                    try
                    {
                        byte[] _Src = application.GetIconData();
                        var _SrcStream = new MemoryStream(_Src);
                        if (_Src != null)
                        {
                            var _DestStream = PresentationImageHelper.Convert(_SrcStream, KnownPresentaionImageFormats.jpg, 32, 32);
                            if (_DestStream != null)
                            {
                                _Image = _DestStream.ToArray();
                                this.iconCache[application.Identifier] = _Image;
                                return _Image;
                            }
                        }
                        return null;
                    }
                    catch
                    {
                        return null;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Builds a multi-size icon for the app identified by applicationId, which GetIconFilePath
        /// fills with the mount's physical path, the bundle id. The raw icon is converted to 256,
        /// 48, 32 and 16 pixel JPEGs, and the four results go to
        /// ImageConverterHelper.ConvertToIconStream in that order.
        /// </summary>
        System.IO.Stream CreateApplicationIconStream(string serialNumber, string applicationId)
        {
            DeviceConnection _Model;
            if (this.sessions.TryGetValue(serialNumber, out _Model))
            {
                try
                {
                    var _Application = _Model.GetApplication(applicationId);
                    if (_Application != null)
                    {
                        var _RealImageBytes = _Application.GetIconData();
                        var _RealImageSrcStream = new MemoryStream(_RealImageBytes);
                        var _RealImageDestStreams = new MemoryStream[4];
                        _RealImageDestStreams[0] = PresentationImageHelper.Convert(_RealImageSrcStream, KnownPresentaionImageFormats.jpg, 256, 256);
                        // One source stream feeds all four conversions, so it is rewound to the
                        // start before each conversion after the first.
                        _RealImageSrcStream.Position = 0;
                        _RealImageDestStreams[1] = PresentationImageHelper.Convert(_RealImageSrcStream, KnownPresentaionImageFormats.jpg, 48, 48);
                        _RealImageSrcStream.Position = 0;
                        _RealImageDestStreams[2] = PresentationImageHelper.Convert(_RealImageSrcStream, KnownPresentaionImageFormats.jpg, 32, 32);
                        _RealImageSrcStream.Position = 0;
                        _RealImageDestStreams[3] = PresentationImageHelper.Convert(_RealImageSrcStream, KnownPresentaionImageFormats.jpg, 16, 16);
                        if ((_RealImageBytes != null
                             && _RealImageDestStreams[0] != null)
                            || _RealImageDestStreams[1] != null
                            || _RealImageDestStreams[2] != null
                            || _RealImageDestStreams[3] != null)
                        {
                            return ImageConverterHelper.ConvertToIconStream(_RealImageDestStreams);
                        }
                        return null;
                    }
                    return null;
                }
                catch
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// On success both sizes come from a single GetDiskUsage snapshot through
        /// DeviceConnection's static helpers. For a missing session or an exception, both are -1
        /// and the result is false.
        /// </summary>
        public bool TryGetSessionSizes(string serialNumber, out long totalSize, out long freeSize)
        {
            DeviceConnection _Model;
            if (this.sessions.TryGetValue(serialNumber, out _Model))
            {
                try
                {
                    var _Usage = _Model.GetDiskUsage();
                    totalSize = DeviceConnection.GetTotalSize(_Usage);
                    freeSize = DeviceConnection.GetFreeSize(_Usage);
                    return true;
                }
                catch
                {
                    totalSize = -1;
                    freeSize = -1;
                    return false;
                }
            }
            totalSize = -1;
            freeSize = -1;
            return false;
        }

        /// <summary>
        /// Removes every mount registered under this serial number.
        /// </summary>
        public bool TryRemoveSessionMounts(string serialNumber)
        {
            // Any exception from the registry becomes false.
            try
            {
                return MountRegistry.Instance.TryRemoveMountsByPath(serialNumber);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Needs a session for mountPoint.Udid; without one nothing is mounted and the result is
        /// false. The session's archive for the physical path is reused if it exists and created
        /// otherwise. When the CacheKey has a name, a directory of that name, with invalid
        /// file-name characters replaced, must be created or already exist before the mount is
        /// added.
        /// </summary>
        public bool TryProcessMountRequest(MountPointInfo mountPoint, string volumeName)
        {
            try
            {
                DeviceConnection _Model;
                if (this.sessions.TryGetValue(mountPoint.Udid, out _Model))
                {
                    var _PhysicalPath = this.GetPhysicalPath(mountPoint);
                    var _Mount = this.GetCacheKey(mountPoint);
                    ArchiveReader _FileSystem;
                    // The order of the || tests matters. CreateDirectory is tried first, and
                    // DirectoryExists is checked only when it returns false, so a directory that
                    // already exists still lets the mount go ahead.
                    if (((_FileSystem
                             = _Model.GetFileSystem(_PhysicalPath)) != null
                            || (_FileSystem = _Model.CreateFileSystem(_PhysicalPath)) != null)
                        && (_Mount == null
                            || string.IsNullOrEmpty(_Mount.Name)
                            || _FileSystem.CreateDirectory(ArchiveFileSystem.ReplaceInvalidFileNameChars(_Mount.Name))
                            || _FileSystem.DirectoryExists(ArchiveFileSystem.ReplaceInvalidFileNameChars(_Mount.Name))))
                    {
                        char _DriveLetter;
                        bool _Result;
                        // Writable false becomes read-only true. The label falls back to the
                        // device name when volumeName is null, and a null icon path is passed on
                        // as is.
                        _Result = MountRegistry.Instance.TryAddMount(
                            _Model,
                            _PhysicalPath,
                            _Mount,
                            !mountPoint.Writable,
                            this.GetVolumeLabel(mountPoint, volumeName ?? _Model.DeviceName),
                            this.GetIconFilePath(mountPoint.Udid, _Model.ModelType, mountPoint.Type, _PhysicalPath),
                            out _DriveLetter);
                        // Only a successful mount is reported. The report carries the model type,
                        // the mount type, and the bundle id for a MountPointDetails with an
                        // application, or a resource string otherwise.
                        if (_Result)
                        {
                            TrackReporter.Instance.SendTrack(
                                TrackTypes.PointMounted,
                                _Model.ModelType.ToString(),
                                mountPoint.Type.ToString(),
                                (mountPoint is MountPointDetails
                                 && ((MountPointDetails)mountPoint).Application != null)
                                    ? ((MountPointDetails)mountPoint).Application.BundleId : StringResources.ReadString(1447));
                        }
                        // A failure from TryAddMount is returned as false. Any exception on the
                        // way, including the App cast in GetPhysicalPath or GetVolumeLabel, also
                        // gives false through the catch.
                        return _Result;
                    }
                    return false;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Recomputes, from the same mountPoint, the physical path and CacheKey used when mounting,
        /// so the registry receives the same triple it was given then; exceptions give false.
        /// </summary>
        public bool TryRemoveMount(MountPointInfo mountPoint)
        {
            try
            {
                var _PhysicalPath = this.GetPhysicalPath(mountPoint);
                var _Mount = this.GetCacheKey(mountPoint);
                return MountRegistry.Instance.TryRemoveMount(
                    mountPoint.Udid,
                    _PhysicalPath,
                    _Mount);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Only the Containers_Data and App types get a distinct path. Every other type shares
        /// "&lt;Null&gt;" and is told apart by its CacheKey. OnTransferProgress and OnSizeReported
        /// compare against these literals.
        /// </summary>
        string GetPhysicalPath(MountPointInfo mountPoint)
        {
            if (mountPoint.Type == MelreDex.Model.MountPointType.Containers_Data)
            {
                return "<Other>";
            }
            else
            {
                if (mountPoint.Type == MountPointType.App)
                {
                    // This cast assumes App mount points are always
                    // MountPointDetails instances. If they are not, it throws, and callers
                    // catch that as a failure.
                    return ((MountPointDetails)mountPoint).Application.BundleId;
                }
                return "<Null>";
            }
        }

        /// <summary>
        /// Docs map to Secondary and Media to Tertiary. Every other type maps to
        /// Primary. Only AFC6 gets a name, which is read from the string resources.
        /// </summary>
        CacheKey GetCacheKey(MountPointInfo mountPoint)
        {
            // This name is also the directory that TryProcessMountRequest creates inside the
            // archive before mounting.
            string _Name = null;
            if (mountPoint.Type == MelreDex.Model.MountPointType.AFC6)
            {
                _Name = StringResources.ReadString(1512);
            }
            var _Kind = CacheKey.KeyKind.Primary;
            if (mountPoint.Type == MountPointType.Docs)
            {
                _Kind = CacheKey.KeyKind.Secondary;
            }
            else
            {
                if (mountPoint.Type == MountPointType.Media)
                {
                    _Kind = CacheKey.KeyKind.Tertiary;
                }
            }
            return new CacheKey(_Kind, _Name);
        }

        /// <summary>
        /// Example: a documents mount on a device named Pad gives "_Doc__Pad". Types that are not
        /// listed keep the "_PS_" prefix.
        /// </summary>
        string GetVolumeLabel(MountPointInfo mountPoint, string volumeName)
        {
            string _Prefix = "_PS_";
            if (mountPoint.Type == MelreDex.Model.MountPointType.AFC6)
            {
                _Prefix = "_ExactPath_";
            }
            else
            {
                if (mountPoint.Type == MelreDex.Model.MountPointType.Docs)
                {
                    _Prefix = "_Doc_";
                }
                else
                {
                    if (mountPoint.Type == MelreDex.Model.MountPointType.Media)
                    {
                        _Prefix = "_Pic_";
                    }
                    else
                    {
                        if (mountPoint.Type == MountPointType.Containers_Data)
                        {
                            _Prefix = "_Other_";
                        }
                        else
                        {
                            // For an app mount the application's own Name replaces the prefix, so
                            // an app named Notes on a device named Pad gives "Notes_Pad".
                            if (mountPoint.Type == MountPointType.App)
                            {
                                _Prefix = ((MountPointDetails)mountPoint).Application.Name;
                            }
                        }
                    }
                }
            }
            return _Prefix + "_" + volumeName;
        }

        /// <summary>
        /// Returns the path of an icon file inside the directory from
        /// DirectoryHelper.GetDirectory("", true). The file is written the first time and reused
        /// afterwards. The result is null when that directory is null or writing fails. The file
        /// name depends on the mount type, and for types without a name of their own also on the
        /// device model.
        /// </summary>
        string GetIconFilePath(string serialNumber, DeviceModelType modelType, MountPointType mountType, string physicalPath)
        {
            string _ResultFilePath = null;
            string _Offset = string.Empty;
            // Most listed model types map to an offset string whose first value steps down by 16;
            // several models share one, and unlisted models fall back to "0,0". Only the default
            // file-name branch below uses the offset.
            switch (modelType)
            {
                case DeviceModelType.iPhone1:
                    {
                        _Offset = "0,0";
                        break;
                    }
                case DeviceModelType.iPhone3G:
                    {
                        _Offset = "-16,0";
                        break;
                    }
                case DeviceModelType.iPhone4Black:
                case DeviceModelType.iPhone4SBlack:
                case DeviceModelType.iPhone5Black:
                    {
                        _Offset = "-32,0";
                        break;
                    }
                case DeviceModelType.iPhone4White:
                case DeviceModelType.iPhone4SWhite:
                case DeviceModelType.iPhone5White:
                    {
                        _Offset = "-48,0";
                        break;
                    }
                case DeviceModelType.iPhone5C:
                    {
                        _Offset = "-64,0";
                        break;
                    }
                case DeviceModelType.iPhone5S:
                    {
                        _Offset = "-80,0";
                        break;
                    }
                case DeviceModelType.iPod1:
                    {
                        _Offset = "-96,0";
                        break;
                    }
                case DeviceModelType.iPod2:
                case DeviceModelType.iPod3:
                    {
                        _Offset = "-112,0";
                        break;
                    }
                case DeviceModelType.iPod4Black:
                case DeviceModelType.iPod5Black:
                    {
                        _Offset = "0,0";
                        break;
                    }
                case DeviceModelType.iPod4White:
                case DeviceModelType.iPod5Silver:
                    {
                        _Offset = "-128,0";
                        break;
                    }
                case DeviceModelType.iPad:
                    {
                        _Offset = "-144,0";
                        break;
                    }
                case DeviceModelType.iPad2Black:
                    {
                        _Offset = "-160,0";
                        break;
                    }
                case DeviceModelType.iPad3Black:
                    {
                        _Offset = "-176,0";
                        break;
                    }
                case DeviceModelType.iPad4Black:
                    {
                        _Offset = "-192,0";
                        break;
                    }
                case DeviceModelType.iPadMiniBlack:
                case DeviceModelType.iPadMiniWhite:
                    {
                        _Offset = "-208,0";
                        break;
                    }
                case DeviceModelType.iPadAir:
                    {
                        _Offset = "-224,0";
                        break;
                    }
                case DeviceModelType.iPadMiniRetina:
                    {
                        _Offset = "-240,0";
                        break;
                    }
                case DeviceModelType.AppleTV2:
                case DeviceModelType.AppleTV3:
                    {
                        _Offset = "-256,0";
                        break;
                    }
                case DeviceModelType.iPhone3GS:
                    {
                        _Offset = "-272,0";
                        break;
                    }
                case DeviceModelType.IPhone4CDMA:
                    {
                        _Offset = "-288,0";
                        break;
                    }
                case DeviceModelType.iPadAirWhite:
                    {
                        _Offset = "-304,0";
                        break;
                    }
                default:
                    {
                        _Offset = "0,0";
                        break;
                    }
            }
            string _FileName;
            // App icons get a name formatted from the physical path, the bundle id, so each app
            // has its own file. Docs and Media use fixed resource names. Every other type formats
            // the offset and the lower-cased type name into one.
            switch (mountType)
            {
                case MelreDex.Model.MountPointType.App:
                    {
                        _FileName = string.Format(StringResources.ReadString(2041), physicalPath);
                        break;
                    }
                case MelreDex.Model.MountPointType.Docs:
                    {
                        _FileName = StringResources.ReadString(2056);
                        break;
                    }
                case MelreDex.Model.MountPointType.Media:
                    {
                        _FileName = StringResources.ReadString(2075);
                        break;
                    }
                default:
                    {
                        string _Type = mountType.ToString().ToLower();
                        _FileName = string.Format(StringResources.ReadString(2096), _Offset, _Type);
                        break;
                    }
            }
            if (_FileName != null)
            {
                // A null directory leaves nowhere to write, so the method returns null.
                var _TempPath = DirectoryHelper.GetDirectory("", true);
                if (_TempPath == null)
                {
                    _FileName = null;
                }
                else
                {
                    _ResultFilePath = Path.Combine(_TempPath.FullName, _FileName);
                    // An existing file is reused as is, so an icon is fetched or extracted only
                    // while its file is missing.
                    if (!File.Exists(_ResultFilePath))
                    {
                        Stream _TempStream = null;
                        try
                        {
                            if (mountType == MountPointType.App)
                            {
                                _TempStream = this.CreateApplicationIconStream(serialNumber, physicalPath);
                            }
                            else
                            {
                                var _Assem = System.Reflection.Assembly.GetExecutingAssembly();
                                var _StreamName = _Assem.GetName().Name + ".Icons." + _FileName;
                                _TempStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(_StreamName);
                            }
                            // A failure here or while building the stream makes the method return
                            // null, and the finally block still closes any stream that was opened.
                            StreamHelper.SaveStreamToFile(_TempStream, _ResultFilePath, 1048576, true);
                        }
                        catch
                        {
                            _ResultFilePath = null;
                        }
                        finally
                        {
                            if (_TempStream != null)
                            {
                                _TempStream.Close();
                            }
                        }
                    }
                }
            }
            return _ResultFilePath;
        }

        /// <summary>
        /// '\0' stands for "no drive letter" when anything throws; otherwise the registry's answer
        /// for the recomputed path and key is returned.
        /// </summary>
        public char GetMountDriveLetter(MountPointInfo mountPoint)
        {
            try
            {
                var _PhysicalPath = this.GetPhysicalPath(mountPoint);
                var _Mount = this.GetCacheKey(mountPoint);
                return MountRegistry.Instance.GetDriveLetter(
                    mountPoint.Udid,
                    _PhysicalPath,
                    _Mount);
            }
            catch
            {
                return '\0';
            }
        }

        /// <summary>
        /// -1 on any exception; otherwise the registry's size for the recomputed path and key.
        /// </summary>
        public long GetTransferSize(MountPointInfo mountPoint)
        {
            try
            {
                var _PhysicalPath = this.GetPhysicalPath(mountPoint);
                var _Mount = this.GetCacheKey(mountPoint);
                return MountRegistry.Instance.GetMountSize(
                    mountPoint.Udid,
                    _PhysicalPath,
                    _Mount);
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Accepts every report except a named key on the "&lt;Null&gt;" path, which is left to
        /// OnSizeReported; that handler also requires a Primary key. Example: a Docs mount on
        /// "&lt;Null&gt;" has an unnamed Secondary key, so it passes here. The sizes raised are
        /// read afresh through TryGetSessionSizes, and nothing is raised if that read fails.
        /// </summary>
        void OnTransferProgress(string serialNumber, string physicalPath, CacheKey cacheKey, ulong totalSize, ulong freeSize)
        {
            if (physicalPath != "<Null>"
                || cacheKey == null
                || string.IsNullOrEmpty(cacheKey.Name))
            {
                long _TotalSize;
                long _FreeSize;
                if (this.TryGetSessionSizes(serialNumber, out _TotalSize, out _FreeSize))
                {
                    this.RaiseTransferProgress(serialNumber, _TotalSize, _FreeSize);
                }
            }
        }

        public event Common.Core.Action<string, long, long> TransferProgress;

        void RaiseTransferProgress(string serialNumber, long totalSize, long freeSize)
        {
            Common.Core.Action<string, long, long> handler = this.TransferProgress;
            if (handler != null)
            {
                handler(serialNumber, totalSize, freeSize);
            }
        }

        /// <summary>
        /// Only a named Primary key on the "&lt;Null&gt;" path gets through, which in practice
        /// means an AFC6 mount.
        /// </summary>
        void OnSizeReported(string serialNumber, string physicalPath, CacheKey cacheKey, ulong value)
        {
            // The reported value is passed on unchanged as TransferFinished.
            if (physicalPath == "<Null>"
                && cacheKey != null
                && !string.IsNullOrEmpty(cacheKey.Name)
                && cacheKey.Kind == CacheKey.KeyKind.Primary)
            {
                this.RaiseTransferFinished(serialNumber, value);
            }
        }

        public event Common.Core.Action<string, ulong> TransferFinished;

        void RaiseTransferFinished(string serialNumber, ulong value)
        {
            Common.Core.Action<string, ulong> handler = this.TransferFinished;
            if (handler != null)
            {
                handler(serialNumber, value);
            }
        }

        void OnMessageLogged(string serialNumber, string physicalPath, CacheKey cacheKey, string operation, object state)
        {
        }

        void OnErrorRaised(string serialNumber, string physicalPath, CacheKey cacheKey, string operation, object state, object result)
        {
        }

        /// <summary>
        /// Drops physicalPath and CacheKey, so subscribers see a status by serial number and
        /// operation only and cannot tell two mounts of one device apart.
        /// </summary>
        void OnStatusChanged(string serialNumber, string physicalPath, CacheKey cacheKey, string operation, object state)
        {
            RaiseOperationStatusChanged(serialNumber, operation, state);
        }

        public event Common.Core.Action<string, string, object> OperationStatusChanged;

        void RaiseOperationStatusChanged(string serialNumber, string operation, object state)
        {
            Common.Core.Action<string, string, object> handler = this.OperationStatusChanged;
            if (handler != null)
            {
                handler(serialNumber, operation, state);
            }
        }

        /// <summary>
        /// The result is unboxed with "as bool?". A boxed true gives true; a boxed false, null or
        /// any non-bool gives false. It is raised as OperationCompleted with that value.
        /// </summary>
        void OnOperationFailed(string serialNumber, string physicalPath, CacheKey cacheKey, string operation, object state, object result)
        {
            var _Succeeded = result as bool?;
            this.RaiseOperationCompleted(
                serialNumber,
                operation,
                state,
                _Succeeded ?? false);
        }

        /// <summary>
        /// The bool is the success value worked out in OnOperationFailed.
        /// </summary>
        public event Common.Core.Action<string, string, object, bool> OperationCompleted;

        void RaiseOperationCompleted(string serialNumber, string operation, object state, bool result)
        {
            Common.Core.Action<string, string, object, bool> handler = this.OperationCompleted;
            if (handler != null)
            {
                handler(serialNumber, operation, state, result);
            }
        }

        /// <summary>
        /// Forwards the file-operation message with serial number and operation, dropping the path
        /// and key as OnStatusChanged does.
        /// </summary>
        void OnFileOperationReported(string serialNumber, string physicalPath, CacheKey cacheKey, string operation, AMDeviceFileOperationMessage message, object state)
        {
            this.RaiseFileOperationMessage(serialNumber, operation, message, state);
        }

        public event Common.Core.Action<string, string, AMDeviceFileOperationMessage, object> FileOperationMessage;

        void RaiseFileOperationMessage(string serialNumber, string operation, AMDeviceFileOperationMessage message, object state)
        {
            Common.Core.Action<string, string, AMDeviceFileOperationMessage, object> handler = this.FileOperationMessage;
            if (handler != null)
            {
                handler(serialNumber, operation, message, state);
            }
        }

        /// <summary>
        /// Hooked to each new session in What_ConnectHandler; turns the session and record into
        /// serial number and application id strings for subscribers.
        /// </summary>
        private void OnApplicationIconChanged(DeviceConnection session, ApplicationRecord application)
        {
            this.RaiseIconChanged(session.Udid, application.Identifier);
        }

        public event Common.Core.Action<string, string> IconChanged;

        void RaiseIconChanged(string serialNumber, string applicationId)
        {
            Common.Core.Action<string, string> handler = this.IconChanged;
            if (handler != null)
            {
                handler(serialNumber, applicationId);
            }
        }

        /// <summary>
        /// Same shape as OnApplicationIconChanged, for changes to an application's data.
        /// </summary>
        private void OnApplicationDataChanged(DeviceConnection session, ApplicationRecord application)
        {
            this.RaiseAppDataChanged(session.Udid, application.Identifier);
        }

        public event Common.Core.Action<string, string> AppDataChanged;

        void RaiseAppDataChanged(string serialNumber, string applicationId)
        {
            Common.Core.Action<string, string> handler = this.AppDataChanged;
            if (handler != null)
            {
                handler(serialNumber, applicationId);
            }
        }
    }
}
