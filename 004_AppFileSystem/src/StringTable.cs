namespace App.FileSystem
{
    /// <summary>
    /// The string table of this assembly, read through the packed-table reader linked in from
    /// 009 (StringResources, PayloadReader). Get and GetString are the two names its callers use.
    /// </summary>
    internal static class StringTable
    {
        internal static string Get(int offset)
        {
            return StringResources.ReadString(offset);
        }

        internal static string GetString(int offset)
        {
            return StringResources.ReadString(offset);
        }
    }
}
