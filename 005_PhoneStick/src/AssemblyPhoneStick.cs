namespace PhoneStick
{
	/// <summary>
	/// Names of the app's bindable properties.
	/// </summary>
	public static class AssemblyPhoneStick
	{
		public const string HasAnyDevice = "HasAnyDevice";
	}
}
