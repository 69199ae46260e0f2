using System;
using System.Threading;

namespace App
{
    /// <summary>
    /// A named handle around a signal event.
    /// </summary>
    public class SignalHandle : IDisposable
    {
        /// <summary>
        /// The name of the handle.
        /// </summary>
        string name;

        /// <summary>
        /// The event that is set when the handle is signaled.
        /// </summary>
        ManualResetEvent signalEvent = new ManualResetEvent(false);

        /// <summary>
        /// The signaled flag.
        /// </summary>
        bool isSignaled;

        /// <summary>
        /// Initializes a new instance of the <see cref="SignalHandle"/> class.
        /// </summary>
        /// <param name="name">The name of the handle.</param>
        public SignalHandle(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Gets the name of the handle.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                return this.name;
            }
        }

        /// <summary>
        /// Gets the event that is set when the handle is signaled.
        /// </summary>
        /// <value>The signal event.</value>
        public ManualResetEvent SignalEvent
        {
            get
            {
                return this.signalEvent;
            }
        }

        /// <summary>
        /// Gets the signaled flag.
        /// </summary>
        /// <value>The signaled flag.</value>
        public bool IsSignaled
        {
            get
            {
                return this.isSignaled;
            }
        }

        /// <summary>
        /// Signals this instance.
        /// </summary>
        public void Signal()
        {
            // The flag is set before the event, so a thread woken by the event already sees
            // IsSignaled as true. Nothing here resets either one.
            this.isSignaled = true;
            this.signalEvent.Set();
        }

        #region IDisposable Members

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            // After Close, SignalEvent still returns the closed event, and Signal or any wait on
            // it throws ObjectDisposedException.
            this.signalEvent.Close();
        }

        #endregion
    }
}
