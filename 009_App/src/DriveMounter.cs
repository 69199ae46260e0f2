/*
 * Mounts a device connection as a Dokan drive on a free letter and passes the file system's
 * activity on to subscribers. Mount picks the letter and writes a registry value for it. It then
 * starts a background thread that builds an ArchiveFileSystem with a handler chain and blocks in
 * DokanNet.DokanMain, while Mount polls until the letter shows up or the thread signals failure.
 * Unmount shuts the file system down, asks Dokan to dismount, waits on the event the mount thread
 * sets, then clears the registry value and unhooks events. Each file system event is re-raised
 * with the device id, mount path and key added.
 */
namespace App
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using Common.Core.Filtration;
    using App.FileSystem;
    using Common.WinInterop.Helpers;
    using Dokan;
    using Microsoft.Win32;
    using WelvoLin;

    public class DriveMounter
    {
        private DeviceConnection connection;
        private string deviceId;
        private string mountPath;
        private CacheKey key;
        private bool isReadOnly;
        private string volumeLabel;
        /// <summary>
        /// Left at default(char) until Mount finds a free letter; Unmount and the registry writes
        /// use whatever value is held here.
        /// </summary>
        private char driveLetter;
        private string registryValue;
        private Thread mountThread;
        /// <summary>
        /// Set by the mount thread when DokanMain returns 0; it is auto-reset, so one Unmount wait
        /// consumes one signal.
        /// </summary>
        private AutoResetEvent unmountedEvent = new AutoResetEvent(false);

        /// <summary>
        /// Assigned on the mount thread rather than in Mount, and used afterwards by Unmount and
        /// GetBytesPending.
        /// </summary>
        private ArchiveFileSystem operations;

        public DriveMounter(
            DeviceConnection connection,
            string mountPath,
            CacheKey key,
            bool readOnly,
            string volumeLabel,
            string registryValue)
        {
            this.connection = connection;
            // The id is copied once here; assigning Connection later does not change DeviceId.
            this.deviceId = connection.Udid;
            this.key = key;
            this.mountPath = mountPath;
            this.isReadOnly = readOnly;
            this.volumeLabel = volumeLabel;
            this.registryValue = registryValue;
        }

        public event Common.Core.Action<string, string, CacheKey, ulong, ulong> TransferProgress;

        public event Common.Core.Action<string, string, CacheKey, ulong> BytesTransferred;

        public event Common.Core.Action<string, string, CacheKey, string, object> LogMessage;

        public event Common.Core.Action<string, string, CacheKey, string, object, object> LogDetailedMessage;

        public event Common.Core.Action<string, string, CacheKey, string, object> LogWarning;

        public event Common.Core.Action<string, string, CacheKey, string, object, object> LogWarningDetailed;

        public event Common.Core.Action<string, string, CacheKey, string, AMDeviceFileOperationMessage, object> FileOperationProgress;

        public DeviceConnection Connection
        {
            get
            {
                return this.connection;
            }
            // Replacing the connection does not reach a file system already built by the mount
            // thread, which keeps the connection it was given.
            set
            {
                this.connection = value;
            }
        }
        public string DeviceId
        {
            get
            {
                return this.deviceId;
            }
        }
        public string MountPath
        {
            get
            {
                return this.mountPath;
            }
        }
        public CacheKey Key
        {
            get
            {
                return this.key;
            }
            // A new key changes only what later events carry; the handler chain and PathPrefix
            // were chosen from the key when the mount thread started.
            set
            {
                this.key = value;
            }
        }
        public bool IsReadOnly
        {
            get
            {
                return this.isReadOnly;
            }
        }
        public string VolumeLabel
        {
            get
            {
                return this.volumeLabel;
            }
            // Read only when the mount thread builds its options, so a change affects the next
            // mount, not a live one.
            set
            {
                this.volumeLabel = value;
            }
        }
        public char DriveLetter
        {
            get
            {
                return this.driveLetter;
            }
        }
        public string RegistryValue
        {
            get
            {
                return this.registryValue;
            }
        }

        /// <summary>
        /// Returns true once MountRegistry sees the chosen letter. Returns false if module setup
        /// fails, if no letter is free, or if the mount thread reports a DokanMain error first.
        /// </summary>
        public bool Mount()
        {
            if (ModuleInitializer.InitializeModule())
            {
                // A result of default(char) means no letter is free, which the next test checks.
                this.driveLetter = MountRegistry.FindFreeDriveLetter();
                if (this.driveLetter != default(char))
                {
                    // Written before the thread starts, so the value is in place before Dokan can
                    // bring the letter up.
                    this.ApplyRegistryValue();

                    bool mounted;
                    // Per-call event that the mount thread sets when DokanMain returns a non-zero
                    // code.
                    AutoResetEvent mountFailed = new AutoResetEvent(false);
                    // A background thread, so a drive still mounted does not keep the process
                    // alive at exit.
                    this.mountThread = new Thread(this.MountThreadProc)
                    {
                        IsBackground = true,
                    };
                    this.mountThread.Start(mountFailed);

                    // Each pass checks for the letter first, then waits up to 200 ms for a failure
                    // signal. For example, a letter that appears after about 500 ms ends the loop
                    // on the fourth check with mounted true, while a failure signal breaks out
                    // with mounted still false.
                    while (!(mounted = MountRegistry.DriveLetterExists(this.driveLetter)))
                    {
                        if (mountFailed.WaitOne(200, false))
                        {
                            break;
                        }
                    }

                    // A failed mount clears the value written above, as Unmount does, so no value
                    // stays set for a letter that was never mounted.
                    if (!mounted)
                    {
                        this.ClearRegistryValue();
                    }

                    return mounted;
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// Runs for the life of the mount: DokanMain does not return until the drive is dismounted
        /// or fails to mount, and its result decides which event to signal.
        /// </summary>
        private void MountThreadProc(object state)
        {
            AutoResetEvent mountFailed = (AutoResetEvent)state;

            DokanOptions options = new DokanOptions();
            // One Dokan thread per logical processor, for example 8 on an eight-processor machine.
            options.ThreadCount = (ushort)Environment.ProcessorCount;
            // The drive letter and both separators fill a format string read from resources; the
            // log handlers reuse the same format with a path in the last slot.
            options.MountPoint = string.Format(StringResources.ReadString(3257), this.driveLetter, Path.VolumeSeparatorChar, Path.DirectorySeparatorChar);
            options.RemovableDrive = true;
            options.VolumeLabel = this.volumeLabel;

            List<FileOperationFactory> handlers = new List<FileOperationFactory>();
            // A read-only mount refuses every change, before BufferStreamHandler counts the bytes.
            if (this.isReadOnly)
            {
                handlers.Add(new ReadOnlyOpenGuard());
            }

            handlers.Add(new BufferStreamHandler());

            // A null key is treated like Secondary, which gives full access.
            CacheKey.KeyKind kind = this.key != null ? this.key.Kind : CacheKey.KeyKind.Secondary;
            switch (kind)
            {
                case CacheKey.KeyKind.Secondary:
                    this.operations = new ArchiveFileSystem(this.connection, this.mountPath, handlers);
                    break;
                case CacheKey.KeyKind.Tertiary:
                    // Index 0 puts the guard ahead of every other handler, so a Tertiary key gets
                    // the read-only guard even when isReadOnly is false.
                    handlers.Insert(0, new ReadOnlyOpenGuard());
                    this.operations = new ArchiveFileSystem(this.connection, this.mountPath, handlers);
                    break;
                default:
                    this.operations = new ArchiveFileSystem(this.connection, this.mountPath, handlers);
                    break;
            }

            // A path prefix is set only when the key is non-null and has a non-empty name.
            if ((this.key != null) && (!(string.IsNullOrEmpty(this.key.Name))))
            {
                this.operations.PathPrefix = this.key.Name;
            }

            this.operations.Timeout = 80000;

            // Handlers are attached before DokanMain runs so events raised while the drive is up
            // reach subscribers; Unmount detaches the same seven.
            this.operations.DiskSpaceChanged += this.OnProgressChanged;
            this.operations.CapacityChanged += this.OnBytesTransferred;

            this.operations.MessageLogged += this.OnLogMessage;
            this.operations.DetailedLogged += this.OnLogDetailedMessage;
            this.operations.StatusReported += this.OnLogWarning;
            this.operations.StatusDetailReported += this.OnLogWarningDetailed;
            this.operations.ProgressReported += this.OnFileOperationProgress;

            int result = DokanNet.DokanMain(options, this.operations);
            switch (result)
            {
                // A return of 0 releases Unmount's wait; any other code releases Mount's polling
                // loop with mounted still false.
                case 0:
                    this.unmountedEvent.Set();
                    break;
                default:
                    mountFailed.Set();
                    break;
            }
        }

        /// <summary>
        /// Returns true only after the mount thread has signalled its end or the letter has
        /// vanished. A zero result from DokanUnmount returns false without waiting or touching the
        /// registry. Shutdown is called first, so this must follow a Mount whose thread has created
        /// the file system.
        /// </summary>
        public bool Unmount()
        {
            this.operations.Shutdown();

            if (DokanNet.DokanUnmount(this.driveLetter) != 0)
            {
                bool unmounted;
                // Waits 10 seconds at a time for the mount thread; after each timeout, the
                // letter's absence from MountRegistry also counts as unmounted, otherwise the wait
                // repeats.
                while (!(unmounted = this.unmountedEvent.WaitOne(TimeSpan.FromSeconds(10), false)))
                {
                    if (unmounted = !MountRegistry.DriveLetterExists(this.driveLetter))
                    {
                        break;
                    }
                }

                if (unmounted)
                {
                    // Clearing writes an empty string to the same registry value rather than
                    // deleting it.
                    this.ClearRegistryValue();

                    this.operations.DiskSpaceChanged -= this.OnProgressChanged;
                    this.operations.CapacityChanged -= this.OnBytesTransferred;

                    this.operations.MessageLogged -= this.OnLogMessage;
                    this.operations.DetailedLogged -= this.OnLogDetailedMessage;
                    this.operations.StatusReported -= this.OnLogWarning;
                    this.operations.StatusDetailReported -= this.OnLogWarningDetailed;
                    this.operations.ProgressReported -= this.OnFileOperationProgress;

                    return unmounted;
                }
            }

            return false;
        }

        /// <summary>
        /// A null or empty value writes nothing, so no registry key is touched for mounts that have
        /// none.
        /// </summary>
        private void ApplyRegistryValue()
        {
            if (!(string.IsNullOrEmpty(this.registryValue)))
            {
                this.WriteRegistryValue(this.registryValue);
            }
        }

        private void ClearRegistryValue()
        {
            this.WriteRegistryValue("");
        }

        /// <summary>
        /// Finds or creates the drive's key under HKLM and sets the default value of its parameters
        /// subkey. The root key is opened writable, or created under its parent when it is missing.
        /// The drive key is found by a case-insensitive match of one value against the root key's
        /// name, a resource string and the letter. Any exception is swallowed, so registry trouble
        /// never stops Mount or Unmount.
        /// </summary>
        private void WriteRegistryValue(string value)
        {
            RegistryKey rootKey = null;
            RegistryKey driveKey = null;
            RegistryKey parametersKey = null;

            try
            {
                rootKey = RegistryHelper.SafeOpenSubKey(Registry.LocalMachine, StringResources.ReadString(3276), true);
                if (rootKey == null)
                {
                    using (RegistryKey parentKey = RegistryHelper.SafeOpenSubKey(Registry.LocalMachine, StringResources.ReadString(3399), true))
                    {
                        rootKey = RegistryHelper.SafeCreateSubKey(parentKey, StringResources.ReadString(3500));
                    }
                }

                FilterExpression filter = new EqualsAsStringFilterExpression
                {
                    EtalonValue = rootKey.Name + StringResources.ReadString(3521) + this.driveLetter,
                    ComparisonType = StringComparison.OrdinalIgnoreCase,
                    ValueKey = StringResources.ReadString(3524)
                };

                // A key found by the filter is used first; otherwise a new subkey named by the
                // uppercase letter is created, and a null result skips the write.
                driveKey = RegistryHelper.FindSubKey(rootKey, true, filter) ?? RegistryHelper.SafeCreateSubKey(rootKey, this.driveLetter.ToString().ToUpper());
                if (driveKey != null)
                {
                    parametersKey = RegistryHelper.SafeOpenSubKey(driveKey, StringResources.ReadString(3551), true);
                    if (parametersKey == null)
                    {
                        parametersKey = RegistryHelper.SafeCreateSubKey(driveKey, StringResources.ReadString(3551));
                    }

                    if (parametersKey != null)
                    {
                        // An empty name sets the key's default value.
                        parametersKey.SetValue("", value);
                    }
                }
            }
            catch
            {
            }
            finally
            {
                // Keys are closed innermost first; any of them may still be null if an earlier
                // step failed.
                if (parametersKey != null)
                {
                    parametersKey.Close();
                }

                if (driveKey != null)
                {
                    driveKey.Close();
                }

                if (rootKey != null)
                {
                    rootKey.Close();
                }
            }
        }

        /// <summary>
        /// The third argument is dropped; subscribers see only current and total.
        /// </summary>
        private void OnProgressChanged(ulong current, ulong total, ulong unused)
        {
            this.RaiseTransferProgress(current, total);
        }

        private void RaiseTransferProgress(ulong current, ulong total)
        {
            // The handler is copied to a local so that an unsubscribe on another thread between
            // the null test and the call cannot leave a null delegate; every Raise method here
            // does the same.
            Common.Core.Action<string, string, CacheKey, ulong, ulong> handler = this.TransferProgress;
            if (handler != null)
            {
                handler(this.deviceId, this.mountPath, this.key, current, total);
            }
        }

        private void OnBytesTransferred(ulong bytes)
        {
            this.RaiseBytesTransferred(bytes);
        }

        private void RaiseBytesTransferred(ulong bytes)
        {
            Common.Core.Action<string, string, CacheKey, ulong> handler = this.BytesTransferred;
            if (handler != null)
            {
                handler(this.deviceId, this.mountPath, this.key, bytes);
            }
        }

        /// <summary>
        /// Returns operations.Capacity; this works only after the mount thread has created the file
        /// system.
        /// </summary>
        public ulong GetBytesPending()
        {
            return this.operations.Capacity;
        }

        private void OnLogMessage(string path, object data)
        {
            // Puts the reported path into the mount-point format after the drive letter and volume
            // separator before re-raising; the other three path handlers do the same.
            this.RaiseLogMessage(string.Format(StringResources.ReadString(3257), this.driveLetter, Path.VolumeSeparatorChar, path), data);
        }

        private void RaiseLogMessage(string path, object data)
        {
            Common.Core.Action<string, string, CacheKey, string, object> handler = this.LogMessage;
            if (handler != null)
            {
                handler(this.deviceId, this.mountPath, this.key, path, data);
            }
        }

        private void OnLogDetailedMessage(string path, object data, object details)
        {
            this.RaiseLogDetailedMessage(string.Format(StringResources.ReadString(3257), this.driveLetter, Path.VolumeSeparatorChar, path), data, details);
        }

        private void RaiseLogDetailedMessage(string path, object data, object details)
        {
            Common.Core.Action<string, string, CacheKey, string, object, object> handler = this.LogDetailedMessage;
            if (handler != null)
            {
                handler(this.deviceId, this.mountPath, this.key, path, data, details);
            }
        }

        private void OnLogWarning(string path, object data)
        {
            this.RaiseLogWarning(string.Format(StringResources.ReadString(3257), this.driveLetter, Path.VolumeSeparatorChar, path), data);
        }

        private void RaiseLogWarning(string path, object data)
        {
            Common.Core.Action<string, string, CacheKey, string, object> handler = this.LogWarning;
            if (handler != null)
            {
                handler(this.deviceId, this.mountPath, this.key, path, data);
            }
        }

        private void OnLogWarningDetailed(string path, object data, object details)
        {
            this.RaiseLogWarningDetailed(string.Format(StringResources.ReadString(3257), this.driveLetter, Path.VolumeSeparatorChar, path), data, details);
        }

        private void RaiseLogWarningDetailed(string path, object data, object details)
        {
            Common.Core.Action<string, string, CacheKey, string, object, object> handler = this.LogWarningDetailed;
            if (handler != null)
            {
                handler(this.deviceId, this.mountPath, this.key, path, data, details);
            }
        }

        private void OnFileOperationProgress(string path, int operation, object data)
        {
            this.RaiseFileOperationProgress(string.Format(StringResources.ReadString(3257), this.driveLetter, Path.VolumeSeparatorChar, path), operation, data);
        }

        private void RaiseFileOperationProgress(string path, int operation, object data)
        {
            Common.Core.Action<string, string, CacheKey, string, AMDeviceFileOperationMessage, object> handler = this.FileOperationProgress;
            if (handler != null)
            {
                // An operation code that is not a defined AMDeviceFileOperationMessage member is
                // passed on as default(AMDeviceFileOperationMessage) instead of being cast
                // unchecked.
                handler(this.deviceId, this.mountPath, this.key, path, Enum.IsDefined(typeof(AMDeviceFileOperationMessage), operation) ? (AMDeviceFileOperationMessage)operation : default(AMDeviceFileOperationMessage), data);
            }
        }
    }
}
