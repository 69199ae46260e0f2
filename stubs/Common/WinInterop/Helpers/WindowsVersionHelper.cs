// Stand-in for the maker's framework: checks of the running Windows version.
namespace Common.WinInterop.Helpers
{
    public static class WindowsVersionHelper
    {
        public static bool IsWin8OrLater()
        {
            return SystemInfo.OsVersion >= OSVersion.Windows8;
        }

        public static bool IsWin8Point1OrLater()
        {
            return SystemInfo.OsVersion >= OSVersion.Windows8_1;
        }
    }
}
