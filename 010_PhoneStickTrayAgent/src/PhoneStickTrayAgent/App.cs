using System.Windows;
using MelreDex.Mount.Service;
using PhoneStickTrayAgent.Presenters;
using PhoneStickTrayAgent.Views;

namespace PhoneStickTrayAgent
{
    /// <summary>
    /// The tray application: a notification-area icon whose menu mirrors TrayPresenterHelper. It
    /// has no window, so it runs until it is shut down explicitly.
    /// </summary>
    public class App : Application
    {
        private TrayIcon trayIcon;

        public App()
        {
            CurrentApp = this;
        }

        /// <summary>
        /// The presenters marshal every menu change through this application's dispatcher.
        /// </summary>
        public static App CurrentApp { get; private set; }

        public void InitializeComponent()
        {
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            trayIcon = new TrayIcon(TrayPresenterHelper.Current);
            // Off the UI thread: Load waits on the service and hands each menu change back
            // through this application's dispatcher.
            ServiceUsbDeviceManager.Current.ExecuteAsync(TrayPresenterHelper.Current.Load);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (trayIcon != null)
                trayIcon.Dispose();
            base.OnExit(e);
        }
    }
}
