namespace DriversInstaller
{
    /// <summary>
    /// Stages of the installer, from not yet started through to done.
    /// </summary>
    internal enum InstallerStates
    {
        NotStartedYet,
        DownloadingDrivers,
        InstallingDrivers,
        Done,
    }
}
