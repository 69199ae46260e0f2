namespace DriversInstaller
{
    /// <summary>
    /// Outcome of a driver installation run: either successful or failed.
    /// </summary>
    public enum DriversInstallationProcessResult
    {
        Successful,
        Failed,
    }
}
