using System;
using System.Collections.Generic;
using Common.Core.Logging;
using Common.Core.WCFHelpers;
using Common.WinInterop.SingleInstance;

namespace PhoneStickCrashReporter
{
    public sealed class Program : SingleInstanceProgramBase
    {
        /// <summary>
        /// WPF requires the UI thread to be single-threaded apartment.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            var programToRun = new Program()
            {
                ImplementationUsed = SingleInstanceProgramBase.SingleInstanceImplementation.WcfEndpoint,
                CurrentLogger = new FileLogger("PhoneStickCrashReporter")
            };

            return programToRun.Run(args);
        }

        /// <summary>
        /// Fixed, because it also names this program's single-instance WCF endpoint below.
        /// </summary>
        public override string ProgramId
        {
            get { return "PhoneStickCrashReporter"; }
            set { throw new NotSupportedException("ProgramId is fixed"); }
        }

        /// <summary>
        /// The Global\ prefix puts the semaphore in the machine-wide namespace, shared by all
        /// sessions instead of only the current one.
        /// </summary>
        public override string OtherProcessesExecutionLockingSemaphoreName
        {
            get { return @"Global\semaphore_for_PhoneStickCrashReporter"; }
            set { throw new NotSupportedException("OtherProcessesExecutionLockingSemaphoreName is fixed"); }
        }

        public override int RunFirstInstance(List<string> argsList)
        {
            App app = new App();
            app.InitializeComponent();
            // Run blocks until the application shuts down. The exit code is success however the
            // window was closed.
            app.Run();

            return GetStandardSuccessExitCode();
        }

        /// <summary>
        /// The arguments went to the first instance, which adds them to its window.
        /// </summary>
        public override int RunSecondInstance(List<string> argsList)
        {
            return GetStandardSuccessExitCode();
        }

        public override void OnExternalArgumentsArrived(string[] args)
        {
            CommandLineArgsProcessor.ProcessArgs(args);
        }

        public override WCFUriBase GetSingleInstanceWcfUri(int processId)
        {
            // Built from the program id and the process id, so each running process gets its own
            // endpoint URI.
            return SingleInstanceWcfUri.Create(ProgramId, processId.ToString());
        }
    }
}
