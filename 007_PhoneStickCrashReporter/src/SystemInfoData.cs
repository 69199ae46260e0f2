using System;

namespace PhoneStickCrashReporter
{
    /// <summary>
    /// Facts about this machine that go into the report.
    /// </summary>
    public sealed class SystemInfoData
    {
        public static readonly SystemInfoData Current = new SystemInfoData();

        public string OsVersion
        {
            get { return Environment.OSVersion.VersionString; }
        }
    }
}
