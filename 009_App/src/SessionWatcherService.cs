/*
 * Windows service that opens a set of service hosts on start, logging each open result, closes
 * them on stop and tracks user sessions. Session change notifications are logged and turned into
 * SessionLock, SessionLogoff and SessionLogon events. They also keep a cached active session id up
 * to date. The service subscribes to its own lock and logoff events, so settings and device data
 * are saved whenever a session locks or logs off. One statically created instance is passed to
 * ServiceBase.Run.
 */
using System;
using System.ServiceProcess;

using Common.Core.Logging;
using Common.WinInterop.Win32;
using Common.WinInterop.ManagedProgram;

namespace App {

    public class SessionWatcherService : System.ServiceProcess.ServiceBase {

        private ServiceComponents serviceComponents;
        /// <summary>
        /// -1 means no known session. ActiveSessionId fills it lazily from the console session.
        /// </summary>
        private int activeSessionId;
        private System.ComponentModel.IContainer components;

        public SessionWatcherService() {
            serviceComponents = new ServiceComponents();
            activeSessionId = -1;
            InitializeComponent();
            // These handlers run synchronously inside OnSessionChange, so the save finishes before
            // the notification returns.
            SessionLogoff += HandleSessionLogoff;
            SessionLock += HandleSessionLock;
        }


        /// <summary>
        /// Created at type initialization, so the constructor and InitializeComponent run on first
        /// use of Instance.
        /// </summary>
        private static SessionWatcherService instance = new SessionWatcherService();
        static public SessionWatcherService Instance { get { return instance; } }
        protected override void OnStart(string[] args) {
            Common.WinInterop.ManagedProgram.ProgramBase.Current.Log(StringResources.ReadString(3755));
            // Each Open call's return value is appended to its log message. Hosts are opened in a
            // fixed order, and OnStop repeats that order when closing.
            SettingsStore.Instance.SetLatestVersion(System.Reflection.Assembly.GetExecutingAssembly().GetName().Version);
            Common.WinInterop.ManagedProgram.ProgramBase.Current.Log(StringResources.ReadString(3816) + serviceComponents.OpenLoggingHost());
            Common.WinInterop.ManagedProgram.ProgramBase.Current.Log(StringResources.ReadString(3859) + serviceComponents.OpenErrorReportingHost());
            Common.WinInterop.ManagedProgram.ProgramBase.Current.Log(StringResources.ReadString(3898) + serviceComponents.OpenTrackHost());
            Common.WinInterop.ManagedProgram.ProgramBase.Current.Log(StringResources.ReadString(3955) + serviceComponents.OpenPsDataHost());
            Common.WinInterop.ManagedProgram.ProgramBase.Current.Log(StringResources.ReadString(4000) + serviceComponents.OpenActivationHost());
            Common.WinInterop.ManagedProgram.ProgramBase.Current.Log(StringResources.ReadString(4049) + serviceComponents.OpenDataSizesHost());
            Common.WinInterop.ManagedProgram.ProgramBase.Current.Log(StringResources.ReadString(4090) + serviceComponents.OpenPsSettingsHost());
            Common.WinInterop.ManagedProgram.ProgramBase.Current.Log(StringResources.ReadString(4139) + serviceComponents.OpenUpdateHost());
            Common.WinInterop.ManagedProgram.ProgramBase.Current.Log(StringResources.ReadString(4186) + serviceComponents.OpenLifetimeHost());
            Common.WinInterop.ManagedProgram.ProgramBase.Current.Log(StringResources.ReadString(4227) + serviceComponents.OpenDriveMessagesHost());
            Common.WinInterop.ManagedProgram.ProgramBase.Current.Log(StringResources.ReadString(4282));
        }

        /// <summary>
        /// Saves settings before device data, while OnCleanup saves them in the other order.
        /// </summary>
        void SaveState() {
            SettingsStore.Instance.SaveIfQueued();
            DeviceDataService.Instance.SaveStateIfDirty();
        }

        protected override void OnStop() {
            Common.WinInterop.ManagedProgram.ProgramBase.Current.Log(StringResources.ReadString(4347));
            // Termination is requested before any host is closed, and the lifetime host is closed
            // ninth of the ten.
            LifetimeService2.Instance.RequestTermination(StringResources.ReadString(4406), null);
            serviceComponents.CloseLoggingHost();
            serviceComponents.CloseErrorReportingHost();
            serviceComponents.CloseTrackHost();
            serviceComponents.ClosePsDataHost();
            serviceComponents.CloseActivationHost();
            serviceComponents.CloseDataSizesHost();
            serviceComponents.ClosePsSettingsHost();
            serviceComponents.CloseUpdateHost();
            serviceComponents.CloseLifetimeHost();
            serviceComponents.CloseDriveMessagesHost();
            Common.WinInterop.ManagedProgram.ProgramBase.Current.Log(StringResources.ReadString(4431));
        }

        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            Common.WinInterop.ManagedProgram.ProgramBase.Current.Log(StringResources.ReadString(4494) + changeDescription.Reason + StringResources.ReadString(4593) + changeDescription.SessionId, Common.Core.Logging.LogMessageLevel.Trace);
            switch (changeDescription.Reason) {
                case SessionChangeReason.SessionLock:
                    RaiseSessionLock(changeDescription.SessionId);
                    break;
                case SessionChangeReason.SessionLogoff:
                    // Clears the cache only if the logged-off session is the cached one. A logoff
                    // of another session leaves the cache as it is.
                    if (activeSessionId == changeDescription.SessionId) activeSessionId = -1;
                    RaiseSessionLogoff(changeDescription.SessionId);
                    break;
                case SessionChangeReason.SessionLogon:
                    // The most recent logon wins, even if an earlier session is still active.
                    activeSessionId = changeDescription.SessionId;
                    RaiseSessionLogon(changeDescription.SessionId);
                    break;
            }
        }

        public int ActiveSessionId {
            get {
                if (activeSessionId >= 0) return activeSessionId;
                var sessionId = Common.WinInterop.Win32.NativeCode.WTSGetActiveConsoleSessionId();
                // WTSGetActiveConsoleSessionId returns 0xFFFFFFFF when no session is attached to
                // the console. In that case the cached negative value is returned and nothing is
                // stored, so the next read asks again.
                if (sessionId == System.UInt32.MaxValue) return activeSessionId;
                return activeSessionId = (int)sessionId;
            }
        }

        public event System.Action<int> SessionLogon;

        void RaiseSessionLogon(int sessionId)
        {
            // The delegate is copied to a local, so a handler removed on another thread between
            // the null check and the call cannot cause a null reference.
            var handler = SessionLogon;
            if (handler != null) handler(sessionId);
        }

        public event System.Action<int> SessionLogoff;

        void RaiseSessionLogoff(int sessionId)
        {
            var handler = SessionLogoff;
            if (handler != null) handler(sessionId);
        }

        public event System.Action<int> SessionLock;

        void RaiseSessionLock(int sessionId)
        {
            var handler = SessionLock;
            if (handler != null) handler(sessionId);
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets CanHandleSessionChangeEvent, without which OnSessionChange is not called. Also sets
        /// the service name from the same resource as ServiceProgram.ServiceName.
        /// </summary>
        void InitializeComponent() {
            this.CanHandleSessionChangeEvent = true;
            this.ServiceName = StringResources.ReadString(4622);
        }

        void HandleSessionLogoff(int sessionId) {
            SaveState();
        }

        void HandleSessionLock(int sessionId) {
            SaveState();
        }

    }
}
