/*
 * Entry point of the limitation popup process, which runs as a single-instance program over a WCF
 * endpoint with file logging. Main initializes Bootstrap, configures this Program and passes the
 * arguments to Run from SingleInstanceProgramBase, which calls RunFirstInstance or
 * RunSecondInstance. The first instance builds the WPF App and blocks in its message loop, while a
 * second instance returns success at once without showing anything. The identifiers used to find
 * other instances are fixed, and their setters throw.
 */
namespace CyvoMex
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using Common.WinInterop.SingleInstance;
    using Common.Core.Logging;
    using Common.Core;
    using Common.Core.Helpers;
    using Common.Core.Exceptions;
    using Common.Core.WCFHelpers;
    using Common.WinInterop.ManagedProgram;
    using Common.WinInterop;
    using System.Windows.Forms;
    using Common.WinInterop.Helpers;
    using Support;

    public sealed class Program : SingleInstanceProgramBase
    {
        /// <summary>
        /// WPF requires a single-threaded apartment on the thread that creates its windows.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            Bootstrap.Initialize();
            var programToRun = new Program()
            {
                ImplementationUsed = SingleInstanceProgramBase.SingleInstanceImplementation.WcfEndpoint,
                CurrentLogger = new FileLogger("BriviLin Limitation")
            };

            return programToRun.Run(args);
        }

        public override string ProgramId
        {
            get
            {
                return "BriviLin Limitation";
            }

            set
            {
                throw new NotSupportedException("programAndSharedMemoryId of this brivilin program is implicit and defined by BriviLin Core framework");
            }
        }

        public override string OtherProcessesExecutionLockingSemaphoreName
        {
            get
            {
                // The Global\ prefix puts the semaphore in the kernel's global namespace, so
                // processes in other sessions see the same semaphore.
                return @"Global\semaphore_for_BriviLin Limitation";
            }

            set
            {
                throw new NotSupportedException("otherProcessesExecutionLockingSemaphoreName is generated implicitly and can't be set by calling code");
            }
        }

        public override string ForceFirstInstanceCommandLineArgument
        {
            get
            {
                return "/forcefirstinstance";
            }
        }

        public override int RunFirstInstance(List<string> argsList)
        {
            App app = new App();
            app.InitializeComponent();
            // Blocks until the application shuts down; after that the exit code is a plain
            // success.
            app.Run(); 

            return GetStandardSuccessExitCode();
        }

        public override int RunSecondInstance(List<string> argsList)
        {
            // A second launch does nothing of its own and exits with success.
            return GetStandardSuccessExitCode();
        }

        public override void OnExternalArgumentsArrived(string[] args)
        {
        }

        public override WCFUriBase GetSingleInstanceWcfUri(int processId)
        {
            // Each process gets its own WCF endpoint address, derived from its process id.
            return SingleInstanceWcfUri.CreateWCFInstanceForLimitationPopup(processId.ToString());
        }

        public override bool OnUnhandledException(Exception ex)
        {
            // Ignored exceptions return false. Otherwise, when a crash file exists, the crash
            // reporter starts with it and the result is true only if it failed to start.
            // Without a file the result is true.
            if (!ExceptionReporter.IsClosedByUnhandledException(ex))
            {
                string possibleProblemSteps = ExceptionReporter.GetExceptionDetails(ex, true);
                if (possibleProblemSteps != null)
                {
                    // The crash file path is quoted in the -errorfile argument so that a path
                    // containing spaces stays a single argument.
                    bool openingProblemResult = ProcessHelper.SafeStartProcess(new Process
                    {
                        StartInfo = new ProcessStartInfo(PathResolver.GetFullPath("PhoneStickCrashReporter.exe"), string.Format("-errorfile \"{0}\"", possibleProblemSteps))
                    });

                    return !openingProblemResult;
                }

                return true;
            }

            return false;
        }
    }
}
