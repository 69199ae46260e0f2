/*
 * Dialog warning about read/write mode or, for AttentionKind.DrmWarning, about read-only DRM
 * content. The constructor stores the kind and swaps in the DRM texts, image and height for that
 * case. The kind then decides which per-user setting is saved: the DRM flag as the checkbox
 * toggles, or the read/write flag when OK is pressed.
 */
#region Usings

using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Common.UI.Helpers;
using MelreDex.Model;
using Common.WinInterop.Helpers;
using System.Collections.Generic;
using ActivationClient;
using MelreDex.Mount.Service;

#endregion

namespace MelreDex.Windows
{
	/// <summary>
	/// Interaction logic for ReadWriteAttention.xaml
	/// </summary>
	public partial class ReadWriteAttention
	{
		/// <summary>
		/// Mount point types listed for DRM attention, Tracks and Books; shared by all instances
		/// and mutable.
		/// </summary>
		public static List<MountPointType> typesWithDRMAttention = new List<MountPointType> { 
			MountPointType.Tracks,
			MountPointType.Books 
		};

		private AttentionKind _attentionType;

		public ReadWriteAttention(AttentionKind attentionType)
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

			this._attentionType = attentionType;

			// Setting IsChecked raises the Checked event, and _attentionType is already stored, so
			// a handler such as dontShowChb_Checked sees the right kind.
			dontShowChb.IsChecked = true;
			if (_attentionType != AttentionKind.DrmWarning)
				return;

			mainGrid.Height = 210;
			titleImage.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,/Resources/Powerwords/powerword_normal.png"));
			titleLabel.Margin = new Thickness(90, 0, 0, 0);
			titleLabel.Text = "Read Only Mode";
			descriptionLbl.Text = "403 Forbidden (DRM)";
			okBtn.Content = "OK";
		}

		#region Events handling

		private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.DragMove();
		}
		private void controlBox_CloseInvoked()
		{
			this.DialogResult = false;
			this.Close();
		}
		private void okBtn_Click(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult requires that the window was shown with ShowDialog.
			this.DialogResult = true;

			// Only the None kind saves here; for DrmWarning the checkbox handlers save the flag,
			// and a null check state counts as false.
			if (_attentionType == AttentionKind.None)
				SettingsServiceClient.Current.SetShowReadWriteAttention(Environment.UserName, dontShowChb.IsChecked == true);

			this.Close();
		}
		private void dontShowChb_Checked(object sender, RoutedEventArgs e)
		{
			if (_attentionType != AttentionKind.DrmWarning)
				return;

			SettingsServiceClient.Current.SetShowDRMAttention(Environment.UserName, true);
		}
		private void dontShowChb_Unchecked(object sender, RoutedEventArgs e)
		{
			if (_attentionType != AttentionKind.DrmWarning)
				return;

			SettingsServiceClient.Current.SetShowDRMAttention(Environment.UserName, false);
		}
		#endregion
	}
}
