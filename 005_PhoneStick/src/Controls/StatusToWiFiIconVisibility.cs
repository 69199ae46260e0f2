/*
 * Shows or hides one of two Wi-Fi icons from a DeviceStatus, with the converter parameter saying
 * which icon is being asked about.
 */
using System;
using System.Windows;

namespace PhoneStick.Controls
{
	using PhoneStick.Presenters;
	using System.Windows.Data;

	public sealed class StatusToWiFiIconVisibility : IValueConverter
	{
		public StatusToWiFiIconVisibility() { }

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var status = (DeviceStatus)value;
			string icon = parameter != null ? parameter.ToString() : string.Empty;

			switch (icon)
			{
				// The connected icon shows for every status except NotConnected, so
				// ConnectedNotMounted shows it too.
				case "WiFiConnected":
					{
						if (status != DeviceStatus.NotConnected)
							return Visibility.Visible;

						return Visibility.Collapsed;
					}
			}

			// Any other parameter, or none, is treated as the disconnected icon and gets the exact
			// inverse of the connected case.
			if (status == DeviceStatus.NotConnected)
				return Visibility.Visible;

			return Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
