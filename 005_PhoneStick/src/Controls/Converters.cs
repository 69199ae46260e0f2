/*
 * WPF binding converters that turn device and mount-point state into view values: a Visibility for
 * a status element picked by the binding parameter, a Visibility for a mount row from two bound
 * values, and a connector image for a device model. Each one is one-way, and every ConvertBack
 * throws NotSupportedException, so bindings that use them must not write back to the source.
 */
using System;
using System.Windows.Data;
using PhoneStick.Presenters;
using System.Windows;
using MelreDex.Data;
using System.Windows.Media.Imaging;

namespace PhoneStick.Controls
{
    /// <summary>
    /// Shows one of two elements depending on whether the device is Awakening: with parameter
    /// "Awakening" the element is visible only in that state, and with "Connected" it is visible
    /// only in every other state.
    /// </summary>
    public sealed class LookinUpToVisibility : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            
            // The value must be a boxed DeviceVisualState; a null or a value of another type makes
            // this cast throw.
            DeviceVisualState state = (DeviceVisualState)value; 
                
            // A null parameter becomes an empty string, which matches neither name and so ends in
            // Collapsed.
            string par = parameter == null ? string.Empty : parameter.ToString();

            if (state == DeviceVisualState.Awakening)
            {
                if (par  == "Awakening")
                    return Visibility.Visible;
                else if (par == "Connected")
                    return Visibility.Collapsed;
            }
            else
            {
                if (par == "Awakening")
                    return Visibility.Collapsed;
                else if (par == "Connected")
                    return Visibility.Visible;
            }

            // Reached only for a parameter other than the two names; for example "Foo" gives
            // Collapsed in every state.
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    /// <summary>
    /// values[0] must be a bool and values[1] a MountPointStates, in that order. The row is visible
    /// only when it is mounted and its state is Enabled, so a mounted point in any other state
    /// gives Collapsed.
    /// </summary>
    public sealed class IsMountedAndMountStateToVisibility : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool isMounted = (bool)values[0];

            MountPointStates state = (MountPointStates)values[1];

            if (isMounted == true && state == MountPointStates.Enabled)
                return Visibility.Visible;
     
            return Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    public sealed class DeviceTypeToConnectorType : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // TypeA is the default image, and only the models in the first case group switch it to
            // TypeB: Token2 gives TypeB.png, while PhoneStick3 or any unlisted model keeps
            // TypeA.png.
            string uri = "pack://application:,,,/Resources/CardTypes/TypeA.png";
            DeviceModelType modelType = (DeviceModelType)value;

            switch (modelType)
            {
                case DeviceModelType.PhoneStick1:
                case DeviceModelType.PhoneStick2:
                case DeviceModelType.PhoneStick2_2:
                case DeviceModelType.PhoneStick3Universal2:
                case DeviceModelType.Token:
                case DeviceModelType.Token2:
                case DeviceModelType.PhoneStick2_V3:
                case DeviceModelType.PhoneStick2_Flash_V3:
                case DeviceModelType.PhoneStick2_Flash_V3_2:
                case DeviceModelType.PhoneStick2_Flash_V3_3:
                case DeviceModelType.PhoneStick2_Flash_V3_4:
                case DeviceModelType.PhoneStick2_Flash_V3_5:
                    uri = "pack://application:,,,/Resources/CardTypes/TypeB.png";
                    break;
                case DeviceModelType.PS2_Shit:
                    break;
                case DeviceModelType.PhoneStick3:
                    break;
                case DeviceModelType.PhoneStick_JaCarta:
                    break;
                case DeviceModelType.PhoneStick3_2:
                    break;
                case DeviceModelType.PS3_Shit:
                    break;
                default:
                    break;
            }

            // A new BitmapImage is built from the pack URI on every conversion.
            return new BitmapImage(new Uri(uri));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
