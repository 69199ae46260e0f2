namespace PhoneStick
{
	/// <summary>
	/// The string table of this assembly, read through the packed-table reader linked in from 009
	/// (StringResources, PayloadReader).
	/// </summary>
	internal static class StringTable
	{
		internal static string Get(int offset)
		{
			return global::App.StringResources.ReadString(offset);
		}
	}
}
