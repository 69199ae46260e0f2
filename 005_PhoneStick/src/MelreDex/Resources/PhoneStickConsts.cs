namespace MelreDex.Resources
{
	public static class PhoneStickConsts
	{
		public const string ApplicationIconRelativeUri = "pack://application:,,,/PhoneStick;component/Images/Icons/PhoneStick.ico";

		public const string PhoneStickCommonAppDataGetSupportLink = "http://www.vendor.example/phonestick/support/";
	}
}
