using System;
using System.Diagnostics;
using System.IO;
using PhoneStickTrayAgent;
using PhoneStickTrayAgent.Presenters;
using Xunit;

namespace PhoneStick.Tests
{
    public class TrayAgentTests
    {
        [Fact]
        public void UnhandledExceptionStartsTheCrashReporterWithItsErrorFile()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            string reporter = Path.Combine(dir, "PhoneStickCrashReporter.exe");
            string argsFile = Path.Combine(dir, "crashreporter-args.txt");
            File.WriteAllText(reporter, "#!/bin/sh\nprintf '%s\\n' \"$@\" > \"" + argsFile + "\"\n");
            Process.Start("chmod", "+x \"" + reporter + "\"").WaitForExit();
            try
            {
                var ex = new InvalidOperationException("tray failed");

                Assert.False(new Program().OnUnhandledException(ex));

                // The reporter runs as its own process, so poll for up to 50 × 100 ms = 5 s.
                for (int i = 0; i < 50 && !File.Exists(argsFile); i++)
                    System.Threading.Thread.Sleep(100);
                string[] args = File.ReadAllLines(argsFile);
                Assert.Equal("-errorfile", args[0]);
                Assert.Contains("tray failed", File.ReadAllText(args[1]));

                // The same exception reaching the program again is passed on, not reported twice.
                File.Delete(argsFile);
                // A new Program still skips the repeat, so the check holds across instances.
                Assert.False(new Program().OnUnhandledException(ex));
                // Allow time for a reporter that might have started to write its file.
                System.Threading.Thread.Sleep(300);
                Assert.False(File.Exists(argsFile));
            }
            finally
            {
                File.Delete(reporter);
                File.Delete(argsFile);
            }
        }

        [Fact]
        public void EveryMenuListChangeRaisesDeviceStatusChanged()
        {
            var presenter = new ContextMenuItemColletionPresenter();
            int raised = 0;
            presenter.DeviceStatusChanged += () => raised++;

            presenter.ContextMenuItemColletion.Add(new NoDeviceMenuItemPresenter());
            presenter.ContextMenuItemColletion.RemoveAll(item => item is NoDeviceMenuItemPresenter);

            // The Add and the one-item RemoveAll each raise the event once.
            Assert.Equal(2, raised);
        }
    }
}
