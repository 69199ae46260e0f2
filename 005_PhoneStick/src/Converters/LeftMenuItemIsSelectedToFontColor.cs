/*
 * Chooses a menu item's font brush from its selected flag and an item name passed as the converter
 * parameter; ConvertBack throws.
 */
using System;
using System.Windows.Media;

namespace PhoneStick.Converters
{
	using System.Windows.Data;

	internal sealed class LeftMenuItemIsSelectedToFontColor : IValueConverter
	{
		public LeftMenuItemIsSelectedToFontColor() { }

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The bound value must be a bool, or the cast throws.
			var selected = (bool)value;
			var name = parameter != null ? parameter.ToString() : string.Empty;

			// Only ApplicationConfiguration changes with selection, #172036 when selected and
			// #35547F otherwise; MembershipInfo is white in both states.
			if (selected)
			{
				switch (name)
				{
					case "MembershipInfo":
						{
							return new BrushConverter().ConvertFromString("#FFFFFF");
						}

					case "ApplicationConfiguration":
						{
							return new BrushConverter().ConvertFromString("#172036");
						}
				}
			}
			else
			{
				switch (name)
				{
					case "MembershipInfo":
						{
							return new BrushConverter().ConvertFromString("#FFFFFF");
						}

					case "ApplicationConfiguration":
						{
							return new BrushConverter().ConvertFromString("#35547F");
						}
				}
			}

			// Names matching no case, and a null parameter, fall through to white whether or not
			// the item is selected.
			return new BrushConverter().ConvertFromString("#FFFFFF");
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
