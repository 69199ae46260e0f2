using System;

namespace DriversInstaller
{
    /// <summary>
    /// What the downloader, the installer and their manager share: names, cache paths and the
    /// chosen install option.
    /// </summary>
    internal sealed class CommonData
    {
        public DriverInstallationErrors ErrorsHolder { get; set; }

        public string CompanyName { get; set; }

        public string ProductName { get; set; }

        public string DriversInstallCacheDir { get; set; }

        public string TempDriverName { get; set; }

        public string LoadedDriverName { get; set; }

        public InstallOption InstallOption { get; set; }

        public bool VistaOrLater
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6; }
        }
    }
}
