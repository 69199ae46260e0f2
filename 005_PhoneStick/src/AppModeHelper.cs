namespace PhoneStick
{
	/// <summary>
	/// Where this edition of the app sends the user to buy a licence.
	/// </summary>
	public sealed class AppModeHelper
	{
		private static readonly AppModeHelper current = new AppModeHelper();

		public static AppModeHelper Current
		{
			get { return current; }
		}

		public string BuyLink
		{
			get { return "http://www.vendor.example/services/Orders/Finalize/117140"; }
		}
	}
}
