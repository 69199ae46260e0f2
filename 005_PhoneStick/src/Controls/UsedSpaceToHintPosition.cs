namespace PhoneStick.Controls
{
	using System;
	using System.Globalization;
	using System.Windows;
	using System.Windows.Data;

	/// <summary>
	/// Converter for binding, that determines position for hint textblock relative usage space
	/// </summary>
	public sealed class UsedSpaceToHintPosition : IMultiValueConverter
	{
		/// <summary>
		/// Instantiates a new UsedSpaceToHintPosition object
		/// </summary>
		public UsedSpaceToHintPosition()
		{
		}

		/// <summary>
		/// UsedSpaceToHintPosition convert method
		/// </summary>
		/// <param name="values">object[] (USBSpace, FreeSpace, TotalSpace, ActualWidth)</param>
		/// <param name="targetType">type to convert</param>
		/// <param name="parameter">converter parameter</param>
		/// <param name="culture">cultureinfo object</param>
		/// <returns>Thickness object</returns>
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				// Values follow GetColumnWidths order: app space, free, total, width. Any bad cast
				// lands in the catch and gives zero margin.
				double width = (double)values[3]; // ActualWidth!

				double freeWidth;
				double usbWidth;
				FreeSpaceToColumnWidth.GetColumnWidths(values, out usbWidth, out freeWidth);

				// Centres over the app-used column. The bar ends in the free column, so the
				// app-used column ends at width minus freeWidth.
				double left = width - freeWidth;
				left -= usbWidth / 2;
				// Shifts left by 77 and keeps 110 inside the right edge. For example, with width
				// 300, free 100 and usb 40, left is 300 - 100 - 20 - 77 = 103, and 213 is under
				// 300, so it stays.
				left -= 77;

				if (left + 110 > width)
				{
					left = width - 110;
				}

				// Truncates toward zero, so the margin is always a whole number of units.
				return new Thickness((long)left, 0, 0, 0); // (long) целенаправленно!!! =)
			}
			catch
			{
				return new Thickness(0);
			}
		}

		/// <summary>
		/// Converter did not implement и никогда не будет
		/// </summary>
		/// <param name="value">DiscSpace object</param>
		/// <param name="targetTypes">Type must be long</param>
		/// <param name="parameter">Parameter for converter</param>
		/// <param name="culture">CultureInfo object</param>
		/// <returns>nothing</returns>
		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
