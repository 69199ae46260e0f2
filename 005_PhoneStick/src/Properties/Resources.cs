namespace PhoneStick.Properties
{
	/// <summary>
	/// Resources of the main app that other programs show.
	/// </summary>
	public static class Resources
	{
		public static string PhoneStickIcon
		{
			get { return "pack://application:,,,/PhoneStick;component/Images/Icons/PhoneStick.png"; }
		}
	}
}
