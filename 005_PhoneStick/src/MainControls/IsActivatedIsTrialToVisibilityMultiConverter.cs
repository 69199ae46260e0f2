/*
 * Turns two booleans, activation first and trial second, into a Visibility: Collapsed only when
 * activated and not trial, Visible otherwise, with the parameter "Inverted" swapping both results.
 * It works in one direction only.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace PhoneStick.MainControls
{
	public sealed class IsActivatedIsTrialToVisibilityMultiConverter : IMultiValueConverter
	{
		#region IMultiValueConverter Members

		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Both values must be boxed bools in this order, or the unboxing casts throw.
			var isActivated = (bool)values[0];
			var isTrial = (bool)values[1];
			var s = (parameter == null ? string.Empty : parameter.ToString());
			var isInverted = s == "Inverted";

			if(isActivated && !isTrial)
			{
				var res1 = (isInverted ? Visibility.Visible : Visibility.Collapsed);

				return res1;
			}

			var res = (isInverted ? Visibility.Collapsed : Visibility.Visible);

			return res;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
		#endregion
	}
}
