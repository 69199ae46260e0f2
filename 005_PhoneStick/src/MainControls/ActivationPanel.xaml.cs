/*
 * Shows how much of the transfer quota has been used, as byte-count text and through the
 * TransferedPercent dependency property, and offers buttons that open purchase pages.
 * InitializeConnection does all the wiring and is skipped entirely unless TransferQuotaManager is
 * initialized. It draws the current counts and subscribes to quota updates. If the activation
 * manager is also ready, it switches to the trial view for a trial license and subscribes to
 * license changes. Both event handlers move their work onto the UI thread with Dispatcher.Invoke.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Common.WinInterop.Helpers;

namespace PhoneStick.MainControls
{
    public sealed partial class ActivationPanel: ContentPanelBase
    {
        public ActivationPanel() {
            InitializeComponent();
            InitializeConnection();
        }

        /// <summary>
        /// Despite its name, this holds a width rather than a percentage: ChangeData scales the
        /// transferred fraction by 93, and the trial view scales it by percentView.ActualWidth, so
        /// 25 of 100 bytes gives 23.25 in ChangeData. It defaults to 0.
        /// </summary>
        public static readonly DependencyProperty TransferedPercentProperty =
            DependencyProperty.Register("TransferedPercent", typeof(double), typeof(ActivationPanel), new UIPropertyMetadata(0.0));

        public double TransferedPercent {
            get { return (double)this.GetValue(TransferedPercentProperty); }
            set { this.SetValue(TransferedPercentProperty, value); }
        }

        public void InitializeConnection()
        {
            if (TransferQuotaManager.Current.IsInitialized) {
                var manager = TransferQuotaManager.Current;

                // Draws the current counts once before subscribing, so the panel shows data before
                // the first update arrives.
                ChangeData(manager.BytesCountMinutes().PartBytesCount, manager.BytesCountMinutes().TotalBytesCount);
                // Dispatcher.Invoke is synchronous, so the thread raising UpdateDataReceived waits
                // until the labels have been updated.
                manager.UpdateDataReceived += (partAndTotal) => Dispatcher.Invoke (System.Windows.Threading.DispatcherPriority.Normal, (Common.Core.Action)(() => ChangeData(partAndTotal.PartBytesCount, partAndTotal.TotalBytesCount)));

                if (ActivationManager.Current.IsInitialized) {
                    if (LicenseInfo.IsTrialLicense(ActivationManager.Current.LicenseType)) {
                        var partAndTotal = manager.BytesCountMinutes();
                        ChangeViewForTrial(partAndTotal);
                    }
                    ActivationManager.Current.LicenseInfoChanged += Current_LicenseInfoChanged;
                }
            }
        }

        /// <summary>
        /// Only a change to an activated trial is handled; any other license change leaves the
        /// panel as it is. The quota is read on the raising thread and then passed to
        /// ChangeViewForTrial on the UI thread.
        /// </summary>
        void Current_LicenseInfoChanged(bool isActivated, string licenseType, string licenseExpirationVersion, string licenseExpirationDate)
        {
            if (isActivated && LicenseInfo.IsTrialLicense(licenseType)) {
                var partAndTotal = TransferQuotaManager.Current.BytesCountMinutes();
                Dispatcher.Invoke (System.Windows.Threading.DispatcherPriority.Normal, new Action<PartAndTotalBytesCount>(ChangeViewForTrial), partAndTotal);
            }
        }

        private void extendBtn_Click(object sender, RoutedEventArgs e)
        {
            ProcessHelper.SafeStartBrowserLink(string.Format("http://www.vendor-site.example/buy-now/phonestick-trial/?utm_source=ActivationWindow&utm_medium=link&p_login_name={0}", LicenseInfo.Current.ShorUserName));
        }

        private void buyNow_Click(object sender, RoutedEventArgs e)
        {
            // Shows the activation window before opening the purchase link, which
            // PurchaseLink.Build derives from the fixed base address.
            Windows.ActivationWindow.Current.Show();
            ProcessHelper.SafeStartBrowserLink(PurchaseLink.Build("https://www.paypal.com/cgi-bin/webscr?cmd=_xclick&business=sales%40vendor-site.example&lc=US&item_name=PhoneStick&item_number=PhoneStick-Activation-Key-6297&button_subtype=services&currency_code=USD&bn=PP%2dBuyNowBF%3abtn_paynowCC_LG%2egif%3aNonHosted"));
        }

        void ChangeViewForTrial(PartAndTotalBytesCount partAndTotalBytesCount)
        {
            var partBytesCount = partAndTotalBytesCount.PartBytesCount;
            var totalBytesCount = partAndTotalBytesCount.TotalBytesCount;

            // Both counts are converted to double, so a total of zero gives NaN or infinity
            // instead of throwing.
            var percent = (double)partBytesCount / (double)totalBytesCount;

            TransferedPercent = percentView.ActualWidth * percent;

            // In an unchecked context, the ulong to long cast turns counts above long.MaxValue
            // negative.
            var tranfered = Common.Core.ConverterPrimitives.BytesCountToStringConverterPrimitive.SafeConvert((long)partBytesCount, Localization.PhoneStickLocalizedResources.Current, true, true);
            transferedLbl.Text = tranfered;
            var total = Common.Core.ConverterPrimitives.BytesCountToStringConverterPrimitive.SafeConvert((long)totalBytesCount, Localization.PhoneStickLocalizedResources.Current, true, true);
            canTransferLbl.Text = total;

            // The trial view replaces the title and texts with the expired messages and hides the
            // extend bar and button. Later quota updates through ChangeData refresh only the
            // numbers and the bar, using the fixed 93 scale.
            extendBarText.Text = Localization.PhoneStickLocalizedResources.Current.ExpiredPartialMessage;
            bigTitleLbl.Text = Localization.PhoneStickRs.Titles.ActivationTitle;
            Common.UI.ControlExtenders.TextBlockExtender.SetTextForInlines(descriptionLbl, Localization.PhoneStickLocalizedResources.Current.ActivationExpiredMessage);

            extendBar.Visibility = Visibility.Collapsed;
            extendBtn.Visibility = Visibility.Collapsed;
        }

        void ChangeData(ulong PartBytesCount, ulong TotalBytesCount)
        {
            var percent = (double)PartBytesCount / (double)TotalBytesCount;

            TransferedPercent = (double)93 * percent;

            var tranfered = Common.Core.ConverterPrimitives.BytesCountToStringConverterPrimitive.SafeConvert((long)PartBytesCount, Localization.PhoneStickLocalizedResources.Current, true, true);
            transferedLbl.Text = tranfered;
            var total = Common.Core.ConverterPrimitives.BytesCountToStringConverterPrimitive.SafeConvert((long)TotalBytesCount, Localization.PhoneStickLocalizedResources.Current, true, true);
            canTransferLbl.Text = total;
        }
    }
}
