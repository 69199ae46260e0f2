namespace App
{
    using System.Collections.Generic;

    /// <summary>
    /// The distributor profiles (the Distributor setting) whose installs do not get the transfer
    /// quota of the licence edition but the fixed sizes of FeatureGate.ResolveFlags. The sources
    /// list no such profile, so the set is empty and no profile is the legacy one.
    /// </summary>
    internal sealed class Policy
    {
        public static readonly Policy Instance = new Policy();

        public static readonly string LegacyProfile = null;

        private readonly HashSet<string> profiles = new HashSet<string>();

        public bool Contains(string profileName)
        {
            return profileName != null && profiles.Contains(profileName);
        }
    }
}
