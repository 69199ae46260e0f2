namespace App
{
    /// <summary>
    /// Tells whether a licence edition gets the larger transfer quota: any edition a licence names
    /// does; no licence (an empty edition) does not.
    /// </summary>
    internal static class PathChecker
    {
        public static bool Matches(string edition)
        {
            return !string.IsNullOrEmpty(edition);
        }
    }
}
