// Stand-in for the maker's framework: the version of the running Windows.
using System;

namespace Common.WinInterop.Helpers
{
    public static class SystemInfo
    {
        public static OSVersion OsVersion
        {
            get
            {
                var os = Environment.OSVersion;
                if (os.Platform != PlatformID.Win32NT)
                    return OSVersion.Unknown;
                var version = os.Version;
                if (version.Major >= 10)
                    return OSVersion.Windows10;
                if (version.Major < 6)
                    return version.Major == 5 ? OSVersion.WindowsXP : OSVersion.Unknown;
                switch (version.Minor)
                {
                    case 0: return OSVersion.WindowsVista;
                    case 1: return OSVersion.Windows7;
                    case 2: return OSVersion.Windows8;
                    default: return OSVersion.Windows8_1;
                }
            }
        }
    }
}
