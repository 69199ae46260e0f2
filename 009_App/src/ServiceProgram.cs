/*
 * Entry point for a program that runs either as a Windows service or from the command line. Main
 * sets the license context, builds a numbered log file logger and hands control to the base class
 * Run. Run then calls RunService or RunInInteractiveMode. Both paths, and unhandled exceptions,
 * first run OnCleanup, so mounts are removed and pending data and settings are saved.
 */
using System;
using System.Collections.Generic;
using Common.Core.Logging;
using Common.WinInterop.WindowsService;
using System.ServiceProcess;
using System.IO;
using Common.WinInterop.Logging;
using Common.WinInterop.ManagedProgram;
using Common.WinInterop.Helpers;
using System.Text.RegularExpressions;

namespace App {
    public class ServiceProgram : Common.WinInterop.WindowsService.ServiceProgramBase {

        public ServiceProgram() {}

        static public int Main(string[] args) {
            Common.Licensing.LicenseContext.Instance = ActivationClient.LicenseService.Instance;
            // CurrentLogger may be null here, since CreateLogger returns null on any failure.
            return new ServiceProgram() { CurrentLogger = CreateLogger() }.Run(args);
        }

        /// <summary>
        /// Picks the next log file number from the existing numbered files, deletes older ones and
        /// opens a new file. Example: with files numbered 1 to 7, maxNumber is 7, files 1 to 3 are
        /// deleted, 4 to 7 stay and the new file gets number 8. With no files it gets 1.
        /// </summary>
        static private Common.Core.Logging.ILogger CreateLogger() {
            try {
                var logDirectory = DirectoryHelper.GetDirectory(StringResources.ReadString(4663), true);
                if (logDirectory == null) return null;
                long maxNumber = 0;
                try {
                    var files = Directory.GetFiles(logDirectory.FullName, StringResources.ReadString(4672));
                    var filesByNumber = new Dictionary<long, string>(files.Length);
                    var pattern = new Regex(StringResources.ReadString(4689), RegexOptions.IgnoreCase);
                    for (int i = 0; i < files.Length; i++) {
                        var file = files[i];
                        var match = pattern.Match(file);
                        // Names that do not match, or whose first group does not parse as a long,
                        // are skipped.
                        if (!match.Success) continue;
                        try {
                            var number = long.Parse(match.Groups[1].Value);
                            filesByNumber[number] = file;
                            if (number > maxNumber) maxNumber = number;
                        } catch {
                        }
                    }
                    foreach (var entry in filesByNumber) {
                        // Keeps the four highest numbers. Deletion errors are ignored, so one
                        // locked file does not stop the rest.
                        if (entry.Key > maxNumber - 4) continue;
                        try {
                            File.Delete(entry.Value);
                        } catch {
                        }
                    }
                } catch {
                }
                // A failure in listing or cleanup leaves maxNumber at the largest number found
                // before it, and that value picks the new file number.
                var logger = new DispatchedFileLogger(Path.Combine(logDirectory.FullName, string.Format(StringResources.ReadString(4720), maxNumber + 1)));
                logger.Open();
                return logger;
            } catch {
                return null;
            }
        }

        public override string ServiceName { get { return StringResources.ReadString(4622); } }
        public override string Description { get { return StringResources.ReadString(4741); } }
        public override ServiceStartType StartType { get { return ServiceStartType.Automatic; } }
        

        public override int RunInInteractiveMode(System.Collections.Generic.List<string> argsList) {
            // Only a single argument is treated as a command. Any other count skips cleanup and
            // returns the standard success code.
            if (argsList.Count == 1) {
                OnCleanup();
                var command = argsList[0];
                if (command == StringResources.ReadString(4836)) {
                    string[] processNames = { StringResources.ReadString(4920), StringResources.ReadString(4957), StringResources.ReadString(5004), StringResources.ReadString(5055), StringResources.ReadString(5076) };
                    // Returns 2 as soon as any process with one of the five names is running.
                    for (int i = 0; i < processNames.Length; i++) if (System.Diagnostics.Process.GetProcessesByName(processNames[i]).Length > 0) return 2;
                } else if (command == StringResources.ReadString(4881)) {
                    try {
                        string[] processNames = { StringResources.ReadString(4920), StringResources.ReadString(4957), StringResources.ReadString(5004), StringResources.ReadString(5055), StringResources.ReadString(5076) };
                        var processes = new List<System.Diagnostics.Process>();
                        // All matching processes are gathered first, then each is killed. A
                        // process that cannot be killed is skipped.
                        for (int i = 0; i < processNames.Length; i++) processes.AddRange(System.Diagnostics.Process.GetProcessesByName(processNames[i]));
                        for (int i = 0; i < processes.Count; i++) {
                            try {
                                processes[i].Kill();
                            } catch {
                            }
                        }
                    } catch {
                    }
                }
            }
            return this.GetStandardSuccessExitCode();
        }

        public override int RunService(System.Collections.Generic.List<string> argsList) {
            OnCleanup();
            // ServiceBase.Run blocks until the service stops, so the success code is returned only
            // after shutdown.
            System.ServiceProcess.ServiceBase.Run(App.SessionWatcherService.Instance);
            return this.GetStandardSuccessExitCode();
        }

        public override bool OnUnhandledException(Exception ex) {
            OnCleanup();
            // Returns true only when WriteExceptionDetailsFile returns null.
            return ExceptionReporter.Instance.WriteExceptionDetailsFile(ex, false) == null;
        }

        /// <summary>
        /// Mounts are removed before data is saved. The logger stays open: this also runs before the
        /// service starts, and the running service keeps logging.
        /// </summary>
        protected override void OnCleanup() {
            base.OnCleanup();
            MountRegistry.Instance.TryRemoveAllMounts();
            DeviceDataService.Instance.SaveStateIfDirty();
            SettingsStore.Instance.SaveIfQueued();
        }
    }
}
