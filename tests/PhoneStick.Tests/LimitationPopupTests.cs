using System.Globalization;
using System.Threading;
using Common.Core.ConverterPrimitives;
using CyvoMex.Localization;
using Xunit;

namespace PhoneStick.Tests
{
    public class LimitationPopupTests
    {
        [Fact]
        public void TheQuotaInThePopupTitleIsWrittenWithThePopupsOwnUnitTexts()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                Assert.Equal("1.5 KB", BytesCountToStringConverterPrimitive.SafeConvert(1536, LimitationPopupLocalizedResources.Current, true, false));
                Assert.Equal("2 GB", BytesCountToStringConverterPrimitive.SafeConvert(2L << 30, LimitationPopupLocalizedResources.Current, true, false));
                Assert.Equal("Zero bytes", BytesCountToStringConverterPrimitive.SafeConvert(0, LimitationPopupLocalizedResources.Current, true, false));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
