/*
 * Builds a pack URI for a device icon from a model type, a mounted flag and a mount point type,
 * then loads it as a BitmapImage. Mount point types PhoneStick and Acld replace the model-based
 * name, and any exception on the way yields null.
 */
using System;
using System.Windows.Media.Imaging;
using MelreDex.Data;
using MelreDex.Model;

namespace PhoneStick.Converters
{
	using System.Windows.Data;

	public sealed class MountPointIconMultiConverter : IMultiValueConverter
	{
		public MountPointIconMultiConverter() { }

		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			try
			{
				string uriString = string.Empty;
				var modelType = (DeviceModelType)values[0];
				// The mounted flag accepts null or a non-bool value and counts it as false, while
				// the other two casts throw into the catch.
				bool isMounted = values[1] as bool? ?? false;
				var mountPointType = (MountPointType)values[2];

				// A NotConnected model returns null before any URI is built, so no image is shown.
				if (modelType == DeviceModelType.NotConnected)
					return null;

				string model = modelType.ToDescription();
				// The model's description is lowercased and gets the -mounted suffix when
				// isMounted is false, and no suffix when it is true.
				uriString = string.Format("/PhoneStick;component/Images/Icons/{0}{1}.png", model.ToLower(), isMounted ? string.Empty : "-mounted");

				// These two checks override the model-based path with fixed icon names but keep
				// the same suffix rule.
				if (mountPointType == MountPointType.PhoneStick)
					uriString = string.Format("/PhoneStick;component/Images/Icons/phone-stick-icon{0}.png", isMounted ? string.Empty : "-mounted");

				if (mountPointType == MountPointType.Acld)
					uriString = string.Format("/PhoneStick;component/Images/Icons/acld-icon{0}.png", isMounted ? string.Empty : "-mounted");

				return new BitmapImage(new Uri(uriString, UriKind.RelativeOrAbsolute));
			}
			catch
			{
				// A bad cast or a failed image load gives null rather than letting the exception
				// escape the binding.
				return null;
			}
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
