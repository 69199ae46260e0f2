namespace PhoneStick.Controls
{
	using System;
	using System.Globalization;
	using System.Windows.Data;
	using PhoneStick.Localization;

	/// <summary>
	/// Converter for binding that converts UInt64 object to "Capacity ... GB" string
	/// </summary>
	public sealed class TotalSpaceToCapacityString : IValueConverter
	{
		/// <summary>
		/// Instantiates a new TotalSpaceToCapacityString object
		/// </summary>
		public TotalSpaceToCapacityString()
		{
		}

		/// <summary>
		/// Converts UInt64 object to "Capacity ... GB" string
		/// </summary>
		/// <param name="value">UInt64 object</param>
		/// <param name="targetType">Type must be string</param>
		/// <param name="parameter">Parameter for converter</param>
		/// <param name="culture">CultureInfo object</param>
		/// <returns>String object</returns>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			ulong totalSize;
			// Parses the text form of the value, so a value of another numeric type still works,
			// and a non-numeric one gives the unknown label. A null value throws on ToString.
			if (UInt64.TryParse(value.ToString(), out totalSize))
			{
				// Binary gigabytes: 2147483648 bytes gives 2.0.
				double total = totalSize / 1024d / 1024 / 1024;
				return string.Format(PhoneStickLocalizedResources.Current.SpaceControlLabelCapacityFormat, total);
			}

			return PhoneStickLocalizedResources.Current.SpaceControlLabelCapacityUnknown;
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
