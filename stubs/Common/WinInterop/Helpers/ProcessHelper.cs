// Stand-in for the maker's framework: process start and lookup. CreateProcessAsUser stands in for
// the Windows launch with the session user's token: it starts the program in this process's own
// session and returns its id, or -1 when it cannot be started.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Common.WinInterop.Helpers
{
    public static class ProcessHelper
    {
        public static long CreateProcessAsUser(string fileName, string arguments, string workingDirectory, string desktop, int sessionId, uint waitSeconds)
        {
            try
            {
                var startInfo = new ProcessStartInfo(fileName, arguments ?? string.Empty) { UseShellExecute = false };
                if (!string.IsNullOrEmpty(workingDirectory))
                    startInfo.WorkingDirectory = workingDirectory;
                using (var process = Process.Start(startInfo))
                    return process != null ? process.Id : -1;
            }
            catch
            {
                return -1;
            }
        }

        public static bool ProcessExists(string processName, int excludedProcessId = -1)
        {
            return Process.GetProcessesByName(Path.GetFileNameWithoutExtension(processName)).Any(p => p.Id != excludedProcessId);
        }

        public static Process GetProcessByName(string processName)
        {
            return Process.GetProcessesByName(Path.GetFileNameWithoutExtension(processName)).FirstOrDefault();
        }

        public static bool SafeStartProcess(Process process)
        {
            try
            {
                return process.Start();
            }
            catch
            {
                return false;
            }
        }

        public static bool SafeStartBrowserLink(string link)
        {
            return SafeStartProcess(new Process { StartInfo = new ProcessStartInfo(link) { UseShellExecute = true } });
        }
    }
}
