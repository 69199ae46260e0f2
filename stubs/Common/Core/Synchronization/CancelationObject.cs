// Stand-in for the maker's framework (Common.Core.Synchronization): a cancel request to a worker and the worker's
// signal that it has finished.
using System.Threading;

namespace Common.Core.Synchronization
{
    public class CancelationObject
    {
        private readonly ManualResetEvent finished = new ManualResetEvent(false);
        private volatile bool cancelationRequested;

        public bool IsCancelationRequested
        {
            get { return this.cancelationRequested; }
        }

        public bool IsFinished
        {
            get { return this.finished.WaitOne(0); }
        }

        public void RequestCancelation()
        {
            this.cancelationRequested = true;
        }

        public void SetFinished()
        {
            this.finished.Set();
        }

        public void WaitForFinished()
        {
            this.finished.WaitOne();
        }
    }
}
