/*
 * Window that offers to tweet a text from MainViewModel and keeps, in a per-user registry value,
 * whether it should be shown again. Current reuses one instance until it reports closed. Both
 * closing paths write the flag through ShowTweet, which swallows every error.
 */
#region Usings

using System.Windows;
using System.Windows.Input;
using Common.UI.Controls;
using Common.WinInterop.Helpers;
using System.Web;
using Microsoft.Win32;
using System.Windows.Media.Imaging;
using Common.UI.Helpers;
using MelreDex.ViewModels;

#endregion

namespace MelreDex.Windows
{
	/// <summary>
	/// Interaction logic for TweetWindow.xaml
	/// </summary>
	public partial class TweetWindow : AdvancedWindow
	{
		private static TweetWindow current;

		public static TweetWindow Current
		{
			get
			{
				// Creates a fresh window once the previous one has closed, since a closed WPF
				// window cannot be shown again.
				if (current == null || current.IsClosed)
					current = new TweetWindow();

				return current;
			}
		}


		public TweetWindow()
		{
 			InitializeComponent();

			if (SystemInfo.OsVersion >= OSVersion.Windows8)
			{
				try
				{
					var iconUri = IconsAndImagesHelper.GetApplicationIconUri();
					this.Icon = BitmapFrame.Create(iconUri);
				}
				catch { }
			}
		}

		private void controlBox_CloseInvoked()
		{
			// Stores True only when the checkbox is explicitly unchecked; checked or null stores
			// False.
			ShowTweet(dontShowChb.IsChecked == false);
			this.Close();
		}

		private void tweetBtn_Click(object sender, RoutedEventArgs e)
		{
			ProcessHelper.SafeStartBrowserLink(string.Format("https://twitter.com/intent/tweet?text={0}", HttpUtility.UrlEncode(MainViewModel.tweetText)));
			// After tweeting, False is stored so the window is not offered again.
			ShowTweet(false);
			this.Close();
		}


		#region Methods

		private void ShowTweet(bool show)
		{
			try
			{
				// Opens the key writable, or creates it if opening returns null.
				RegistryKey settings = RegistryHelper.SafeOpenSubKey(Registry.CurrentUser, "Software\\ReadMagnet\\Settings", true)
					?? RegistryHelper.SafeCreateSubKey(Registry.CurrentUser, "Software\\ReadMagnet\\Settings");
				if (settings != null)
				{
					try
					{ settings.SetValue("TweetWindow", show.ToString()); }
					catch { }
					finally
					{ settings.Close(); }
				}
			}
			catch { }
		}
		#endregion

		private void moveBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.DragMove();
		}
	}
}
