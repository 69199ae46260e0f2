namespace ActivationClient
{
    using System;

    /// <summary>
    /// The product version the licence is issued for: the version of this assembly.
    /// </summary>
    public static class VersionInfo
    {
        public static Version Version
        {
            get { return typeof(VersionInfo).Assembly.GetName().Version; }
        }
    }
}
