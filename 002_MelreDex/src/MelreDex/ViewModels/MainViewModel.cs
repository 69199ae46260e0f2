namespace MelreDex.ViewModels
{
	/// <summary>
	/// Texts the app offers the user to share.
	/// </summary>
	public static class MainViewModel
	{
		public static string tweetText = "I use PhoneStick to open my iPhone as a drive on my PC: http://www.vendor.example/apps/phonestick";
	}
}
