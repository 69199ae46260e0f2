namespace DriversInstaller
{
    /// <summary>
    /// This assembly's string table, read through the service's reader (linked in).
    /// </summary>
    internal static class StringTable
    {
        public static string Get(int offset)
        {
            return App.StringResources.ReadString(offset);
        }
    }
}
