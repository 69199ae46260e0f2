// Stand-in for the maker's framework: where the running program keeps its crash file and log, and its version.
using System;
using System.IO;
using System.Reflection;

namespace Common.Core
{
    public static class Paths
    {
        private static string DataLocation
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PhoneStick"); }
        }

        public static string CrashLocation
        {
            get { return Path.Combine(DataLocation, "crash.txt"); }
        }

        public static string LogLocation
        {
            get { return Path.Combine(DataLocation, "log.txt"); }
        }

        public static Version RunningAppVersion
        {
            get { return (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version; }
        }
    }
}
