// Stand-in for the maker's framework: checks of the running Windows version.
using System;

namespace Common.WinInterop.Helpers
{
    public static class WindowsVersionHelper
    {
        public static bool IsWin8OrLater()
        {
            return IsAtLeast(6, 2);
        }

        public static bool IsWin8Point1OrLater()
        {
            return IsAtLeast(6, 3);
        }

        private static bool IsAtLeast(int major, int minor)
        {
            var os = Environment.OSVersion;
            return os.Platform == PlatformID.Win32NT && os.Version >= new Version(major, minor);
        }
    }
}
