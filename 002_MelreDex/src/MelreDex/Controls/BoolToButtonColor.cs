/*
 * Turns a boolean binding value into an icon image for WPF buttons. The converter parameter picks
 * the colour suffix of the file name, and the boolean decides whether a "black" prefix is added.
 * Conversion runs one way only.
 */
namespace MelreDex.Controls
{
    #region

    using System;
    using System.Windows.Data;
    using System.Windows.Media.Imaging;

    #endregion

    /// <summary>
    /// Convert a boolean to a button icon image
    /// </summary>
    public class BoolToButtonColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing throws if value is null or not a bool.
            bool check = (bool) value;
            string buttonVariant = parameter?.ToString() ?? string.Empty;
            string iconPath = "/MelreDex;component/Images/Icons/{0}icon_{1}.png";
            switch (buttonVariant)
            {
                case "CloseButton":
                    iconPath = string.Format(iconPath, check ? "black" : "", "");
                    break;
                case "CloseGreenButton":
                    // For true this yields .../Icons/blackicon_green.png; for false it yields
                    // .../Icons/icon_green.png.
                    iconPath = string.Format(iconPath, check ? "black" : "", "green");
                    break;
                case "AddRedButton":
                    iconPath = string.Format(iconPath, check ? "black" : "", "red");
                    break;
            }
            return new BitmapImage(new Uri(iconPath, UriKind.RelativeOrAbsolute));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
