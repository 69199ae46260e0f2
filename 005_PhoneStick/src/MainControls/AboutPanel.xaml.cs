/*
 * Fills the about panel with the app version, activation status, license expiry and release date,
 * and keeps the status and expiry current by reacting to the activation manager's
 * LicenseInfoChanged event. The constructor sets the version and then calls InitializeConnection,
 * which reads the manager's state once and subscribes. The handler repeats the same status and
 * expiry logic on the UI thread. The remaining handlers open support, bug-report and social pages
 * through ProcessHelper, or show the full about window as a dialog.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.IO;
using PhoneStick.Windows;
using System.Reflection;
using Common.WinInterop.Helpers;
using System.Diagnostics;
using ActivationClient;
using MelreDex.Activation;
using PhoneStick.Services;

namespace PhoneStick.MainControls
{
    /// <summary>
    /// Interaction logic for AboutPanel.xaml
    /// </summary>
    public sealed partial class AboutPanel: ContentPanelBase
    {
        public AboutPanel() {
            InitializeComponent();
            currentVersionLbl.Text = BuildSettings.AppVersion.ToString(3);
            InitializeConnection();
        }

        public void InitializeConnection()
        {
            // When the activation manager is not initialized, nothing below runs: the status,
            // expiry and release-date labels keep their markup defaults, and no change handler is
            // attached.
            if (ActivationManager.Current.IsInitialized) {
                var isActivated = ActivationManager.Current.IsActivated;
                string isActivateText = isActivated ? FullAboutWindow.EnabledString : FullAboutWindow.DisabledString;
                var licenseType = ActivationManager.Current.LicenseType;
                var isTrial = ActivationPresenter.IsLicenseTrial(licenseType);
                if (isTrial) {
                    isActivateText += FullAboutWindow.FullTrialString;
                }
                isActivatedLbl.Text = isActivateText;

                var expireDate = ActivationManager.Current.LicenseExpirationDate;
                if (expireDate != null) {
                    expireDateLbl.Text = expireDate.Value.ToShortDateString();
                }
                // The expiry row appears only for an activated trial with a known date; an
                // activated non-trial license collapses it, and so does a trial whose date is
                // null. Nothing here sets the row back to visible.
                if (!isActivated || !isTrial || expireDate == null) {
                    expireDateLbl.Visibility = Visibility.Collapsed;
                    expireOnLbl.Visibility = Visibility.Collapsed;
                    expRow.Height = new GridLength(0);
                }

                // Each call adds another subscription, so calling InitializeConnection again makes
                // the handler run once more per change.
                ActivationManager.Current.LicenseInfoChanged += Current_LicenseInfoChanged;

                // The release date is the last-write time of the running assembly's file on disk.
                var releaseVersionDate = System.IO.File.GetLastWriteTime(Assembly.GetExecutingAssembly().Location);
                releaseDateLbl.Text = releaseVersionDate.ToShortDateString();
            }
        }

        /// <summary>
        /// The event may be raised off the UI thread, so the label work is queued with BeginInvoke
        /// and runs later without blocking the caller. Unlike the start-up code, it restores the
        /// row at height 20 when the license becomes an activated trial with a date.
        /// </summary>
        void Current_LicenseInfoChanged(bool isActivated, string licenseType, string licenseExpirationVersion, string licenseExpirationDat)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Common.Core.Action)delegate
            {
                var isActivateText = isActivated ? FullAboutWindow.EnabledString : FullAboutWindow.DisabledString;
                var isTrial = ActivationPresenter.IsLicenseTrial(licenseType);
                if (isTrial) {
                    isActivateText += FullAboutWindow.FullTrialString;
                }
                isActivatedLbl.Text = isActivateText;

                // The manager has already read the service's date text; one it cannot read leaves the
                // previous date text in place, but the row is still shown, because visibility only
                // checks for null.
                DateTime? expireDate = ActivationManager.Current.LicenseExpirationDate;
                if (licenseExpirationDat != null && expireDate != null) {
                    expireDateLbl.Text = expireDate.Value.ToShortDateString();
                }
                // Here visibility depends on the date text passed with the event, not on the
                // parsed value read above.
                if (!isActivated || !isTrial || licenseExpirationDat == null) {
                    expireDateLbl.Visibility = Visibility.Collapsed;
                    expireOnLbl.Visibility = Visibility.Collapsed;
                    expRow.Height = new GridLength(0);
                }
                else {
                    expireDateLbl.Visibility = Visibility.Visible;
                    expireOnLbl.Visibility = Visibility.Visible;
                    expRow.Height = new GridLength(20);
                }
            });
        }

        private void supportLinkLbl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ProcessHelper.SafeStartBrowserLink("http://www.vendor-site.example/product-support/phonestick/");
        }

        private void moreAboutLbl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // ShowDialog blocks until the about window closes, and the main window is set as its
            // owner.
            new FullAboutWindow { Owner = MainWindow.Current, ShowInTaskbar = false }.ShowDialog();
        }

        private void sendErrorLbl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The bug report address goes through LinkHelper before it is started as a process.
            ProcessHelper.SafeStartProcess(new System.Diagnostics.Process { StartInfo = new ProcessStartInfo(LinkHelper.PrepareLink("http://www.vendor-site.example/bug-report/phonestick-bug-report/")) });
        }

        /// <summary>
        /// The social buttons react on press (MouseLeftButtonDown), whereas the labels above react
        /// on release.
        /// </summary>
        private void fbLikeBtn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ProcessHelper.SafeStartBrowserLink("http://www.vendor-site.example/facebook/");
        }

        private void twitterBtn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ProcessHelper.SafeStartBrowserLink("http://www.vendor-site.example/twitter/");
        }

        private void gplusBtn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ProcessHelper.SafeStartBrowserLink("http://www.vendor-site.example/gplus/");
        }

    }
}
