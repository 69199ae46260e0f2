namespace MelreDex.Resources
{
	public static class PhoneStickConsts
	{
		/// <summary>
		/// Pack URI of the icon image, a resource inside the PhoneStick assembly.
		/// </summary>
		public const string ApplicationIconRelativeUri = "pack://application:,,,/PhoneStick;component/Images/Icons/PhoneStick.png";

		public const string PhoneStickCommonAppDataGetSupportLink = "http://www.vendor.example/phonestick/support/";
	}
}
