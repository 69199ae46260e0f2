// Stand-in for the maker's single-workspace mechanism: each instance of a program keeps a named event;
// a newly started instance signals the events of the older instances of the same program, which then
// raise OnOperationWorkspaceAcquiredInstance (and usually shut down).
using System;
using System.Diagnostics;
using System.Threading;

namespace Common.Core
{
    public class ShellActivation
    {
        private readonly EventWaitHandle acquired;
        private Action<string[]> workspaceAcquired;

        internal ShellActivation()
        {
            try
            {
                var self = Process.GetCurrentProcess();
                acquired = new EventWaitHandle(false, EventResetMode.AutoReset, EventName(self.Id));
                foreach (var other in Process.GetProcessesByName(self.ProcessName))
                {
                    if (other.Id == self.Id)
                        continue;
                    EventWaitHandle handle;
                    if (EventWaitHandle.TryOpenExisting(EventName(other.Id), out handle))
                    {
                        handle.Set();
                        handle.Dispose();
                    }
                }
                new Thread(WaitForNewerInstance) { IsBackground = true }.Start();
            }
            catch (Exception)
            {
                acquired = null;
            }
        }

        private static string EventName(int processId)
        {
            return "PhoneStick.OperationWorkspace." + processId;
        }

        /// <summary>True when this instance takes part in the workspace.</summary>
        public bool IsInsideOperationWorkspace
        {
            get { return acquired != null; }
        }

        /// <summary>Raised on a pool thread when a newer instance of this program has started.</summary>
        public event Action<string[]> OnOperationWorkspaceAcquiredInstance
        {
            add { workspaceAcquired += value; }
            remove { workspaceAcquired -= value; }
        }

        private void WaitForNewerInstance()
        {
            while (acquired.WaitOne())
            {
                var handler = workspaceAcquired;
                if (handler != null)
                    handler(new string[0]);
            }
        }
    }
}
