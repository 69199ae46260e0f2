/*
 * Shows an element whenever a selector reports a selection, treating -1 as no selection;
 * ConvertBack throws.
 */
using System;
using System.Windows;

namespace PhoneStick.Converters
{
	using System.Windows.Data;

	public sealed class SelectedIndexToVisibility : IValueConverter
	{
		public SelectedIndexToVisibility() { }

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Only -1 collapses; any other int, even another negative, shows, and a non-int value
			// makes the cast throw.
			int selectedIndex = (int)value;

			if (selectedIndex == -1)
				return Visibility.Collapsed;

			return Visibility.Visible;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
