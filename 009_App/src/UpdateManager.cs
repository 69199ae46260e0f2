using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Linq;
using Common.Core.Logging;

namespace App
{
    /// <summary>
    /// Reads the update feed (RSS: each item has a version element and an enclosure with the
    /// package address) and downloads the newest package that is newer than the running service.
    /// An item marked final="true" is not downloaded by the check; it is reported through
    /// RSSCheckFailed with the FinalUpdate reason, and DownloadFinalUpdate downloads it.
    /// </summary>
    public class UpdateManager
    {
        private readonly UpdateVersionGate versionGate;
        private readonly IUpdateLocation location;
        private readonly ILogger logger;
        private readonly object sync = new object();
        /// <summary>
        /// Read and written only under sync, so at most one download runs at a time.
        /// </summary>
        private bool downloading;
        /// <summary>
        /// Volatile because the download thread reads it without taking the lock.
        /// </summary>
        private volatile bool aborted;
        /// <summary>
        /// Set by the last check that found a final item, and taken once by DownloadFinalUpdate.
        /// </summary>
        private XElement finalUpdate;

        public UpdateManager(UpdateVersionGate versionGate, IUpdateLocation location, ILogger logger)
        {
            this.versionGate = versionGate;
            this.location = location;
            this.logger = logger;
        }

        public event Action<UpdateDownloadSender, UpdateDownloadResultEventArgs> RSSCheckFailed;

        public event EventHandler UpdateDownloadStarted;

        public event EventHandler<UpdateErrorEventArgs> UpdateDownloadFailed;

        public event EventHandler<UpdateReadyEventArgs> UpdateDownloadSucceeded;

        /// <summary>
        /// Checks the feed; returns true when a download was started (its events follow), false
        /// when RSSCheckFailed was raised instead. forceDownload also takes a version equal to the
        /// last package made ready; wait downloads on the calling thread.
        /// </summary>
        public bool CheckForNewUpdates(bool forceDownload, bool wait)
        {
            // Read once, so the sender of RSSCheckFailed names the address that was actually
            // fetched.
            string feedAddress = location.FeedAddress;
            XElement item;
            try
            {
                // This check is inside the try, so a missing address is reported as Failed through
                // RSSCheckFailed instead of being thrown.
                if (string.IsNullOrEmpty(feedAddress))
                {
                    throw new InvalidOperationException("No update feed address is set.");
                }

                string feed;
                using (WebClient client = new WebClient())
                {
                    feed = client.DownloadString(feedAddress);
                }

                // Items without a parsable version or an enclosure url are skipped. The highest
                // Version wins, compared part by part, so 1.10 beats 1.9. On a tie the stable sort
                // keeps the first in feed order.
                item = XDocument.Parse(feed).Descendants("item")
                    .Where(x => GetVersion(x) != null && GetPackageAddress(x) != null)
                    .OrderByDescending(x => GetVersion(x))
                    .FirstOrDefault();
            }
            catch (Exception e)
            {
                Log("Update feed check failed: " + e.Message);
                OnRSSCheckFailed(feedAddress, new UpdateDownloadResultEventArgs { Reason = UpdateDownloadResultEventArgs.UpdateResultReason.Failed, Error = e });
                return false;
            }

            Version version = item == null ? null : GetVersion(item);
            Version lastReady = versionGate.LastInstalledUpdateVersion;
            // The item must be newer than the running service and newer than the last ready
            // package. forceDownload also accepts an equal one. With current 2.0 and lastReady
            // 2.1, a feed item of 2.1 is taken only with forceDownload.
            if (version == null || version <= UpdateVersionGate.CurrentVersion ||
                (lastReady != null && (forceDownload ? version < lastReady : version <= lastReady)))
            {
                OnRSSCheckFailed(feedAddress, new UpdateDownloadResultEventArgs { Reason = UpdateDownloadResultEventArgs.UpdateResultReason.NoUpdate });
                return false;
            }

            // The comparison is exact, so "True" or "1" is not treated as final.
            if ((string)item.Attribute("final") == "true")
            {
                lock (sync)
                {
                    finalUpdate = item;
                }
                OnRSSCheckFailed(feedAddress, new UpdateDownloadResultEventArgs { Reason = UpdateDownloadResultEventArgs.UpdateResultReason.FinalUpdate, FinalUpdateRss = item.ToString() });
                return false;
            }

            // StartDownload returns false without raising any event when a download is already
            // running.
            return StartDownload(item, wait);
        }

        /// <summary>
        /// Downloads the final update found by the last check, if any.
        /// </summary>
        public void DownloadFinalUpdate()
        {
            XElement item;
            lock (sync)
            {
                // Taken and cleared under the lock, so two callers cannot both download the item.
                // It stays cleared even if StartDownload then refuses.
                item = finalUpdate;
                finalUpdate = null;
            }

            if (item != null)
            {
                StartDownload(item, false);
            }
        }

        /// <summary>
        /// Stops a running download; it then ends as failed.
        /// </summary>
        public void Abort()
        {
            aborted = true;
        }

        private bool StartDownload(XElement item, bool wait)
        {
            lock (sync)
            {
                if (downloading)
                {
                    return false;
                }
                downloading = true;
                // Reset inside the lock, so an Abort made while nothing ran does not cancel this
                // new download.
                aborted = false;
            }

            // Raised on the calling thread before the worker starts, so it always precedes
            // Succeeded or Failed.
            EventHandler started = UpdateDownloadStarted;
            if (started != null)
            {
                started(this, EventArgs.Empty);
            }

            Version version = GetVersion(item);
            string address = GetPackageAddress(item);
            // A background thread does not keep the process alive at exit.
            Thread thread = new Thread(() => Download(address, version)) { IsBackground = true };
            thread.Start();
            if (wait)
            {
                // With wait, Succeeded or Failed has already been raised, on the worker thread, by
                // the time this returns.
                thread.Join();
            }

            return true;
        }

        private void Download(string address, Version version)
        {
            // The same file is used every time; File.Create overwrites an earlier package.
            string target = Path.Combine(location.TempDirectory, location.UpdatePackageFilename);
            Exception error = null;
            try
            {
                using (WebResponse response = WebRequest.Create(address).GetResponse())
                using (Stream input = response.GetResponseStream())
                using (FileStream output = File.Create(target))
                {
                    byte[] buffer = new byte[65536];
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // Abort is checked only after a read returns, so it takes effect at the
                        // next chunk of up to 64 KiB. A read that hangs is not interrupted, and an
                        // Abort after the last chunk is not seen.
                        if (aborted)
                        {
                            throw new OperationCanceledException();
                        }
                        output.Write(buffer, 0, read);
                    }
                }
            }
            catch (Exception e)
            {
                error = e;
                try
                {
                    // Removes the partial file. A failure to delete is ignored so that the
                    // original error is the one reported.
                    File.Delete(target);
                }
                catch
                {
                }
            }

            // Cleared before the events are raised, so a handler may start another download.
            lock (sync)
            {
                downloading = false;
            }

            if (error != null)
            {
                Log("Update download failed: " + error.Message);
                EventHandler<UpdateErrorEventArgs> failed = UpdateDownloadFailed;
                if (failed != null)
                {
                    failed(this, new UpdateErrorEventArgs { Error = error });
                }
            }
            else
            {
                EventHandler<UpdateReadyEventArgs> succeeded = UpdateDownloadSucceeded;
                if (succeeded != null)
                {
                    succeeded(this, new UpdateReadyEventArgs { IsReady = true, Version = version });
                }
            }
        }

        private static Version GetVersion(XElement item)
        {
            Version version;
            XElement element = item.Element("version");
            // Version.TryParse needs two to four numeric parts: "1" gives null, "1.2" parses.
            return element != null && Version.TryParse(element.Value.Trim(), out version) ? version : null;
        }

        private static string GetPackageAddress(XElement item)
        {
            XElement enclosure = item.Element("enclosure");
            // An enclosure without a url attribute gives null, and the item is skipped.
            return enclosure != null ? (string)enclosure.Attribute("url") : null;
        }

        private void OnRSSCheckFailed(string feedAddress, UpdateDownloadResultEventArgs args)
        {
            Action<UpdateDownloadSender, UpdateDownloadResultEventArgs> handler = RSSCheckFailed;
            if (handler != null)
            {
                handler(new UpdateDownloadSender(this, feedAddress), args);
            }
        }

        private void Log(string message)
        {
            // The logger is optional; with null, messages are dropped.
            if (logger != null)
            {
                logger.Log(message, LogMessageLevel.Warning);
            }
        }
    }
}
