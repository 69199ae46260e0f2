using System;
using System.Reflection;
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
            Assert.True(components.OpenTrackHost());
            components.CloseTrackHost();
            // Closed, the pipe address is free to be opened again.
            Assert.True(components.OpenTrackHost());
            components.CloseTrackHost();
        }

        [Fact]
        public void TracksNameTheDeviceByTheFamilyOfTheModelTheDeviceCacheSends()
        {
            // A whole track stops first at the settings store's hidden file name (GetCommonProperties),
            // so the track's device names are read from the method that builds them.
            MethodInfo getDeviceInfo = typeof(TrackReporter).GetMethod("GetDeviceInfo", BindingFlags.NonPublic | BindingFlags.Static);
            Func<string, string> name = model => string.Join(" / ", (string[])getDeviceInfo.Invoke(null, new object[] { model }));

            Assert.Equal("iPhone / iPhone 4", name("iPhone4Black"));
            Assert.Equal("iPad / New iPad", name("iPad2White"));
            Assert.Equal("iPod Touch / iPod Touch (5th gen.)", name("iPod5Black"));
            Assert.Equal("Unknown / Unknown", name("None"));
        }
    }
}
