namespace App
{
    using System;

    /// <summary>
    /// Profiles listed in Policy are denied; every other profile, including an unlisted one, is
    /// allowed.
    /// </summary>
    internal static class FeatureGate
    {
        public static bool IsAllowed
        {
            get
            {
                return !Policy.Instance.Contains(SettingsStore.Instance.GetProfileName());
            }
        }

        public static long ResolveFlags(string value)
        {
            string profileName = SettingsStore.Instance.GetProfileName();

            if (profileName == Policy.LegacyProfile)
            {
                // The legacy profile gets its own larger value only when the path check passes;
                // failing devices share the common default.
                return PathChecker.Matches(value) ? 0x45F00000L : 0x40000000L;
            }

            return PathChecker.Matches(value) ? 0x80000000L : 0x40000000L;
        }
    }
}
