/*
 * Shared base for the driver managers: it keeps the CommonData settings, a lock that derived
 * classes take around their work, and the ExceptionOccurs event they raise errors through. It also
 * provides helpers to clear the drivers cache directory and to stop a running process by name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Common.Core;
using Common.WinInterop.Helpers;
using Common.WinInterop.Synchronization;

namespace DriversInstaller
{
    internal abstract class DriversManagerBase: IDriverManager
    {
        protected readonly CommonData CommonData;

        protected readonly ReaderWriterLockSlim LockObj = new ReaderWriterLockSlim();

        public event Common.Core.Action<List<Error>, Exception, bool, bool> ExceptionOccurs;

        protected void RaiseExceptionOccurs(List<Error> description, Exception exception, bool showSendReport, bool showTryAgain = false)
        {
            var eventInstance = ExceptionOccurs;
            if (eventInstance != null)
                eventInstance(description, exception, showSendReport, showTryAgain);
        }

        internal DriversManagerBase(CommonData data)
        {
            CommonData = data;
        }
        /// <summary>
        /// Returns false when the cache directory is missing or any delete throws; files deleted
        /// before the failure stay deleted. Only top-level files are removed, not subdirectories.
        /// </summary>
        internal bool RemoveSetupFiles()
        {
            if (!Directory.Exists(CommonData.DriversInstallCacheDir))
                return false;
            try
            {
                string[] files = Directory.GetFiles(CommonData.DriversInstallCacheDir);
                foreach (string file in files)
                {
                    File.Delete(Path.Combine(CommonData.DriversInstallCacheDir, file));
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Existence and the process object come from two separate lookups, so the out value can be
        /// null even when true is returned.
        /// </summary>
        protected bool CheckInProcessses(out Process iTunesProcess, string processName)
        {
            var res = ProcessHelper.ProcessExists(processName);
            iTunesProcess = ProcessHelper.GetProcessByName(processName);
            return res;
        }
        /// <summary>
        /// Returns false for a null process or when Kill throws, rather than letting the exception
        /// escape.
        /// </summary>
        protected bool SafeKillProcess(Process iTunesProcess)
        {
            if (iTunesProcess != null)
            {
                try
                {
                    iTunesProcess.Kill();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return false;
        }

        protected void KillProcessIfAlive(string processName)
        {
            Process iTunes;
            // The kill result is ignored, so callers cannot tell whether the process actually
            // stopped.
            if (CheckInProcessses(out iTunes, processName))
            {
                SafeKillProcess(iTunes);
            }
        }
    }
}
