using App;
using Xunit;

namespace PhoneStick.Tests
{
    public class ServiceHostTests
    {
        [Fact]
        public void ServiceComponentsOpenAHostOnItsPipeAndCloseIt()
        {
            var components = new ServiceComponents();

            // The track host (the third of PipeServiceDescriptor's ten).
            Assert.True(components.c4d19d411abb0f278e19e368abf379851());
            components.c8d0a701d0b0b6ea8a1b452894d4b9f5a();
            // Closed, the pipe address is free to be opened again.
            Assert.True(components.c4d19d411abb0f278e19e368abf379851());
            components.c8d0a701d0b0b6ea8a1b452894d4b9f5a();
        }
    }
}
