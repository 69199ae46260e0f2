namespace PhoneStick
{
	public static class AssemblyPhoneStickConsts
	{
		/// <summary>The main app's process name.</summary>
		public const string PhoneStick = "PhoneStick";
	}
}
