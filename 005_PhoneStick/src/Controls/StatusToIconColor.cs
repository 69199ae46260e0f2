/*
 * Picks an icon brush for a multi-binding from two bound values, a DeviceStatus and a dark-theme
 * flag; ConvertBack throws, so it only works one-way.
 */
using PhoneStick.Presenters;
using System;
using System.Windows.Media;

namespace PhoneStick.Controls
{
	using System.Windows.Data;
	
	public sealed class StatusToIconColor : IMultiValueConverter
	{
		public StatusToIconColor() { }

		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// values[0] must be a DeviceStatus and values[1] a bool; the casts throw on any other
			// type, including an unset binding value.
			var status = (DeviceStatus)values[0];
			var isDark = (bool)values[1];

			switch (status)
			{
				case DeviceStatus.NotConnected:
					return new BrushConverter().ConvertFromString(isDark ? "#3A3B3D" : "#DBDBDB");

				// This is the same gray as NotConnected, so only a mounted device gets the green
				// shades.
				case DeviceStatus.ConnectedNotMounted:
					return new BrushConverter().ConvertFromString(isDark ? "#3A3B3D" : "#DBDBDB");

				case DeviceStatus.ConnectedMounted:
					return new BrushConverter().ConvertFromString(isDark ? "#279B37" : "#D7E9D8");

				// Any status value not listed above yields a transparent brush.
				default:
					return Brushes.Transparent;
			}
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
