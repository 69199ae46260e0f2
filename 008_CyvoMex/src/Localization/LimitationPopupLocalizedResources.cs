namespace CyvoMex.Localization
{
    using System.Windows;
    using System.Windows.Controls;
    using Common.Core;
    using Common.Core.ConverterPrimitives;

    /// <summary>
    /// Contains localized resources related to main 'exe' project
    /// </summary>
    public sealed class LimitationPopupLocalizedResources : IBytesCountUnits
    {
        #region Properties

        /// <summary>
        /// Gets string with current the only instance of this class
        /// </summary>
        public static LimitationPopupLocalizedResources Current
        {
            // MainWindow passes this instance to BytesCountToStringConverterPrimitive.SafeConvert
            // as the source of unit names for the title.
            get { return current; }
        }

        /// <summary>
        /// Gets the value of 'GigabytesShort' resource
        /// </summary>
        public string GigabytesShort { get { return "GB"; } }

        /// <summary>
        /// Gets the value of 'GbFull' resource
        /// </summary>
        public string GbFull { get { return "gigabytes"; } }

        /// <summary>
        /// Gets the value of 'MegabytesShort' resource
        /// </summary>
        public string MegabytesShort { get { return "MB"; } }

        /// <summary>
        /// Gets the value of 'MbFull' resource
        /// </summary>
        public string MbFull { get { return "megabytes"; } }

        /// <summary>
        /// Gets the value of 'KilobytesShort' resource
        /// </summary>
        public string KilobytesShort { get { return "KB"; } }

        /// <summary>
        /// Gets the value of 'KbFull' resource
        /// </summary>
        public string KbFull { get { return "kilobytes"; } }

        /// <summary>
        /// Gets the value of 'BytesShort' resource
        /// </summary>
        public string BytesShort { get { return "B"; } }

        /// <summary>
        /// Gets the value of 'BFull' resource
        /// </summary>
        public string BFull { get { return "bytes"; } }

        /// <summary>
        /// Gets the value of 'ZeroBytesCount' resource
        /// </summary>
        public string ZeroBytesCount { get { return "Zero bytes"; } }

        /// <summary>
        /// Gets the value of 'ZeroBytesCountFull' resource
        /// </summary>
        public string ZeroBytesCountFull { get { return "zero bytes"; } }
        #endregion

        string IBytesCountUnits.Gb { get { return GigabytesShort; } }
        string IBytesCountUnits.Mb { get { return MegabytesShort; } }
        string IBytesCountUnits.Kb { get { return KilobytesShort; } }
        string IBytesCountUnits.B { get { return BytesShort; } }

        /// <summary>
        /// Created during type initialization, so Current is never null. All property values are
        /// fixed English strings and do not follow the UI culture.
        /// </summary>
        private static LimitationPopupLocalizedResources current = new LimitationPopupLocalizedResources();
    }
}
