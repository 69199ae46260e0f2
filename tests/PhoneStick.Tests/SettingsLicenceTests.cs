using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using ActivationClient;
using App;
using Common.Core.Exceptions;
using Common.Licensing;
using Common.WinInterop.Helpers;
using MelreDex.Activation;
using Xunit;

namespace PhoneStick.Tests
{
    public class SettingsLicenceTests
    {
        [Fact]
        public void SettingsSavedToTheFileLoadAtTheNextStart()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            try
            {
                // A new GUID name means no file exists yet, so Load must return null before
                // anything is saved.
                Assert.Null(AppSettings.Load(SettingsLoader.GetSaver(file)));
                var settings = new AppSettings { ShowAutoPlay = true, ShowTrayApp = true, TransferredBytes = 5000, ProgramVersionValue = new Version(1, 2, 3) };
                settings.MountTutorialTracksShown.FindOrCreateByName("udid").Flag = true;
                settings.ProgramRunNumbers.FindOrCreateByName("main").Flag = 7;
                Assert.True(settings.Save());

                var loaded = AppSettings.Load(SettingsLoader.GetSaver(file));
                Assert.NotSame(settings, loaded);
                // ShowWelcomeScreen is never set in this test, so it must come back true by
                // default after a load.
                Assert.True(loaded.ShowAutoPlay && loaded.ShowTrayApp && loaded.ShowWelcomeScreen);
                Assert.Equal(5000UL, loaded.TransferredBytes);
                Assert.Equal(new Version(1, 2, 3), loaded.ProgramVersionValue);
                Assert.True(loaded.MountTutorialTracksShown.ValueByName("udid"));
                // A name never stored reads as false rather than failing.
                Assert.False(loaded.MountTutorialTracksShown.ValueByName("other"));
                Assert.Equal(7, loaded.ProgramRunNumbers.ValueByName("main"));
            }
            finally
            {
                File.Delete(file);
            }
        }

        static ActivationHandler Handler()
        {
            // The handler below skips its constructor, so the shared licence context is set here
            // before every use.
            LicenseContext.Instance = LicenseService.Instance;
            // Built without its constructor: that one subscribes callbacks whose log line reads a hidden string.
            return (ActivationHandler)FormatterServices.GetUninitializedObject(typeof(ActivationHandler));
        }

        static int Pack(ActivationResultEventArgs args)
        {
            // ActivationItem is non-public and is reached through reflection. It packs the reason
            // number above bit 24 and the server code below it. For example, reason 6 with code 42
            // gives 100663338.
            return (int)typeof(ActivationHandler).GetMethod("ActivationItem", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Handler(), new object[] { args });
        }

        [Fact]
        public void ARefusedActivationIsPackedForTheClientAsReasonNine()
        {
            ActivationResultEventArgs refusal = null;
            var done = new ManualResetEventSlim();
            Common.Core.Action<LicenseManager, ActivationResultEventArgs> onError = (manager, args) => { refusal = args; done.Set(); };
            LicenseService.Instance.ActivationErrorOccurred += onError;
            try
            {
                // The refusal comes through the error event rather than a return value, so the
                // test waits up to 10 seconds on the event.
                LicenseService.Instance.AsyncActivate("1111-2222-3333", "user@example.org");
                Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
            }
            finally
            {
                // Unsubscribe from the shared service so later tests don't call this handler.
                LicenseService.Instance.ActivationErrorOccurred -= onError;
            }

            // 9 << 24 is 150994944.
            Assert.Equal(9 << 24, Pack(refusal));
        }

        [Fact]
        public void ErrorPackingPutsTheFirstReasonHighAndTheServerCodeLow()
        {
            // With two flags set, only the first reason (1) is packed.
            Assert.Equal(1 << 24, Pack(new ActivationResultEventArgs { IsEmptyActivationNumbe = true, IsActivationNumberReject = true }));
            Assert.Equal((6 << 24) + 42, Pack(new ActivationResultEventArgs { IsServerReturnsInvalidResponse = true, Error = new ErrorCodeException(42) }));
            // A plain Exception has no code, so the low bits stay zero.
            Assert.Equal(6 << 24, Pack(new ActivationResultEventArgs { IsServerReturnsInvalidResponse = true, Error = new Exception() }));
            // Reason 7 drops the server code even when one is given.
            Assert.Equal(7 << 24, Pack(new ActivationResultEventArgs { IsServerReturnsNotSigned = true, Error = new ErrorCodeException(42) }));
            Assert.Equal(0, Pack(new ActivationResultEventArgs()));
        }

        [Fact]
        public void TrialRulesNeedTheTrialPrefix()
        {
            Assert.True(ActivationPresenter.IsLicenseTrial("free trial (Twitter)"));
            // The trial words must open the name, but case doesn't matter.
            Assert.False(ActivationPresenter.IsLicenseTrial("Personal Free Trial ("));
            Assert.False(ActivationPresenter.IsLicenseTrial(null));
            Assert.True(ActivationPresenter.IsLicenseFacebookTrial("Free Trial (Facebook)"));
            Assert.False(ActivationPresenter.IsLicenseFacebookTrial("Personal Facebook"));
            Assert.False(LicenseService.Instance.IsTrialLicense());
        }
    }
}
