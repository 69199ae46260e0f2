namespace PhoneStick.Controls
{
	using System;
	using System.Globalization;
	using System.Windows;
	using System.Windows.Data;
	using Common.Core;
	using PhoneStick.Localization;
	using PhoneStick.Presenters;

	/// <summary>
	/// Converter for binding, that converts many properties to Visibility of some textblocks
	/// </summary>
	public sealed class ALotOfPropertiesToVisibility : IMultiValueConverter
	{
		/// <summary>
		/// Instantiates a new ALotOfPropertiesToVisibility object
		/// </summary>
		public ALotOfPropertiesToVisibility()
		{
		}

		/// <summary>
		/// Converts List of properties to Visibility of some textblocks
		/// </summary>
		/// <param name="values">params: DeviceStatus deviceState, bool isUsbConnected, bool canWakeUp, bool isWifiEnabled</param>
		/// <param name="targetType">target type</param>
		/// <param name="parameter">converter parameter</param>
		/// <param name="culture">CultureInfo object</param>
		/// <returns>Visibility object</returns>
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// Binding order is status, USB flag, wake flag, Wi-Fi flag. Index 3 is Wi-Fi and index
			// 2 is wake, even though they are read out of order here.
			DeviceStatus deviceState = (DeviceStatus)values[0];
			bool isUsbConnected = (bool)values[1];
			bool isWifiEnabled = (bool)values[3];
			bool canWakeUp = (bool)values[2];

			string parameterString = parameter != null ? parameter.ToString() : string.Empty;

			if (deviceState == DeviceStatus.Connected)
			{
				// While connected, "statustb" shows only for USB without Wi-Fi.
				if (parameterString == "statustb")
				{
					if (!isUsbConnected || isWifiEnabled)
					{
						return Visibility.Collapsed;
					}

					return Visibility.Visible;
				}
				else if (parameterString == "wifitb")
				{
					// While connected, "wifitb" shows only for USB with Wi-Fi.
					if (!isUsbConnected || !isWifiEnabled)
					{
						return Visibility.Collapsed;
					}

					return Visibility.Visible;
				}

				return Visibility.Collapsed;
			}
			else if (parameterString == "statustb")
			{
				if (!canWakeUp)
				{
					return Visibility.Visible;
				}

				return Visibility.Collapsed;
			}
			else if (parameterString == "wifitb")
			{
				if (canWakeUp)
				{
					return Visibility.Visible;
				}

				return Visibility.Collapsed;
			}

			// An unknown parameter always collapses.
			return Visibility.Collapsed;
		}

		/// <summary>
		/// Converter did not implement и никогда не будет
		/// </summary>
		/// <param name="value">string value</param>
		/// <param name="targetTypes">target types</param>
		/// <param name="parameter">converter parameter</param>
		/// <param name="culture">CultureInfo object</param>
		/// <returns>object</returns>
		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
