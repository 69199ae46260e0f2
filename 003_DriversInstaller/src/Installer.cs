/*
 * Installs drivers in one of two ways: it runs a downloaded installer directly, or, for the
 * Advanced option, extracts an archive with 7z into a cache folder, installs three MSI packages
 * one after another, and then removes leftover shortcuts and files. Each Advanced step runs on the
 * thread pool while InstallDownloadedDriver blocks on a shared manual reset event, which each step
 * sets as it finishes. A step that fails sets the volatile _failed flag, and later MSI steps then
 * skip their work but still set the event. The overall result is reported through
 * DriversInstallationProcessFinished.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Common.Core.Helpers;
using Common.WinInterop.Helpers;

#endregion


namespace DriversInstaller
{
    internal sealed class Installer : DriversManagerBase
    {
        // explainations: http://www.altap.cz/eng/m-doc/faq.htm
        [Flags]
        enum MoveFileFlags
        {
            MOVEFILE_REPLACE_EXISTING = 0x00000001,
            MOVEFILE_COPY_ALLOWED = 0x00000002,
            /// <summary>
            /// Used with a null target path, so MoveFileEx only schedules the file for deletion at
            /// the next reboot instead of moving it.
            /// </summary>
            MOVEFILE_DELAY_UNTIL_REBOOT = 0x00000004,
            MOVEFILE_WRITE_THROUGH = 0x00000008,
            MOVEFILE_CREATE_HARDLINK = 0x00000010,
            MOVEFILE_FAIL_IF_NOT_TRACKABLE = 0x00000020
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool MoveFileEx(string lpExistingFileName, string lpNewFileName, MoveFileFlags dwFlags);

        /// <summary>
        /// The HRESULT returned is ignored by the only caller here.
        /// </summary>
        [DllImport("shfolder.dll", CharSet = CharSet.Auto)]
        static extern int SHGetFolderPath(IntPtr hwndOwner, int nFolder, IntPtr hToken, int dwFlags, StringBuilder lpszPath);

        /// <summary>
        /// Starts unsignaled. Each async step sets it on every return path, and
        /// InstallDownloadedDriver resets it after each wait so the next wait blocks until the next
        /// step ends.
        /// </summary>
        private readonly ManualResetEvent _installationResetEvent = new ManualResetEvent(false);

        // Set by a failed step; the steps after it are skipped and the process ends as Failed.
        private volatile bool _failed;

        /// <summary>
        /// The builder's capacity is MAX_PATH characters. If the call fails, its status is
        /// discarded and whatever the buffer holds is returned, possibly an empty string.
        /// </summary>
        public static string GetAllUsersDesktopFolderPath()
        {
            const int CSIDL_COMMON_DESKTOPDIRECTORY = 0x0019;
            const int MAX_PATH = 260;
            var sb = new StringBuilder(MAX_PATH);
            SHGetFolderPath(IntPtr.Zero, CSIDL_COMMON_DESKTOPDIRECTORY, IntPtr.Zero, 0, sb);
            return sb.ToString();
        }

        internal Installer(CommonData data) : base(data)
        {
        }

        /// <summary>
        /// Fire and forget: the outcome reaches the waiting thread only through _failed and
        /// _installationResetEvent.
        /// </summary>
        private void UnzipExistedFilesAsync()
        {
            ThreadPool.QueueUserWorkItem(s => UnzipExistedFiles());
        }

        private void UnzipExistedFiles()
        {
            var success = true;
            Process unzipProcess = null;

            try
            {
                RaiseDriversExtractingStarted(this, EventArgs.Empty);

                unzipProcess = new Process
                {
                    StartInfo =
                    {
                        FileName = "7z.exe",
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        Arguments =
                            String.Format("x \"{0}\" -o\"{1}\"",
                                CommonData.LoadedDriverName, CommonData.DriversInstallCacheDir)
                    }
                };

                if (CommonData.VistaOrLater)
                {
                    unzipProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                }

                unzipProcess.Start();
                // The exit code is not examined, so only an exception while starting or waiting
                // marks extraction as failed.
                unzipProcess.WaitForExit();
            }
            catch (Exception e)
            {
                success = false;

                RaiseExceptionOccurs(new List<Error>
                {
                    CommonData.ErrorsHolder[Common.Core.Data.ErrorsDictNames.InstallingProcessError]
                }, e, true);
            }
            finally
            {
                // _failed is updated before Set so that the thread woken by the event already sees
                // the flag. The finished event is raised after Set and may therefore overlap the
                // next step.
                _failed |= !success;
                _installationResetEvent.Set();
                RaiseDriversExtractingFinished(success);
                if (unzipProcess != null) unzipProcess.Close();
            }
        }

        private void RunInstallMsiAsync(string sMsiPath, bool quiet = true, bool writeEntryToRegistry = false)
        {
            // The bool returned by RunInstallMsiInternal is discarded here, so callers must read
            // _failed.
            ThreadPool.QueueUserWorkItem(s => RunInstallMsiInternal(sMsiPath, quiet, writeEntryToRegistry));
        }

        private bool RunInstallMsiInternal(string sMsiPath, bool quiet = true, bool writeEntryToRegistry = false)
        {
            var success = true;

            // An earlier failure skips this package, but the event is still set; otherwise the
            // waiter in InstallDownloadedDriver would block forever.
            if (_failed)
            {
                _installationResetEvent.Set();
                return false;
            }

            if (!String.IsNullOrEmpty(sMsiPath))
            {
                Process msiProcess = null;

                try
                {
                    RaiseMsIinstallinStarted(Path.GetFileName(sMsiPath));

                    msiProcess = new Process
                    {
                        StartInfo = new ProcessStartInfo
                        {
                            FileName = "msiexec.exe",
                            Arguments = string.Format(
                                "/i \"{0}\" /q{1} REBOOT=ReallySuppress {2}",
                                sMsiPath,
                                quiet ? "n" : "b",
                                writeEntryToRegistry ? "WRITEENTRYTOREGISTRY=1" : string.Empty)
                        }
                    };

                    // A caller without administrator rights gets the runas verb, which requests
                    // elevation.
                    if (!WindowsUsersHelper.IsCurrentUserInRole(WindowsBuiltInRole.Administrator))
                    {
                        msiProcess.StartInfo.Verb = "runas";
                    }

                    msiProcess.Start();
                    msiProcess.WaitForExit();

                    // The finally block below still runs after this return, so the flag, the
                    // finished event and the Set all happen.
                    return true;
                }
                catch (Exception e)
                {
                    success = false;

                    RaiseExceptionOccurs(new List<Error>
                    {
                        CommonData.ErrorsHolder[Common.Core.Data.ErrorsDictNames.InstallingProcessError]
                    }, e, true);

                    return false;
                }
                finally
                {
                    _failed |= !success;
                    // The finished event is raised only when msiexec was started and waited on
                    // without an exception.
                    if (success)
                    {
                        RaiseMsIinstallinFinished(Path.GetFileName(sMsiPath));
                    }
                    _installationResetEvent.Set();

                    if (msiProcess != null) msiProcess.Close();
                }
            }

            // Reached only for an empty or null path, for example when FindAppByName found no
            // match. This counts as a failure, with no exception attached.
            RaiseExceptionOccurs(new List<Error>
            {
                CommonData.ErrorsHolder[Common.Core.Data.ErrorsDictNames.InstallingProcessError]
            }, null, true);
            _failed = true;
            _installationResetEvent.Set();

            return false;
        }

        /// <summary>
        /// Returns true once msiexec has been started and has exited, whatever its exit code, and
        /// false if starting or waiting throws.
        /// </summary>
        private bool RunUninstallMsi(string guid)
        {
            try
            {
                var processInfo = new ProcessStartInfo("msiexec.exe",
                    string.Format("/uninstall {0} /quiet REBOOT=ReallySuppress",
                        guid))
                {
                    WindowStyle = ProcessWindowStyle.Hidden
                };

                var msiProcess = Process.Start(processInfo);
                msiProcess.WaitForExit();

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs synchronously on the calling thread and blocks it until every step has finished.
        /// </summary>
        internal void InstallDownloadedDriver()
        {
            // Clears any failure left over from a previous run, because later steps read this
            // flag.
            _failed = false;
            if (CommonData.InstallOption == InstallOption.Download)
            {
                try
                {
                    // The downloaded file in the cache folder is itself the installer that is
                    // launched.
                    var processInfo = new ProcessStartInfo(Path.Combine(CommonData.DriversInstallCacheDir, CommonData.LoadedDriverName));
                    var installator = Process.Start(processInfo);
                    installator.WaitForExit();
                    installator.Close();
                }
                catch (Exception e)
                {
                    _failed = true;
                    RaiseExceptionOccurs(new List<Error>
                    {
                        CommonData.ErrorsHolder[Common.Core.Data.ErrorsDictNames.InstallingProcessError]
                    }, e, true);
                }
            }
            else if (CommonData.InstallOption == InstallOption.Advanced)
            {
                UnzipExistedFilesAsync();

                // Wait until unzipping will be finished.
                _installationResetEvent.WaitOne();
                // Without this Reset the event would stay signaled and the next WaitOne would
                // return immediately.
                _installationResetEvent.Reset();

                // Package order is application support, then mobile device support, then iTunes.
                // Only iTunes is installed without WRITEENTRYTOREGISTRY=1.
                RunInstallMsiAsync(FindAppByName("AppleApplicationSupport64.msi"), true, true);
                
                _installationResetEvent.WaitOne();
                _installationResetEvent.Reset(); 

                RunInstallMsiAsync(FindAppByName("AppleMobileDeviceSupport64.msi"), true, true);
                
                _installationResetEvent.WaitOne();
                _installationResetEvent.Reset();

                RunInstallMsiAsync(FindAppByName("iTunes64.msi"), true, false);
                
                _installationResetEvent.WaitOne();
                _installationResetEvent.Reset();

                // Cleanup runs only when extraction and all three packages succeeded.
                if (!_failed)
                    RemoveItunesJunk();
            }

            // Any other InstallOption reaches this point with _failed still false, so it reports
            // Successful.
            RaiseDriversInstallationProcessFinished(_failed ? DriversInstallationProcessResult.Failed : DriversInstallationProcessResult.Successful);
        }

        /// <summary>
        /// The helper process is stopped before files are removed, then setup files are removed
        /// last.
        /// </summary>
        private void RemoveItunesJunk()
        {
            RemoveItunesShortCutFolder();

            KillProcessIfAlive("iTunesHelper");
            RemoveUnexistedFilesAndLinks();

            RemoveSetupFiles();
        }

        private void RemoveItunesShortCutFolder()
        {
            // Resolves to CommonApplicationData\Apple\Mobile Device Support.
            var shortcutFolderPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                Path.Combine("Apple", "Mobile Device Support"));

            // Errors are swallowed. If deleting the desktop shortcut throws, the folder deletion
            // is skipped as well.
            try
            {
                var deskShortCutPath = Path.Combine(GetAllUsersDesktopFolderPath(), "iPhone Software Update.lnk");
                if (File.Exists(deskShortCutPath))
                {
                    File.Delete(deskShortCutPath);
                }

                if (Directory.Exists(shortcutFolderPath))
                {
                    Directory.Delete(shortcutFolderPath, true);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Works only on the top-level entries of Program Files (x86). Entries named "Apple
        /// Computer", or whose name contains "QuickTime", are kept.
        /// </summary>
        private void RemoveUnexistedFilesAndLinks()
        {
            var path = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            if (!Directory.Exists(path)) return;

            // One outer catch covers the loop, so an exception from a directory delete stops the
            // rest of the loop and the Desktop Pictures removal too.
            try
            {
                var di = new DirectoryInfo(path);
                var dirsAndFiles = di.GetFileSystemInfos();
                foreach (var dir in dirsAndFiles)
                {
                    // Plain files matching the name rules are deleted. A file that cannot be
                    // deleted now is queued for deletion at reboot.
                    if (dir.Name != "Apple Computer" && !dir.Name.Contains("QuickTime") && File.Exists(dir.FullName))
                    {
                        try
                        {
                            File.Delete(dir.FullName);
                        }
                        catch (Exception)
                        {
                            MoveFileEx(dir.FullName, null, MoveFileFlags.MOVEFILE_DELAY_UNTIL_REBOOT);
                            continue;
                        }
                    }
                    else if (Directory.Exists(dir.FullName) && (dir.Attributes & FileAttributes.ReparsePoint) != 0
                        && dir.Name != "Apple Computer" && !dir.Name.Contains("QuickTime"))
                    {
                        // Only a folder link is removed, not what it points to; real folders stay.
                        Directory.Delete(dir.FullName, false);
                    }
                }

                // Desktop Pictures under CommonApplicationData is removed non-recursively, so a
                // non-empty folder throws and the outer catch ignores it.
                var rootPath = Path.Combine(
                    new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)).FullName,
                    "Desktop Pictures");
                Directory.Delete(rootPath);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The mask is used as an unanchored, case-insensitive regex against each full path, so "."
        /// matches any character. For example, "iTunes64.msi" also matches "iTunes64xmsi". The
        /// first match in GetFiles order wins, and an empty string means nothing matched.
        /// </summary>
        private string FindAppByName(string generalNameMask)
        {
            // This runs on the caller's thread, and any exception from listing the cache folder is
            // not caught here.
            var existedFiles = Directory.GetFiles(CommonData.DriversInstallCacheDir);
            foreach (var nameItem in existedFiles)
            {
                var match = Regex.Match(nameItem, generalNameMask, RegexOptions.IgnoreCase);
                if (match.Success)
                {
                    return nameItem;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Receives only the package's file name, raised just before msiexec starts.
        /// </summary>
        public event Action<string> MsIinstallinStarted;

        private void RaiseMsIinstallinStarted(string appName)
        {
            if (MsIinstallinStarted != null)
            {
                MsIinstallinStarted(appName);
            }
        }

        /// <summary>
        /// Raised only after a successful msiexec run, with the package's file name.
        /// </summary>
        public event Action<string> MsIinstallinFinished;

        private void RaiseMsIinstallinFinished(string appName)
        {
            if (MsIinstallinFinished != null)
            {
                MsIinstallinFinished(appName);
            }
        }

        /// <summary>
        /// Raised once at the end of each InstallDownloadedDriver call, for both install options.
        /// </summary>
        public event Action<DriversInstallationProcessResult> DriversInstallationProcessFinished;

        private void RaiseDriversInstallationProcessFinished(DriversInstallationProcessResult result)
        {
            if (DriversInstallationProcessFinished != null)
            {
                DriversInstallationProcessFinished(result);
            }
        }

        /// <summary>
        /// Receives true when extraction finished without an exception. It runs on the worker
        /// thread.
        /// </summary>
        public event Action<bool> DriversExtractingFinished;

        private void RaiseDriversExtractingFinished(bool result)
        {
            if (DriversExtractingFinished != null)
            {
                DriversExtractingFinished(result);
            }
        }

        /// <summary>
        /// The sender passed is this Installer, and the args are always EventArgs.Empty.
        /// </summary>
        public event EventHandler DriversExtractingStarted;

        private void RaiseDriversExtractingStarted(object sender, EventArgs args)
        {
            if (DriversExtractingStarted != null)
            {
                DriversExtractingStarted(sender, args);
            }
        }
    }
}
