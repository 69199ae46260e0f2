/*
 * Sets up a file logger, then reads the command line to decide what the helper does. For "/m
 * <udid>", it first tries to connect to the device service. If that works and the main process is
 * not running, it starts PhoneStick.exe and exits. Otherwise it shows the mount-point selection
 * window for that device.
 */
using System;
using System.Windows;
using Common.WinInterop.Helpers;
using Common.Core.Logging;
using MelreDex.Data;
using MelreDex.Mount.Service;
using ActivationClient;
using Support;

namespace PhoneStickAutoPlay {
    public sealed partial class App : Application {
        public App() {
        }

        public static App CurrentApp { get { return Current as App; } }

        protected override void OnStartup(StartupEventArgs e) {
            base.OnStartup(e);

            Common.Core.Logging.Logger.CurrentLogger = new FileLogger("autoplay");

            // Only the exact form "/m <udid>" is handled. Anything else shuts the helper down at
            // once.
            if (e.Args.Length == 2) {
                // ToLower makes the switch case-insensitive, so "/M" matches too.
                if (e.Args[0].ToLower() == "/m") {
                    string udid = e.Args[1];
                    // If Connect fails, this branch is skipped and the selector window still
                    // opens.
                    if (ServiceUsbDeviceManager.Current.Connect() && !ProcessHelper.ProcessExists(ComponentNames.MainProcessName, -1)) {
                        ProcessHelper.SafeStartProcess(new System.Diagnostics.Process() { StartInfo = new System.Diagnostics.ProcessStartInfo(PathResolver.GetFullPath("PhoneStick.exe")) });
                        Current.Shutdown();
                        // Shutdown only queues the exit, so this return is what stops the selector
                        // window from being created.
                        return;
                    }

                    var mountSelector = new SelectMountPointAdvanced(udid);
                    mountSelector.Show();
                }
                else {
                    Current.Shutdown();
                }
            }
            else {
                Current.Shutdown();
            }
        }
    }
}
