namespace PhoneStick.Controls
{
	using System;
	using System.Globalization;
	using System.Windows.Data;
	using Common.Core;
	using PhoneStick.Localization;

	/// <summary>
	/// Converter for binding that converts UInt64 value to formatted string
	/// </summary>
	public sealed class USBSpaceToUSBString : IValueConverter
	{
		/// <summary>
		/// Instantiates a new USBSpaceToUSBString object
		/// </summary>
		public USBSpaceToUSBString()
		{
		}

		/// <summary>
		/// Converts USB space to formatted string
		/// </summary>
		/// <param name="value">Ulong value</param>
		/// <param name="targetType">Type must be string</param>
		/// <param name="parameter">Parameter for converter</param>
		/// <param name="culture">CultureInfo object</param>
		/// <returns>String</returns>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			ulong usbSize;
			// A null value throws on ToString, and text that does not parse gives the unknown
			// label.
			if (UInt64.TryParse(value.ToString(), out usbSize))
			{
				// Zero gets its own empty label instead of a formatted size.
				if (usbSize == 0)
				{
					return PhoneStickLocalizedResources.Current.SpaceControlLabelUsbEmpty;
				}

				// The cast to long turns values above long.MaxValue negative.
				return string.Format(PhoneStickLocalizedResources.Current.SpaceControlLabelUsbFormat, Common.Core.ConverterPrimitives.BytesCountToStringConverterPrimitive.SafeConvert((long)usbSize, PhoneStickLocalizedResources.Current, true));
			}
			else
			{
				return PhoneStickLocalizedResources.Current.SpaceControlLabelUsbUnknown;
			}
		}

		/// <summary>
		/// Converter did not implement и никогда не будет
		/// </summary>
		/// <param name="value">ulong object</param>
		/// <param name="targetType">Type must be string</param>
		/// <param name="parameter">Parameter for converter</param>
		/// <param name="culture">CultureInfo object</param>
		/// <returns>nothing</returns>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
