using System;
using System.Windows;
using Common.WinInterop.Helpers;
using Common.Core.Logging;
using MelreDex.Data;
using Support;

namespace PhoneStickAutoPlay {
    public sealed partial class App : Application {
        public App() {
        }

        public static App CurrentApp { get { return Current as App; } }

        protected override void OnStartup(StartupEventArgs e) {
            base.OnStartup(e);

            Common.Core.Logging.Logger.CurrentLogger = new LogWriter("autoplay");

            // Only the exact form "/m <udid>" is handled. Any other argument count shuts the
            // helper down at once.
            if (e.Args.Length == 2) {
                // The switch is compared case-insensitively, so "/M" works too.
                if (e.Args[0].ToLower() == "/m") {
                    string udid = e.Args[1];
                    // If the main application can be started and isn't running yet, it is launched
                    // and the helper is asked to shut down.
                    if (DeviceService.Checks.IsAvailable() && !DeviceService.Checks.IsMainAppRunning()) {
                        ProcessHelper.SafeStartProcess(new System.Diagnostics.Process() { StartInfo = new System.Diagnostics.ProcessStartInfo(PathHelper.GetAppFilePath("PhoneStick.exe")) });
                        Current.Shutdown();
                    }

                    var mountSelector = new SelectMountPointAdvanced(udid);
                    mountSelector.Show();
                }
            }
            else {
                Current.Shutdown();
            }
        }
    }
}
