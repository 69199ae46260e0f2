namespace NativeInterop
{
    /// <summary>
    /// This assembly's hidden strings, read from its own embedded table through the linked
    /// ActivationClient.StringResources reader.
    /// </summary>
    internal static class ResourceStrings
    {
        internal static string Get(int offset)
        {
            return ActivationClient.StringResources.DecodeString(offset);
        }
    }
}
