// Stand-in for the maker's framework: where the running program keeps its crash file and log, and its version.
using System;
using System.IO;
using System.Reflection;
using Common.WinInterop.ManagedProgram;

namespace Common.Core
{
    public static class Paths
    {
        public static string CrashLocation
        {
            get { return Path.Combine(DirectoryHelper.RootPath, "crash.txt"); }
        }

        public static string LogLocation
        {
            get { return Path.Combine(DirectoryHelper.RootPath, "log.txt"); }
        }

        public static Version RunningAppVersion
        {
            get { return (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version; }
        }
    }
}
