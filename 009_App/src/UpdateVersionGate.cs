namespace App
{
    using System;

    /// <summary>
    /// The versions the update check compares: the running service's version, and the version of
    /// the last update package made ready to install.
    /// </summary>
    public class UpdateVersionGate
    {
        public static Version ServiceVersion
        {
            get { return typeof(UpdateVersionGate).Assembly.GetName().Version; }
        }

        public static Version CurrentVersion
        {
            get { return ServiceVersion; }
        }

        public Version LastInstalledUpdateVersion { get; private set; }

        public void SaveLastInstalledUpdateVersion(Version version)
        {
            LastInstalledUpdateVersion = version;
        }
    }
}
