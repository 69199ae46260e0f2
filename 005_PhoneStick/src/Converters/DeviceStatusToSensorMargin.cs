/*
 * Turns a DeviceStatus into a top-margin Thickness for a one-way binding, lifting an element
 * further as the device moves from disconnected to connected to mounted; ConvertBack throws.
 */
using System;
using System.Windows;
using PhoneStick.Presenters;

namespace PhoneStick.Converters
{
	using System.Windows.Data;

	public sealed class DeviceStatusToSensorMargin : IValueConverter
	{
		public DeviceStatusToSensorMargin() { }

		/// <summary>
		/// The sensor's margin: its top moves up 8 units per state step.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			switch ((DeviceStatus)value)
			{
				case DeviceStatus.NotConnected:
					return new Thickness(0d, 0d, 0d, 0d);

				case DeviceStatus.ConnectedNotMounted:
					return new Thickness(0d, -8d, 0d, 0d);

				case DeviceStatus.ConnectedMounted:
					// Two steps up gives -16; a negative top margin pulls the element above its
					// layout slot.
					return new Thickness(0d, -16d, 0d, 0d);

				// Unknown status values get no offset, the same as NotConnected.
				default:
					return new Thickness(0d, 0d, 0d, 0d);
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
