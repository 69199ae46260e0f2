namespace PhoneStick.Controls
{
	using System;
	using System.Globalization;
	using System.Windows;
	using System.Windows.Data;

	/// <summary>
	/// Converter for binding, that determines width for ColumnDefinition objects [UsbProgressColumn, FreeSpaceColumn] of progress bar
	/// </summary>
	public sealed class FreeSpaceToColumnWidth : IMultiValueConverter
	{
		/// <summary>
		/// Instantiates a new FreeSpaceToColumnWidth object
		/// </summary>
		public FreeSpaceToColumnWidth()
		{
		}

		/// <summary>
		/// Converts params
		/// </summary>
		/// <param name="values">values</param>
		/// <param name="usbWidth">usb width</param>
		/// <param name="freeWidth">free width</param>
		public static void GetColumnWidths(object[] values, out double usbWidth, out double freeWidth)
		{
			// values[0] = USBSpace
			// values[1] = FreeSpace
			// values[2] = TotalSpace
			// values[3] = RootElement.ActualWidth - 20

			ulong usbSpace = (ulong)values[0];
			// These are unboxing casts, so each value must be a boxed ulong or double exactly.
			// Anything else throws, and the callers catch that.
			ulong freeSpace = (ulong)values[1];
			ulong totalSpace = (ulong)values[2];
			double maxWidth = (double)values[3]; // ActualWidth!!

			// Clamps free to total and app space to used, so the three parts never exceed the
			// whole and the subtraction cannot wrap around.
			if (freeSpace > totalSpace)
			{
				freeSpace = totalSpace;
			}

			ulong usedSpace = totalSpace - freeSpace;
			if (usbSpace > usedSpace)
			{
				usbSpace = usedSpace;
			}

			// A total of zero gives zero-width parts instead of a division by zero.
			double percent_usbSpace = totalSpace == 0 ? 0d : (double)usbSpace / (double)totalSpace;
			double percent_freeSpace = totalSpace == 0 ? 0d : (double)freeSpace / (double)totalSpace;

			double usbColumnWidth = maxWidth * percent_usbSpace;
			double freeColumnWidth = maxWidth * percent_freeSpace;

			// как известно, колонки в гриде нельзя делать размерами меньше 0.1, получается какая-то коллизия -- если usb контента много,
			// то свободное место будет делаться 0.1 точка, и полоска будет выглядеть слишком полной -- поэтому следующие строки корректируют
			// длину каждой колонки, если это становится нужным
			if (usbColumnWidth < 0.1)
			{
				// The width that lifts the app column to 0.1 is taken from the free column when
				// the free column has enough, so the sum stays nearly the same.
				double calc = 0.1 - usbColumnWidth;
				usbColumnWidth = 0.1;
				if (freeColumnWidth > calc)
				{
					freeColumnWidth -= calc;
				}
			}

			// If the two columns fill the bar, the app column shrinks first, then the free column,
			// each leaving 0.1 spare and never going below 0.1.
			if (usbColumnWidth + freeColumnWidth >= maxWidth)
			{
				usbColumnWidth = Math.Max(0.1, maxWidth - freeColumnWidth - 0.1);
			}

			if (usbColumnWidth + freeColumnWidth >= maxWidth)
			{
				freeColumnWidth = Math.Max(0.1, maxWidth - usbColumnWidth - 0.1);
			}

			usbWidth = usbColumnWidth;
			freeWidth = freeColumnWidth;
		}

		/// <summary>
		/// Converts DiscSpace object to object parameter
		/// </summary>
		/// <param name="values">object[] (USBSpace, FreeSpace, TotalSpace, ActualWidth)</param>
		/// <param name="targetType">target type</param>
		/// <param name="parameter">converter parameter</param>
		/// <param name="culture">CultureInfo object</param>
		/// <returns>GridLength object</returns>
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// Parameter "FreeSpaceColumn" returns the app-used width, and any other value returns
			// the free width. The names are swapped against the grid's column names.
			string parameterString = parameter != null ? parameter.ToString() : string.Empty;

			try
			{
				double usbColumnWidth;
				double freeColumnWidth;
				GetColumnWidths(values, out usbColumnWidth, out freeColumnWidth);

				double width = (parameterString == "FreeSpaceColumn") ? usbColumnWidth : freeColumnWidth;

				return new GridLength(width);
			}
			catch
			{
				// Bad input collapses the column instead of failing the binding.
				return new GridLength(0);
			}
		}

		/// <summary>
		/// Converter did not implement и никогда не будет
		/// </summary>
		/// <param name="value">DiscSpace object</param>
		/// <param name="targetTypes">Type must be GridLength</param>
		/// <param name="parameter">Parameter for converter</param>
		/// <param name="culture">CultureInfo object</param>
		/// <returns>nothing</returns>
		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
