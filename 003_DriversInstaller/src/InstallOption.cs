namespace DriversInstaller
{
    /// <summary>
    /// None starts nothing; Download runs the downloaded setup; Advanced unpacks the package and
    /// installs its driver packages one by one.
    /// </summary>
    public enum InstallOption
    {
        None,
        Download,
        Advanced,
    }
}
