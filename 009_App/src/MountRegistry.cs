/*
 * Keeps one shared registry of mounted device drives and relays their events to a single set of
 * subscribers. The private constructor is used once, and every member that reads or changes the
 * mount list locks on the registry, so adds, removals, counts and lookups run one at a time.
 * TryAddMount builds a DriveMounter, attaches the registry's handlers to its seven events and
 * keeps it only if Mount succeeds. Every removal path goes through Finalize, which unmounts, drops
 * the entry, detaches the handlers and cleans the device workspace once no other entry shares it.
 * Each private handler re-raises its event under a public registry event, so callers subscribe
 * here once instead of once per mount.
 */
using Common.WinInterop.ManagedProgram;
using Dokan;
using WelvoLin;
using System;
using System.Collections.Generic;
using System.IO;

namespace App
{
    public class MountRegistry
    {
        /// <summary>
        /// Created when the type is first used, and the constructor's RefreshLibsState runs then,
        /// before any caller can attach to LibsAvailabilityChanged.
        /// </summary>
        private static MountRegistry instance = new MountRegistry();
        /// <summary>
        /// Starts false, so the first refresh raises a change only when the external libraries are
        /// found.
        /// </summary>
        private bool libsAvailable;
        /// <summary>
        /// Holds only mounts whose Mount call returned true and that have not yet been unmounted by
        /// Finalize.
        /// </summary>
        private List<DriveMounter> mounts = new List<DriveMounter>();

        private MountRegistry()
        {
            RefreshLibsState();
        }

        public static MountRegistry Instance
        {
            get { return instance; }
        }
        public bool LibsAvailable
        {
            get { return libsAvailable; }
        }

        /// <summary>
        /// Notifies only on a transition: if the libraries appear, the value goes from false to
        /// true and the event fires; a second call with no change returns early and stays silent.
        /// </summary>
        public void RefreshLibsState()
        {
            var externalLibsExists = Dokan.ModuleInitializer.ExternalLibsExists();
            if (externalLibsExists == libsAvailable)
                return;
            libsAvailable = externalLibsExists;
            OnLibsAvailabilityChanged(externalLibsExists);
        }

        public event Action<bool> LibsAvailabilityChanged;

        private void OnLibsAvailabilityChanged(bool available)
        {
            // The delegate is copied to a local so that a subscriber removed between the null
            // check and the call cannot lead to invoking null.
            var handler = LibsAvailabilityChanged;
            if (handler == null)
                return;
            handler(available);
        }

        /// <summary>
        /// Mounts the specified device with the specified details.
        /// </summary>
        /// <param name="connection">The device connection.</param>
        /// <param name="label">The mount label.</param>
        /// <param name="scope">The mount scope.</param>
        /// <param name="readOnly">True if mounting should be read only</param>
        /// <param name="volumeLabel">The drive's volume label.</param>
        /// <param name="iconPath">The drive icon's file, written to the registry for the drive letter.</param>
        /// <param name="driveLetter">Generated out parameter with the mounted letter.  Empty character on error.</param>
        /// <returns>True on success.</returns>
        public bool TryAddMount(
            DeviceConnection connection,
            string label,
            CacheKey scope,
            bool readOnly,
            string volumeLabel,
            string iconPath,
            out char driveLetter)
        {
            // Runs before the lock and the try block, so a null connection throws here and reaches
            // the caller instead of becoming a false result.
            ProgramBase.Current.Log(string.Format("Mounting device {0}:{1}:{2}:ReadOnly:{3}", connection.DeviceName, label, scope, readOnly));

            bool result;
            // Construction, subscription, mounting and recording all happen under one lock, so a
            // concurrent lookup or removal never sees a half-registered mount.
            lock (this)
            {
                try
                {
                    var phoneStickServiceDevice = new DriveMounter(connection, label, scope, readOnly, volumeLabel, iconPath);
                    // Handlers are attached before Mount, so events the mounter raises while
                    // mounting are already forwarded.
                    phoneStickServiceDevice.TransferProgress += new Common.Core.Action<string, string, CacheKey, ulong, ulong>(Mount_TransferProgress);
                    phoneStickServiceDevice.BytesTransferred += new Common.Core.Action<string, string, CacheKey, ulong>(Mount_BytesTransferred);
                    phoneStickServiceDevice.LogMessage += new Common.Core.Action<string, string, CacheKey, string, object>(Mount_LogMessage);
                    phoneStickServiceDevice.LogDetailedMessage += new Common.Core.Action<string, string, CacheKey, string, object, object>(Mount_LogDetailedMessage);
                    phoneStickServiceDevice.LogWarning += new Common.Core.Action<string, string, CacheKey, string, object>(Mount_LogWarning);
                    phoneStickServiceDevice.LogWarningDetailed += new Common.Core.Action<string, string, CacheKey, string, object, object>(Mount_LogWarningDetailed);
                    phoneStickServiceDevice.FileOperationProgress += new Common.Core.Action<string, string, CacheKey, string, AMDeviceFileOperationMessage, object>(Mount_FileOperationProgress);

                    // Only a successful mount is added to the list; on failure the mounter is
                    // dropped after its handlers are detached, so its events no longer point back
                    // at the registry.
                    result = phoneStickServiceDevice.Mount();
                    if (result)
                        mounts.Add(phoneStickServiceDevice);

                    else
                    {
                        // Removing with a newly created delegate works because delegates compare
                        // equal by target and method, not by instance.
                        phoneStickServiceDevice.TransferProgress -= new Common.Core.Action<string, string, CacheKey, ulong, ulong>(Mount_TransferProgress);
                        phoneStickServiceDevice.BytesTransferred -= new Common.Core.Action<string, string, CacheKey, ulong>(Mount_BytesTransferred);
                        phoneStickServiceDevice.LogMessage -= new Common.Core.Action<string, string, CacheKey, string, object>(Mount_LogMessage);
                        phoneStickServiceDevice.LogDetailedMessage -= new Common.Core.Action<string, string, CacheKey, string, object, object>(Mount_LogDetailedMessage);
                        phoneStickServiceDevice.LogWarning -= new Common.Core.Action<string, string, CacheKey, string, object>(Mount_LogWarning);
                        phoneStickServiceDevice.LogWarningDetailed -= new Common.Core.Action<string, string, CacheKey, string, object, object>(Mount_LogWarningDetailed);
                        phoneStickServiceDevice.FileOperationProgress -= new Common.Core.Action<string, string, CacheKey, string, AMDeviceFileOperationMessage, object>(Mount_FileOperationProgress);
                    }

                    // After a failed Mount the letter is whatever the mounter reports; only an
                    // exception forces '\0'.
                    driveLetter = phoneStickServiceDevice.DriveLetter;
                }
                catch
                {
                    // Any exception from construction, subscription or Mount is caught and
                    // reported as failure with no letter.
                    result = false;
                    driveLetter = '\0';
                }
            }

            // A '\0' letter is logged as "none".
            ProgramBase.Current.Log(string.Format("Device mounted = {0}, MountedLetter = {1}", result, driveLetter == '\0' ? "none" : driveLetter.ToString()));

            return result;
        }

        /// <summary>
        /// Attempts to remove a mount by the device's path, label and scope.
        /// </summary>
        /// <param name="path">The device path.</param>
        /// <param name="label">The mount label.</param>
        /// <param name="scope">The mount scope.</param>
        /// <returns>False on exception.</returns>
        public bool TryRemoveMount(string path, string label, CacheKey scope)
        {
            ProgramBase.Current.Log(string.Format("UnMounting device {0}:{1}:{2}", path, label, scope));

            bool result;
            lock (this)
            {
                try
                {
                    // A mount is identified by DeviceId, MountPath and Key together; the first
                    // match is used, and no match returns false without calling Finalize.
                    var phoneStickServiceDevice = mounts.Find(a => a.DeviceId == path && a.MountPath == label && CacheKey.AreEqual(a.Key, scope));
                    if (phoneStickServiceDevice != null)
                        result = Finalize(phoneStickServiceDevice);
                    else
                        result = false;
                }
                catch
                {
                    result = false;
                }
            }

            ProgramBase.Current.Log(string.Format("Device unmounted = {0}", result));

            return result;
        }

        /// <summary>
        /// Attempts to remove all mounts of a device path.
        /// </summary>
        /// <param name="path">The device path.</param>
        /// <returns>True if unmounting successful.</returns>
        public bool TryRemoveMountsByPath(string path)
        {
            ProgramBase.Current.Log(string.Format("UnMounting device {0}", path));

            bool result;
            lock (this)
            {
                try
                {
                    // FindAll returns a new list, so Finalize can remove entries from mounts while
                    // this loop walks the copy.
                    var list = mounts.FindAll(a => a.DeviceId == path);
                    if (list != null)
                    {
                        // Starts true and ANDs in each result, so one failed unmount gives false
                        // while the remaining mounts are still tried; a path with no mounts gives
                        // true.
                        result = true;
                        for (int i = 0; i < list.Count; i++)
                        {
                            var phoneStickServiceDevice = list[i];
                            result &= Finalize(phoneStickServiceDevice);
                        }
                    }
                    else
                    {
                        result = false;
                    }
                }
                catch
                {
                    result = false;
                }
            }

            ProgramBase.Current.Log(string.Format("Devices unmounted = {0}", result));

            return result;
        }

        /// <summary>
        /// Attempts to unmount all devices.
        /// </summary>
        /// <returns>True if unmounting successful.</returns>
        public bool TryRemoveAllMounts()
        {
            ProgramBase.Current.Log("UnMounting all devices");

            bool result;
            lock (this)
            {
                try
                {
                    result = true;
                    // Walks downward because a successful Finalize removes the current entry; with
                    // three mounts, i goes 2, 1, 0 and removing index 2 leaves 0 and 1 where they
                    // were.
                    for (int i = mounts.Count - 1; i >= 0; i--)
                    {
                        var phoneStickServiceDevice = mounts[i];
                        result &= Finalize(phoneStickServiceDevice);
                    }
                }
                catch
                {
                    // An exception stops the loop, so entries at lower indices stay mounted and
                    // the whole call reports false.
                    result = false;
                }
            }

            ProgramBase.Current.Log(string.Format("Devices unmounted = {0}", result));

            return result;
        }

        /// <summary>
        /// Unmounts the mount and removes it from the list.
        /// </summary>
        /// <param name="mount">The mount.</param>
        /// <returns>True on success.</returns>
        private bool Finalize(DriveMounter mount)
        {
            bool result;
            // Public callers already hold this lock; taking it again is allowed because Monitor
            // locks are reentrant on the same thread.
            lock (this)
            {
                // If Unmount returns false, the entry stays in the list with its handlers
                // attached, so a later removal call can try it again.
                result = mount.Unmount();
                if (result)
                {
                    mounts.Remove(mount);
                    mount.TransferProgress -= new Common.Core.Action<string, string, CacheKey, ulong, ulong>(Mount_TransferProgress);
                    mount.BytesTransferred -= new Common.Core.Action<string, string, CacheKey, ulong>(Mount_BytesTransferred);
                    mount.LogMessage -= new Common.Core.Action<string, string, CacheKey, string, object>(Mount_LogMessage);
                    mount.LogDetailedMessage -= new Common.Core.Action<string, string, CacheKey, string, object, object>(Mount_LogDetailedMessage);
                    mount.LogWarning -= new Common.Core.Action<string, string, CacheKey, string, object>(Mount_LogWarning);
                    mount.LogWarningDetailed -= new Common.Core.Action<string, string, CacheKey, string, object, object>(Mount_LogWarningDetailed);
                    mount.FileOperationProgress -= new Common.Core.Action<string, string, CacheKey, string, AMDeviceFileOperationMessage, object>(Mount_FileOperationProgress);
                    // Cleanup runs after this entry is removed and only if no remaining mount has
                    // the same DeviceId and MountPath; Key is not compared, so entries that differ
                    // only by scope leave the workspace alone until the last of them is finalized.
                    if (mounts.FindIndex(a => a.DeviceId == mount.DeviceId && a.MountPath == mount.MountPath) < 0)
                        mount.Connection.CleanWorkSpace(mount.MountPath);
                }
            }

            return result;
        }

        /// <summary>
        /// Attempts to return the letter associated with a device path, label and scope.
        /// </summary>
        /// <param name="path">The device path.</param>
        /// <param name="label">The mount label.</param>
        /// <param name="scope">The mount scope.</param>
        /// <returns>character 0 when not found or on exception.</returns>
        public char GetDriveLetter(string path, string label, CacheKey scope)
        {
            char driveLetter;
            lock (this)
            {
                try
                {
                    // Uses the same three-part match as TryRemoveMount; '\0' means no match or an
                    // exception.
                    DriveMounter phoneStickServiceDevice = mounts.Find(a => a.DeviceId == path && a.MountPath == label && CacheKey.AreEqual(a.Key, scope));
                    if (phoneStickServiceDevice != null)
                        driveLetter = phoneStickServiceDevice.DriveLetter;
                    else
                        driveLetter = '\0';
                }
                catch
                {
                    driveLetter = '\0';
                }
            }

            return driveLetter;
        }

        /// <summary>
        /// Attempts to find an available letter to assign as a mount point.
        /// </summary>
        /// <returns>Available letter.  Empty for no letters.</returns>
        public static char FindFreeDriveLetter()
        {
            // Drive names start with the letter, for example "C:\", so the first character
            // lowercased gives the letter, matching the lowercase range searched below.
            var devices = DriveInfo.GetDrives();
            List<char> occupied = new List<char>(devices.Length);
            for (int i = 0; i < devices.Length; i++)
                occupied.Add(devices[i].Name.ToLower()[0]);

            // The search starts at 'c' and goes upward through 'z'. It returns the first letter
            // not in the taken set, or a zero character when all are taken.
            int c = 'c';
            // Example: with c, d and e taken, the loop skips those three and returns 'f'. The
            // result is always lowercase, and a and b are never offered.
            char letter = '\0';
            while (c <= 'z')
            {
                if (!occupied.Contains((char)c))
                {
                    letter = (char)c;
                    break;
                }
                else
                    c++;
            }

            return letter;
        }

        /// <summary>
        /// Determines if a letter is occupied.
        /// </summary>
        /// <param name="driveLetter">The letter to test.</param>
        /// <returns>True if occupied.</returns>
        public static bool DriveLetterExists(char driveLetter)
        {
            // Builds a root name such as "f:\" from the platform separators and compares it with
            // each drive name ignoring case, so 'f' matches a drive named "F:\".
            var searchString = string.Format("{0}{1}{2}", driveLetter, Path.VolumeSeparatorChar, Path.DirectorySeparatorChar);
            var devices = DriveInfo.GetDrives();
            for (int i = 0; i < devices.Length; i++)
                if (string.Compare(devices[i].Name, searchString, true) == 0)
                    return true;
            return false;
        }

        /// <summary>
        /// Gets the number of devices mounted.
        /// </summary>
        /// <returns>Number of devices.</returns>
        public int CountMounts()
        {
            int result;
            lock (this)
            {
                // Read under the lock so the count is not taken while an add or Finalize is
                // changing the list.
                result = mounts.Count;
            }
            return result;
        }

        public int CountMounts(string path)
        {
            int result;
            lock (this)
            {
                // Counts every entry for the device across all labels and scopes; an unknown path
                // gives 0.
                var mounted = mounts.FindAll(a => a.DeviceId == path);
                if (mounted != null)
                {
                    result = mounted.Count;
                }
                else
                    result = 0;
            }
            return result;
        }

        #region Device Event Translations
        /// <summary>
        /// Each Mount_* handler passes its arguments unchanged to a public event, some under new
        /// names: BytesTransferred becomes SizeReported, LogDetailedMessage becomes ErrorRaised,
        /// LogWarning becomes StatusChanged and LogWarningDetailed becomes OperationFailed.
        /// </summary>
        private void Mount_TransferProgress(string path, string label, CacheKey scope, ulong progress, ulong total)
        {
            OnTransferProgress(path, label, scope, progress, total);
        }

        /// <summary>
        /// Receives the device path, mount label, scope, progress and total exactly as the mounter
        /// reported them.
        /// </summary>
        public event Common.Core.Action<string, string, CacheKey, ulong, ulong> TransferProgress;

        private void OnTransferProgress(string path, string label, CacheKey scope, ulong progress, ulong total)
        {
            var handler = TransferProgress;
            if (handler == null)
                return;
            handler(path, label, scope, progress, total);
        }

        private void Mount_BytesTransferred(string path, string label, CacheKey scope, ulong size)
        {
            OnSizeReported(path, label, scope, size);
        }

        /// <summary>
        /// Carries the single size value from the mounter's BytesTransferred event.
        /// </summary>
        public event Common.Core.Action<string, string, CacheKey, ulong> SizeReported;

        private void OnSizeReported(string path, string label, CacheKey scope, ulong size)
        {
            var handler = SizeReported;
            if (handler == null)
                return;
            handler(path, label, scope, size);
        }

        /// <summary>
        /// Returns the value reported by a mount.
        /// </summary>
        /// <param name="path">The device path.</param>
        /// <param name="label">The mount label.</param>
        /// <param name="scope">The mount scope.</param>
        /// <returns>The reported value. -1 for not found</returns>
        public long GetMountSize(string path, string label, CacheKey scope)
        {
            long result;
            lock (this)
            {
                try
                {
                    // Returns the matched mount's GetBytesPending value cast to long, and -1 for
                    // no match or an exception, so callers can tell a missing mount from a real
                    // zero.
                    var device = mounts.Find(a => a.DeviceId == path && a.MountPath == label && CacheKey.AreEqual(a.Key, scope));
                    if (device != null)
                        result = (long)device.GetBytesPending();
                    else
                        result = -1L;
                }
                catch
                {
                    result = -1L;
                }
            }
            return result;
        }

        private void Mount_LogMessage(string path, string label, CacheKey scope, string message, object data)
        {
            OnMessageLogged(path, label, scope, message, data);
        }

        /// <summary>
        /// Forwards plain log messages with their extra data object unchanged.
        /// </summary>
        public event Common.Core.Action<string, string, CacheKey, string, object> MessageLogged;

        private void OnMessageLogged(string path, string label, CacheKey scope, string message, object data)
        {
            var handler = MessageLogged;
            if (handler == null)
                return;
            handler(path, label, scope, message, data);
        }

        private void Mount_LogDetailedMessage(string path, string label, CacheKey scope, string message, object data, object details)
        {
            OnErrorRaised(path, label, scope, message, data, details);
        }

        /// <summary>
        /// Fed by the mounter's detailed log messages, which carry an extra details object.
        /// </summary>
        public event Common.Core.Action<string, string, CacheKey, string, object, object> ErrorRaised;

        private void OnErrorRaised(string path, string label, CacheKey scope, string message, object data, object details)
        {
            var handler = ErrorRaised;
            if (handler == null)
                return;
            handler(path, label, scope, message, data, details);
        }

        private void Mount_LogWarning(string path, string label, CacheKey scope, string message, object data)
        {
            OnStatusChanged(path, label, scope, message, data);
        }

        /// <summary>
        /// Fed by the mounter's warnings without details.
        /// </summary>
        public event Common.Core.Action<string, string, CacheKey, string, object> StatusChanged;

        private void OnStatusChanged(string path, string label, CacheKey scope, string message, object data)
        {
            var handler = StatusChanged;
            if (handler == null)
                return;
            handler(path, label, scope, message, data);
        }

        private void Mount_LogWarningDetailed(string path, string label, CacheKey scope, string message, object data, object details)
        {
            OnOperationFailed(path, label, scope, message, data, details);
        }

        /// <summary>
        /// Fed by the mounter's detailed warnings, with the details object passed through
        /// unchanged.
        /// </summary>
        public event Common.Core.Action<string, string, CacheKey, string, object, object> OperationFailed;

        private void OnOperationFailed(string path, string label, CacheKey scope, string message, object data, object details)
        {
            var handler = OperationFailed;
            if (handler == null)
                return;
            handler(path, label, scope, message, data, details);
        }

        /// <summary>
        /// Passes the AMDeviceFileOperationMessage through untouched alongside the message text and
        /// data.
        /// </summary>
        private void Mount_FileOperationProgress(string path, string label, CacheKey scope, string message, AMDeviceFileOperationMessage operation, object data)
        {
            OnFileOperationReported(path, label, scope, message, operation, data);
        }

        public event Common.Core.Action<string, string, CacheKey, string, AMDeviceFileOperationMessage, object> FileOperationReported;

        private void OnFileOperationReported(string path, string label, CacheKey scope, string message, AMDeviceFileOperationMessage operation, object data)
        {
            var handler = FileOperationReported;
            if (handler == null)
                return;
            handler(path, label, scope, message, operation, data);
        }
        #endregion
    }
}
