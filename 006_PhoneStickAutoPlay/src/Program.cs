/*
 * Entry point of the helper. Main initialises the bootstrap, gives the program a file logger and
 * hands the arguments to the base Run. RunInstance builds the WPF App and blocks in app.Run until
 * the application shuts down. It then returns the standard success code. OnUnhandledException
 * decides what happens when a crash gets as far as this handler.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Common.WinInterop.Helpers;
using Common.WinInterop.ManagedProgram;
using Common.Core.Logging;
using Support;

namespace PhoneStickAutoPlay {
    public sealed class Program : ProgramBase {
        public Program() {
        }

        [STAThread]
        public static int Main(string[] args) {
            Bootstrap.Initialize();

            Program program = new Program() {
                CurrentLogger = new FileLogger("autoplay")
            };

            return program.Run(args);
        }

        public override int RunInstance(List<string> argsList) {
            App app = new App();
            app.InitializeComponent();
            // This call blocks until Application.Shutdown, so the exit code below is returned only
            // after the UI has ended.
            app.Run();

            return GetStandardSuccessExitCode();
        }

        public override bool OnUnhandledException(Exception ex) {
            // An exception that the reporter flags as closed-by-unhandled-exception returns false
            // straight away, with no report.
            if (!ExceptionReporter.IsClosedByUnhandledException(ex)) {
                string reportFileName = ExceptionReporter.GetExceptionDetails(ex, true);

                if (reportFileName != null) {
                    // With a report at C:\r.txt the arguments become -errorfile "C:\r.txt". The
                    // quotes keep a path with spaces as one argument.
                    const string SEND_REPORT_FORMAT = "-errorfile \"{0}\"";

                    bool result = ProcessHelper.SafeStartProcess(new System.Diagnostics.Process() { StartInfo = new System.Diagnostics.ProcessStartInfo(PathResolver.GetFullPath("PhoneStickCrashReporter.exe"), string.Format(SEND_REPORT_FORMAT, reportFileName)) });
                    // Returns true only when the crash reporter could not be started.
                    return !result;
                }
                else {
                    // No report file was produced, so true is returned.
                    return true;
                }
            }
            else {
                return false;
            }
        }
    }
}
