/*
 * Multi-binding converter that shows an element only when both bound flags, selected and unlocked,
 * are true; ConvertBack throws.
 */
using System;
using System.Windows;

namespace PhoneStick.Converters
{
	using System.Windows.Data;

	public sealed class LeftMenuItemSelectedToVisibility : IMultiValueConverter
	{
		public LeftMenuItemSelectedToVisibility() { }

		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Both values must be bools; an unset or non-bool value makes the cast throw.
			var isSelected = (bool)values[0];
			var isUnlocked = (bool)values[1];

			if (isSelected && isUnlocked)
				return Visibility.Visible;

			return Visibility.Collapsed;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
