using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using MelreDex.WCFServices.LifetimeService;
using System.ServiceProcess;

namespace App
{
    /// <summary>
    /// Implements the lifetime service, notifying the subscribers when worker processes need to start or stop.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class LifetimeService2 : ILifetimeService
    {
        /// <summary>
        /// The subscribers.
        /// </summary>
        Dictionary<string, ILifetimeEventsSubscriber> subscribers = new Dictionary<string, ILifetimeEventsSubscriber>();

        /// <summary>
        /// Singleton instance.
        /// </summary>
        static LifetimeService2 instance = new LifetimeService2();

        /// <summary>
        /// Singleton instance.
        /// </summary>
        /// <value>The instance.</value>
        public static LifetimeService2 Instance
        {
            // The static initializer creates the instance once per AppDomain, before its first
            // use.
            get
            {
                return LifetimeService2.instance;
            }
        }

        #region ILifetimeService Members

        /// <summary>
        /// Subscribes to the Lifetime events of the current process.
        /// </summary>
        /// <returns>True if the operation had a sucessful run.</returns>
        public bool SubscribeToLifetimeEvents(string subscriberId)
        {
            bool res;
            ILifetimeEventsSubscriber subscriber;
            lock (this)
            {
                try
                {
                    // detect the call back channel
                    subscriber = OperationContext.Current.GetCallbackChannel<ILifetimeEventsSubscriber>();
                    // Using the indexer means re-subscribing with the same id replaces the earlier
                    // channel.
                    subscribers[subscriberId] = subscriber;
                    res = true;
                }
                catch (Exception)
                {
                    // This fails outside a WCF call, where OperationContext.Current is null. That
                    // is reported as false.
                    res = false;
                }
            }
            return res;
        }

        /// <summary>
        /// Called from the client if it's opting out from registering to lifetime events,
        /// e.g having subscribed by mistake
        /// </summary>
        public void UnsubscribeFromLifetimeEvents(string subscriberId)
        {
            lock (this)
            {
                // Removing an unknown id is a no-op.
                subscribers.Remove(subscriberId);
            }
        }

        #endregion

        /// <summary>
        /// Notifies the subscribers that the process needs to stop.
        /// </summary>
        /// <param name="workerProcess">The worker process.</param>
        /// <param name="workerParams">The worker params.</param>
        public void RequestTermination(string workerProcess = "AllProcesses", string[] workerParams = null)
        {
            // With the defaults, subscribers get the name "AllProcesses" and null parameters. It
            // is up to them to read that as every worker.
            NotifyEndProcessRequired(workerProcess, workerParams);
        }

        /// <summary>
        /// Notifies the subscribers that the process needs to start.
        /// </summary>
        /// <param name="workerProcess">The worker process.</param>
        /// <param name="workerParams">The worker params.</param>
        public void RequestStart(string workerProcess, string[] workerParams)
        {
            // Both requests run synchronously under lock(this), so they reach each subscriber one
            // at a time and in call order.
            NotifyStartProcessRequired(workerProcess, workerParams);
        }

        #region Trigger events

        /// <summary>
        /// Notifies the end process required.
        /// </summary>
        /// <param name="workerProcess">The worker process.</param>
        /// <param name="workerParams">The worker params.</param>
        void NotifyEndProcessRequired(string workerProcess, string[] workerParams)
        {
            // we need exclusive access
            lock (this)
            {
                // tunefix: use a local copy of subscriber ids - in case subscribers are added
                // while the events are notified
                List<string> sid = new List<string>(subscribers.Keys);

                // notify all concerned subscribers
                for (int i = 0; i < sid.Count; ++i)
                {
                    try
                    {
                        // A subscriber whose callback throws is removed and gets no later lifetime
                        // requests until it subscribes again.
                        subscribers[sid[i]].OnTerminationRequired(workerProcess, workerParams);
                    }
                    catch
                    {
                        // Removal uses the copied key list, so the dictionary is never changed
                        // while it is being enumerated.
                        subscribers.Remove(sid[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Notifies the start process required.
        /// </summary>
        /// <param name="workerProcess">The worker process.</param>
        /// <param name="workerParams">The worker params.</param>
        void NotifyStartProcessRequired(string workerProcess, string[] workerParams)
        {
            // we need exclusive access
            lock (this)
            {
                // tunefix: use a local copy of subscriber ids - in case subscribers are added
                // while the events are notified
                List<string> sid = new List<string>(subscribers.Keys);

                // notify all concerned subscribers
                for (int i = 0; i < sid.Count; ++i)
                {
                    try
                    {
                        // Calls go out one after another while lock(this) is held. A slow
                        // subscriber delays the others, and it also delays subscribe and
                        // unsubscribe calls.
                        subscribers[sid[i]].OnStartRequired(workerProcess, workerParams);
                    }
                    catch
                    {
                        subscribers.Remove(sid[i]);
                    }
                }
            }
        }

        #endregion
    }
}
