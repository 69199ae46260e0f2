namespace PhoneStick.Controls
{
	using System;
	using System.Globalization;
	using System.Windows.Data;
	using PhoneStick.Localization;

	/// <summary>
	/// Converter for binding that converts UInt64 object to "... GB free" string
	/// </summary>
	public sealed class FreeSpaceToFreeString : IValueConverter
	{
		/// <summary>
		/// Instantiates a new FreeSpaceToFreeString object
		/// </summary>
		public FreeSpaceToFreeString()
		{
		}

		/// <summary>
		/// Converts UInt64 value to "... GB faree" string
		/// </summary>
		/// <param name="value">UInt64 object</param>
		/// <param name="targetType">Type must be string</param>
		/// <param name="parameter">Parameter for converter</param>
		/// <param name="culture">CultureInfo object</param>
		/// <returns>String object</returns>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			ulong freeSize;
			// A null value throws on ToString, and text that does not parse gives the unknown
			// label.
			if (UInt64.TryParse(value.ToString(), out freeSize))
			{
				// Divides by 1024 three times, so 5368709120 bytes gives 5.0.
				double free = freeSize / 1024d / 1024 / 1024;
				return string.Format(PhoneStickLocalizedResources.Current.SpaceControlLabelFreeFormat, free);
			}

			return PhoneStickLocalizedResources.Current.SpaceControlLabelFreeUnknown;
		}

		/// <summary>
		/// Converter did not implement и никогда не будет
		/// </summary>
		/// <param name="value">string value</param>
		/// <param name="targetType">target type</param>
		/// <param name="parameter">converter parameter</param>
		/// <param name="culture">CultureInfo object</param>
		/// <returns>object</returns>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
