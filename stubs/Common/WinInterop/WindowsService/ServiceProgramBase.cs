// Stand-in for the maker's framework: the entry class of a Windows service program. "/install" and
// "/uninstall" register or remove the service with the Windows service manager (sc.exe); any other
// arguments, or a start from a console without arguments, run it in interactive mode; otherwise it
// runs as a service. OnCleanup runs when either mode ends.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Common.WinInterop.ManagedProgram;

namespace Common.WinInterop.WindowsService
{
    public abstract class ServiceProgramBase : ProgramBase
    {
        public const string InstallArgument = "/install";
        public const string UninstallArgument = "/uninstall";

        public abstract string ServiceName { get; }
        public abstract string Description { get; }
        public abstract ServiceStartType StartType { get; }

        public abstract int RunInInteractiveMode(List<string> argsList);

        public abstract int RunService(List<string> argsList);

        public override int RunInstance(List<string> argsList)
        {
            if (argsList.Count == 1 && argsList[0] == InstallArgument)
                return Install();
            if (argsList.Count == 1 && argsList[0] == UninstallArgument)
                return RunServiceManager("delete \"" + ServiceName + "\"");
            int exitCode = argsList.Count > 0 || Environment.UserInteractive ? RunInInteractiveMode(argsList) : RunService(argsList);
            OnCleanup();
            return exitCode;
        }

        private int Install()
        {
            string start = StartType == ServiceStartType.Automatic ? "auto" : StartType == ServiceStartType.Manual ? "demand" : "disabled";
            string exe = Process.GetCurrentProcess().MainModule.FileName;
            int result = RunServiceManager(string.Format("create \"{0}\" binPath= \"{1}\" start= {2}", ServiceName, exe, start));
            if (result != GetStandardSuccessExitCode())
                return result;
            return RunServiceManager(string.Format("description \"{0}\" \"{1}\"", ServiceName, Description));
        }

        /// <summary>Runs sc.exe with the arguments; its exit code, or the error code when it cannot run.</summary>
        private int RunServiceManager(string arguments)
        {
            try
            {
                using (var process = Process.Start(new ProcessStartInfo("sc.exe", arguments) { UseShellExecute = false, CreateNoWindow = true }))
                {
                    process.WaitForExit();
                    return process.ExitCode;
                }
            }
            catch (Exception ex)
            {
                Log(ex.ToString());
                return GetStandardErrorExitCode();
            }
        }
    }
}
