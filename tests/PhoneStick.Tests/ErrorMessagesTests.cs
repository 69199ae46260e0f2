using ActivationClient;
using Xunit;

namespace PhoneStick.Tests
{
    public class ErrorMessagesTests
    {
        [Fact]
        public void ModuleCodeGivesGlobalAndDetailLines()
        {
            // A listed code gives a general line first and a detail line last.
            string text = ErrorMessages.GetErrorMessage(0x06000002);

            Assert.StartsWith("Error connecting to the account server.", text);
            Assert.EndsWith("Please verify your account information and try again.", text);
        }

        [Fact]
        public void UnlistedCodeAppendsTheRawStatus()
        {
            // An unlisted code gives the generic text, a newline, then the code in decimal:
            // 0x30000001 appends "805306369".
            Assert.Equal("Unknown error occurred\n" + 0x30000001, ErrorMessages.GetErrorMessage(0x30000001));
        }
    }
}
