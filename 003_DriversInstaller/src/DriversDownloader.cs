/*
 * Downloads a driver package from DownloadUri into a temporary file in the drivers cache
 * directory, then renames it and signals that installation can start. DownloadDrivers (or
 * DownloadDriversAsync on a pool thread) opens the file and hands it to an InternetHelper, whose
 * completion, progress and cancel events are relayed through this class's own events. Failures
 * surface through the inherited ExceptionOccurs event. Starting and cancelling take the shared
 * write lock, so they never overlap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Common.Core;
using Common.Core.Helpers;

namespace DriversInstaller
{
    internal sealed class DriversDownloader : DriversManagerBase
    {
        private readonly InternetHelper _helper;

        internal Uri DownloadUri { get; set; }

        /// <summary>
        /// Wires the helper's events once, so every download started on this instance reports
        /// through the same handlers.
        /// </summary>
        internal DriversDownloader(CommonData data): base(data)
        {
            _helper = new InternetHelper();
            _helper.DownloadCanceled += RaiseDownloadCanceled;
            _helper.DownloadProgressChanged += (s, e) => RaiseDownloadProgressChanged((ulong) e.DownloadedSize, (ulong) e.TotalSize);
            _helper.RequestCompleted += RequestCompletedHandler;
        }

        internal void DownloadDriversAsync()
        {
            ThreadPool.QueueUserWorkItem(s => DownloadDrivers());
        }

        /// <summary>
        /// The write lock is held only while the file is opened and the request is started; the
        /// transfer itself finishes later in RequestCompletedHandler, which closes the stream.
        /// </summary>
        internal void DownloadDrivers()
        {
            LockObj.EnterWriteLock();

            FileStream file = null;
            try
            {
                // FileMode.Create truncates any leftover temp file from an earlier attempt.
                file = new FileStream(Path.Combine(CommonData.DriversInstallCacheDir, CommonData.TempDriverName), FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                _helper.SendGETRequestWithResponseAsync(DownloadUri.AbsoluteUri, file, true);
            }
            catch (Exception e)
            {
                // The stream is closed here only when setup fails; once the request is started,
                // the completion handler owns it.
                file?.Close();
                // Offers a retry but no report, the same error choice used when the request itself
                // fails.
                RaiseExceptionOccurs(new List<Error> { CommonData.ErrorsHolder[0] }, e, false, true);
            }
            finally
            {
                if (LockObj.IsWriteLockHeld)
                    LockObj.ExitWriteLock();
            }
        }

        /// <summary>
        /// Returns false when DownloadUri is null as well as when its absolute form cannot be
        /// parsed, since either throws inside the try.
        /// </summary>
        internal bool CheckDownlaodUri()
        {
            try
            {
                var uri = new Uri(DownloadUri.AbsoluteUri);
                return true;
            }
            catch
            {
                return false;
            }
        }

        internal void CancelDriversDownloading()
        {
            LockObj.EnterWriteLock();
            try
            {
                // Skips the call when a cancel was already requested, so repeated cancels are
                // harmless.
                if (_helper != null && !_helper.IsDownloadCanceled)
                    _helper.CancelDownload();
            }
            finally
            {
                if (LockObj.IsWriteLockHeld)
                    LockObj.ExitWriteLock();
            }
        }

        public event EventHandler InstallRequired;

        private void RaiseInstallRequired(object sender, EventArgs args)
        {
            // Copying the delegate first keeps a handler removed between the null check and the
            // call from causing a null reference.
            var eventInstance = InstallRequired;
            if (eventInstance != null)
                eventInstance(sender, args);
        }


        public event EventHandler DownloadCanceled;

        private void RaiseDownloadCanceled(object sender, DownloadCanceledEventArgs args)
        {
            var eventInstance = DownloadCanceled;
            if (eventInstance != null)
                eventInstance(sender, args);
        }


        public event Common.Core.Action<ulong, ulong> DownloadProgressChanged;

        private void RaiseDownloadProgressChanged(ulong downloadedSize, ulong fileSize)
        {
            var eventInstance = DownloadProgressChanged;
            if (eventInstance != null)
                eventInstance(downloadedSize, fileSize);
        }


        /// <summary>
        /// Closes the download stream before any outcome is decided, so the file is complete and
        /// unlocked before the rename.
        /// </summary>
        private void RequestCompletedHandler(object s, RequestCompletedEventArgs e)
        {
            if (e.Data != null)
            {
                e.Data.Flush();
                e.Data.Close();
            }
            try
            {
                if (e.Error != null || !e.Successful)
                {
                    RaiseExceptionOccurs(new List<Error> { CommonData.ErrorsHolder[0] }, null, false, true);
                }
                else
                {
                    var res = (InternetHelper) s;
                    if (res.IsDownloadCanceled)
                        RaiseDownloadCanceled(this, new DownloadCanceledEventArgs());
                    else
                    {
                        // Only reached for a successful, uncancelled request.
                        File.Move(CommonData.TempDriverName, CommonData.LoadedDriverName);
                        RaiseInstallRequired(this, EventArgs.Empty);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from the rename or from InstallRequired handlers land here and offer a
                // report instead of a retry.
                RaiseExceptionOccurs(new List<Error> { CommonData.ErrorsHolder[1] }, ex, true, false);
            }
        }        
    }
}
