using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using MelreDex.WCFServices.DataSizesService;
using Common.WinInterop.Helpers;
using ActivationClient;
using Common.Licensing;

namespace App
{
    /// <summary>
    /// Implementation of the DataSizesService.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class DataSizesHost : IDataSizesService
    {
        #region Variables

        /// <summary>
        /// Collection that holds references to all subscribed clients.
        /// </summary>
        private readonly Dictionary<string, IDataSizesServiceChangesSubscriber> m_Subscribers = new Dictionary<string, IDataSizesServiceChangesSubscriber>();

        /// <summary>
        /// Processes created for SessionIDs.
        /// </summary>
        private readonly Dictionary<int, Process> m_SessionProcesses = new Dictionary<int, Process>();

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="DataSizesHost"/> class.
        /// </summary>
        public DataSizesHost()
        {
            // The singleton host subscribes to these sources in its constructor and never
            // unsubscribes, so it stays referenced by them for the rest of the process's life.
            RateLimiter.Instance.Consumed += OnTransferredBytesCountChanged;
            RateLimiter.Instance.Refilled += OnSpaceReservationRestricted;
            ((LicenseManager)LicenseContext.Instance).LicenseChanged += OnLicenseChanged;
            ((LicenseManager)LicenseContext.Instance).ActivationCompleted += OnActivationCompleted;
            DeviceFileCache.Instance.TransferProgress += OnUsedSpaceToChangeSpecified;
            DeviceFileCache.Instance.TransferFinished += OnUsbStickSizeChanged;
        }

        #region Event handlers

        /// <summary>
        /// Called when an activation has completed.
        /// </summary>
        /// <param name="sender">The license manager.</param>
        /// <param name="args">The activation result.</param>
        private void OnActivationCompleted(LicenseManager sender, ActivationResultEventArgs args)
        {
            // Activation and licence changes notify subscribers directly on the raising thread,
            // without ensuring the helper process first.
            var data = new DataSize
            {
                TransferredBytesOfSpaceReservation = SettingsStore.Instance.GetUsage(),
                BytesReservedForTransfer = (ulong)RateLimiter.Instance.GetNextTick()
            };

            OnTransferredBytesCountChangedInternal(data);
        }

        /// <summary>
        /// Called when the license state changed.
        /// </summary>
        private void OnLicenseChanged()
        {
            var data = new DataSize
            {
                TransferredBytesOfSpaceReservation = SettingsStore.Instance.GetUsage(),
                BytesReservedForTransfer = (ulong)RateLimiter.Instance.GetNextTick()
            };

            OnTransferredBytesCountChangedInternal(data);
        }

        /// <summary>
        /// Called when space reservation restricted.
        /// </summary>
        /// <param name="restrictedToBytes">The restricted to bytes.</param>
        private void OnSpaceReservationRestricted(uint restrictedToBytes)
        {
            // Only restriction and consumption notices go through RunWithSessionProcess; the
            // device cache events below notify subscribers directly.
            RunWithSessionProcess(() => OnSpaceReservationRestrictedInternal(restrictedToBytes));
        }

        /// <summary>
        /// Called when on transferred bytes count changed.
        /// </summary>
        /// <param name="bytesCount">The bytes count.</param>
        private void OnTransferredBytesCountChanged(ulong bytesCount)
        {
            RunWithSessionProcess(
                delegate
                {
                    var data = new DataSize
                    {
                        TransferredBytesOfSpaceReservation = bytesCount,
                        BytesReservedForTransfer = (ulong)RateLimiter.Instance.GetNextTick()
                    };

                    OnTransferredBytesCountChangedInternal(data);
                }
                );
        }

        /// <summary>
        /// Called when on used space change specified.
        /// </summary>
        /// <param name="udid">The UDID.</param>
        /// <param name="totalSize">The device's storage size.</param>
        /// <param name="freeSize">Its free space.</param>
        private void OnUsedSpaceToChangeSpecified(string udid, long totalSize, long freeSize)
        {
            DataSize data = null;
            // Zero or negative sizes are reported as a null DataSize, not as zero counts, so
            // subscribers must handle null. The used space goes first, then the free space.
            if (totalSize > 0L && freeSize > 0L)
            {
                data = new DataSize
                {
                    BytesReservedForTransfer = (ulong)freeSize,
                    TransferredBytesOfSpaceReservation = (ulong)(totalSize - freeSize)
                };
            }

            OnUsedSpaceChanged(udid, data);
        }

        /// <summary>
        /// Called when used space changed.
        /// </summary>
        /// <param name="udid">The udid.</param>
        /// <param name="size">The size.</param>
        private void OnUsbStickSizeChanged(string udid, ulong size)
        {
            OnUsbStickSizeChangedInternal(udid, size);
        }

        #endregion

        /// <summary>
        /// Queues the callback to run after the helper process of the active session has been ensured.
        /// </summary>
        /// <param name="callback">The callback.</param>
        private void RunWithSessionProcess(Common.Core.Action callback)
        {
            // Runs on a thread-pool thread so the rate limiter's event is not blocked by process
            // creation or by client callbacks.
            ThreadPool.QueueUserWorkItem(state => LaunchProcess(callback));
        }

        /// <summary>
        /// Starts the helper process in the active session if needed, then invokes the callback.
        /// </summary>
        /// <param name="callback">The callback.</param>
        private void LaunchProcess(Common.Core.Action callback)
        {
            lock (this)
            {
                int sessionId = SessionWatcherService.Instance.ActiveSessionId;

                // A helper is started only for a valid session (non-negative id) that has no
                // tracked process yet, and only while the licence is unexpired or activated;
                // otherwise the callback still runs below, so notices are never held back by the
                // licence state.
                if (sessionId >= 0 && !m_SessionProcesses.ContainsKey(sessionId) &&
                    (!((LicenseManager)LicenseContext.Instance).IsLicenseExpired(false) || LicenseContext.Instance.IsActivated(false)))
                {
                    long processId = ProcessHelper.CreateProcessAsUser(
                        PathResolver.GetFullPath(StringResources.ReadString(7292)),
                        null,
                        null,
                        StringResources.ReadString(5530),
                        sessionId,
                        10u);

                    // A negative id means the helper could not be created; the notice is still
                    // delivered.
                    if (processId >= 0L)
                    {
                        try
                        {
                            var proc = Process.GetProcessById((int)processId);
                            // The handler is attached before EnableRaisingEvents so an early exit
                            // is not missed; if the process has already exited, it is not tracked,
                            // and the next notice retries the launch for this session.
                            proc.Exited += OnPhoneExited;
                            proc.EnableRaisingEvents = true;

                            if (!proc.HasExited)
                                m_SessionProcesses.Add(proc.SessionId, proc);
                        }
                        catch
                        {
                        }
                    }
                }

                // The callback runs inside the same lock, so helper launch and subscriber
                // notification are serialized across all thread-pool work items.
                if (callback != null)
                    callback();
            }
        }

        #region IDataSizesService Members

        /// <summary>
        /// Subscribes to data sizes changes.
        /// </summary>
        /// <param name="subscriberId">The subscriber id.</param>
        /// <returns>true in case of subscription otherwise false</returns>
        public bool SubscribeToDataSizesChanges(string subscriberId)
        {
            lock (this)
            {
                try
                {
                    // This only works inside a WCF call on a duplex channel; if there is no
                    // operation context or callback channel, the exception is caught and false is
                    // returned.
                    var callback = OperationContext.Current.GetCallbackChannel<IDataSizesServiceChangesSubscriber>();
                    // The indexer replaces any earlier channel for the same id, so subscribing
                    // again with the same id is not a duplicate.
                    m_Subscribers[subscriberId] = callback;

                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Unsubscribe from data sizes changes.
        /// </summary>
        /// <param name="subscriberId">The subscriber id.</param>
        public void UnsubscribeFromDataSizesChanges(string subscriberId)
        {
            lock (this)
            {
                m_Subscribers.Remove(subscriberId);
            }
        }

        /// <summary>
        /// Called when on transferred bytes count changed.
        /// </summary>
        /// <param name="change">The change.</param>
        private void OnTransferredBytesCountChangedInternal(DataSize change)
        {
            lock (this)
            {
                // The keys are copied first because a failing subscriber is removed from the
                // dictionary inside the loop, which would invalidate a live enumerator.
                var keys = new List<string>(m_Subscribers.Keys);

                for (var i = 0; i < keys.Count; i++)
                    try
                    {
                        m_Subscribers[keys[i]].OnTransferredBytesCountChanged(change);
                    }
                    catch
                    {
                        // A subscriber whose callback throws (for example, a closed channel) is
                        // dropped; it must subscribe again to receive further notices.
                        m_Subscribers.Remove(keys[i]);
                    }
            }
        }

        /// <summary>
        /// Called when on used space changed.
        /// </summary>
        /// <param name="udid">The udid.</param>
        /// <param name="change">The change.</param>
        private void OnUsedSpaceChanged(string udid, DataSize change)
        {
            lock (this)
            {
                var keys = new List<string>(m_Subscribers.Keys);

                for (var i = 0; i < keys.Count; i++)
                    try
                    {
                        m_Subscribers[keys[i]].OnUsedSpaceChanged(udid, change);
                    }
                    catch
                    {
                        m_Subscribers.Remove(keys[i]);
                    }
            }
        }

        /// <summary>
        /// Called when on usb stick size changed.
        /// </summary>
        /// <param name="udid">The UDID.</param>
        /// <param name="bytes">The bytes.</param>
        private void OnUsbStickSizeChangedInternal(string udid, ulong bytes)
        {
            lock (this)
            {
                var keys = new List<string>(m_Subscribers.Keys);

                for (var i = 0; i < keys.Count; i++)
                    try
                    {
                        m_Subscribers[keys[i]].OnUsbStickSizeChanged(udid, bytes);
                    }
                    catch
                    {
                        m_Subscribers.Remove(keys[i]);
                    }
            }
        }

        /// <summary>
        /// Called when on space reservation restricted.
        /// </summary>
        /// <param name="restrictedToBytes">The restricted to bytes.</param>
        private void OnSpaceReservationRestrictedInternal(uint restrictedToBytes)
        {
            lock (this)
            {
                var keys = new List<string>(m_Subscribers.Keys);

                for (var i = 0; i < keys.Count; i++)
                    try
                    {
                        m_Subscribers[keys[i]].OnSpaceReservationRestricted(restrictedToBytes);
                    }
                    catch
                    {
                        m_Subscribers.Remove(keys[i]);
                    }
            }
        }

        /// <summary>
        /// Called when phone data is requested.
        /// </summary>
        /// <returns>
        /// Phone data
        /// </returns>
        public DataSize GetTransferredBytesCount()
        {
            // Any failure reading the counters is reported to the client as null rather than as a
            // fault.
            try
            {
                var data = new DataSize
                {
                    TransferredBytesOfSpaceReservation = SettingsStore.Instance.GetUsage(),
                    BytesReservedForTransfer = (ulong)RateLimiter.Instance.GetNextTick()
                };

                return data;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the space usage.
        /// </summary>
        /// <param name="udid">The udid.</param>
        /// <returns>The used space, then the free space.</returns>
        public DataSize GetSpaceUsage(string udid)
        {
            long totalSize;
            long freeSize;

            bool result = DeviceFileCache.Instance.TryGetSessionSizes(udid, out totalSize, out freeSize);

            // Negative sizes are rejected before the cast to ulong, which would otherwise turn,
            // for example, -1 into 18446744073709551615.
            if (!result || totalSize < 0 || freeSize < 0)
                return null;

            var data = new DataSize
            {
                TransferredBytesOfSpaceReservation = (ulong)(totalSize - freeSize),
                BytesReservedForTransfer = (ulong)freeSize
            };

            return data;
        }

        /// <summary>
        /// Gets the usb stick size.
        /// </summary>
        /// <param name="udid">The udid.</param>
        /// <returns></returns>
        public long GetUsbStickSize(string udid)
        {
            // This returns the mount progress value for the device, not a byte size computed here.
            return DeviceDataService.Instance.GetMountProgress(udid);
        }

        #endregion

        /// <summary>
        /// Called when a launched session process exited.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OnPhoneExited(object sender, EventArgs e)
        {
            lock (this)
            {
                var proc = sender as Process;
                if (proc == null)
                    return;

                // The entry is removed so a later notice can start a new helper for that session,
                // and the exited process's handle is released.
                m_SessionProcesses.Remove(proc.SessionId);
                proc.Dispose();
            }
        }
    }
}
