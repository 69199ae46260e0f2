/*
 * Converts a bound Rect into a Thickness margin that places a label just below that rectangle, at
 * a fixed left offset; ConvertBack throws, so the binding is one-way.
 */
using System;
using System.Windows;

namespace PhoneStick.Controls
{
	using System.Windows.Data;
	
	public sealed class RectanglePositionToLabelPosition : IValueConverter
	{
		public RectanglePositionToLabelPosition() { }

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var rectangle = (Rect)value;
			// Left is always 594 and top is the rectangle's bottom edge plus 13, so Top 100 and
			// Height 40 give a top margin of 153.
			Thickness position = new Thickness(594, rectangle.Top + rectangle.Height + 13, 0, 0);
			return position;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
