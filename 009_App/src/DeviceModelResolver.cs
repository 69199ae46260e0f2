using MelreDex.Data;

namespace App
{
    /// <summary>
    /// Works out the device model from the product type the device reports ("iPhone3,1" is an
    /// iPhone 4). The colour is not in these values, so each generation gets its first variant.
    /// </summary>
    public static class DeviceModelResolver
    {
        public static DeviceModelType Resolve(string productType, string hardwareModel, string modelNumber)
        {
            if (string.IsNullOrEmpty(productType))
            {
                return DeviceModelType.None;
            }

            // Worked example for "iPad2,5": comma = 5, digits = 5, and start walks back to 4. That
            // gives the prefix "iPad", major = 2 and minor = 5, so the result is the iPad mini.
            int comma = productType.IndexOf(',');
            // Without a comma the whole string is scanned and minor stays 0. A value with no
            // trailing digits, such as "iPhone", leaves start equal to digits. The empty major
            // then fails to parse and the result is None.
            int digits = comma < 0 ? productType.Length : comma;
            int start = digits;
            while (start > 0 && char.IsDigit(productType[start - 1]))
            {
                start--;
            }

            int major;
            int minor = 0;
            // A minor part that is empty or not a number, as in "iPhone3," or "iPhone3,x", also
            // gives None.
            if (!int.TryParse(productType.Substring(start, digits - start), out major) ||
                (comma >= 0 && !int.TryParse(productType.Substring(comma + 1), out minor)))
            {
                return DeviceModelType.None;
            }

            // The family prefix must match exactly, case included. Unknown families, and unknown
            // majors within a known family, fall through to None.
            switch (productType.Substring(0, start))
            {
                case "iPhone":
                    switch (major)
                    {
                        // Minor decides only for major 1: "iPhone1,1" is the first iPhone, and any
                        // other minor is the 3G.
                        case 1: return minor == 1 ? DeviceModelType.iPhone1 : DeviceModelType.iPhone3G;
                        case 2: return DeviceModelType.iPhone3GS;
                        case 3: return DeviceModelType.iPhone4Black;
                        case 4: return DeviceModelType.iPhone4SBlack;
                        case 5: return DeviceModelType.iPhone5Black;
                    }
                    break;
                case "iPod":
                    switch (major)
                    {
                        case 1: return DeviceModelType.iPod1;
                        case 2: return DeviceModelType.iPod2;
                        case 3: return DeviceModelType.iPod3;
                        case 4: return DeviceModelType.iPod4Black;
                        case 5: return DeviceModelType.iPod5Black;
                    }
                    break;
                case "iPad":
                    switch (major)
                    {
                        case 1: return DeviceModelType.iPad;
                        case 2: return minor <= 4 ? DeviceModelType.iPad2Black : DeviceModelType.iPadMiniBlack;
                        case 3: return minor <= 3 ? DeviceModelType.iPad3Black : DeviceModelType.iPad4Black;
                    }
                    break;
            }

            return DeviceModelType.None;
        }
    }
}
