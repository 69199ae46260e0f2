/*
 * Returns a Visibility, not content, for a named element from a DeviceVisualState, with the
 * converter parameter carrying the element's name; ConvertBack throws.
 */
using System;
using System.Windows;
using PhoneStick.Presenters;

namespace PhoneStick.Converters
{
	using System.Windows.Data;

	public sealed class DeviceVisualStateToContent : IValueConverter
	{
		public DeviceVisualStateToContent() { }

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// A missing parameter becomes an empty name, which falls to the default case and
			// collapses.
			var name = parameter != null ? parameter.ToString() : string.Empty;
			var deviceVisualState = (DeviceVisualState)value;
			switch (name)
			{
				case "FakeTextBlock":
					{
						switch (deviceVisualState)
						{
							// FakeTextBlock shows only in the Connected state.
							case DeviceVisualState.Connected:
								return Visibility.Visible;

							default:
								return Visibility.Collapsed;
						}
					}

				case "MountProgressText":
					{
						switch (deviceVisualState)
						{
							// MountProgressText shows in both Disconnected and Awakening, the two
							// labels sharing one return.
							case DeviceVisualState.Disconnected:
							case DeviceVisualState.Awakening:
								return Visibility.Visible;

							default:
								return Visibility.Collapsed;
						}
					}

				// Unknown names always collapse, so a misspelled parameter in markup hides its
				// element without any error.
				default:
					return Visibility.Collapsed;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
