using System;
using ActivationClient;
using MelreDex.WCFServices.ActivationService;
using MelreDex.WCFServices.UpdateService;
using Xunit;

namespace PhoneStick.Tests
{
    /// <summary>
    /// The main app's About, Activation and Settings tabs: what the activation and update services
    /// send, as the client wrappers hand it to the screens.
    /// </summary>
    public class MainScreensTests
    {
        [Fact]
        public void LicenseInfoFromTheServiceReachesTheScreensWithItsExpiryDate()
        {
            // ActivationManager.Current is shared, so the handler is removed in finally.
            var manager = ActivationManager.Current;
            object[] raised = null;
            Common.Core.Action<bool, string, string, string> handler = (a, t, v, d) => raised = new object[] { a, t, v, d };
            manager.LicenseInfoChanged += handler;
            try
            {
                ((IActivationServiceChangesSubscriber)manager).OnLicenseInfoChanged(true, "Free Trial (Facebook)", "2.0", "14.12.26 10:30");
            }
            finally
            {
                manager.LicenseInfoChanged -= handler;
            }

            Assert.Equal(new object[] { true, "Free Trial (Facebook)", "2.0", "14.12.26 10:30" }, raised);
            Assert.True(manager.IsActivated);
            // The expiry text is day.month.two-digit-year hour:minute, so "14.12.26 10:30" becomes
            // 14 December 2026 10:30.
            Assert.Equal(new DateTime(2026, 12, 14, 10, 30, 0), manager.LicenseExpirationDate);

            ((IActivationServiceChangesSubscriber)manager).OnLicenseInfoChanged(false, null, null, null);
            // A not-activated report with null texts clears the expiry date to null.
            Assert.False(manager.IsActivated);
            Assert.Null(manager.LicenseExpirationDate);
        }

        [Fact]
        public void ActivationWithoutTheServicePassesTheLicenceInfoOnSoTheWindowLeavesActivating()
        {
            var manager = ActivationManager.Current;
            // Not initialized: no activation service is reached in this test.
            Assert.False(manager.IsInitialized);
            object[] raised = null;
            Common.Core.Action<bool, string, string, string> handler = (a, t, v, d) => raised = new object[] { a, t, v, d };
            manager.LicenseInfoChanged += handler;
            try
            {
                manager.Activate("abcde-fghij-klmno-pqrst", null);
            }
            finally
            {
                manager.LicenseInfoChanged -= handler;
            }

            Assert.NotNull(raised);
            // Even without the service, Activate raises LicenseInfoChanged carrying the manager's
            // own activation state.
            Assert.Equal(manager.IsActivated, raised[0]);
        }

        [Fact]
        public void LastUpdateCheckTimeTravelsAsTextAndIsShownAsADate()
        {
            var updater = ApplicationUpdater.Current;
            DateTime? raised = null;
            Action<DateTime?> handler = d => raised = d;
            updater.LastCheckDateChanged += handler;
            try
            {
                ((IUpdateServiceEventsSubscriber)updater).OnLastUpdateCheckTimeChanged("2026/12/14 10:30");
            }
            finally
            {
                updater.LastCheckDateChanged -= handler;
            }

            // The last check time arrives as "yyyy/MM/dd HH:mm" text. "2026/12/14 10:30" becomes
            // 14 December 2026 10:30 and is stored in LastCheckDate too.
            Assert.Equal(new DateTime(2026, 12, 14, 10, 30, 0), raised);
            Assert.Equal(raised, updater.LastCheckDate);
        }
    }
}
