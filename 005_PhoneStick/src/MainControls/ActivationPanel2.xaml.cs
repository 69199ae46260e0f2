/*
 * Shows how much of the reserved transfer allowance is left and what the license state is, and
 * offers buy and redeem buttons. When the panel is created it asks the mount service for the
 * transferred and reserved byte counts. Every count it receives is passed to ChangeData, which
 * picks between the trial texts and the no-trial texts. After that, the panel subscribes to the
 * service's count-change event and, if the activation manager is initialized, to its
 * license-change event. Each handler marshals its UI work onto the dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using ActivationClient;
using MelreDex.Activation;
using MelreDex.Mount.Service;
using PhoneStick.Windows;
using Common.Core.ConverterPrimitives;
using Common.UI.Controls;
using Common.UI.ControlExtenders;
using Common.Core.Utilities;
using PhoneStick.Localization;
using Common.WinInterop.Helpers;


namespace PhoneStick.MainControls
{
    /// <summary>
    /// Interaction logic for ActivationPanel2.xaml
    /// </summary>
    public sealed partial class ActivationPanel2 : UserControl
    {
        public ActivationPanel2()
        {
            // InitializeComponent has to run first, because InitializeConnection writes to named
            // elements such as block1Lbl and block3.
            InitializeComponent();

            InitializeConnection();
        }

        public void InitializeConnection()
        {
            #region 加载许可证信息
            // The service gives no counts (null) when it is not reachable or cannot read them.
            DataSize licensedTrial = MountServiceClient.Current.GetTransferredBytesCount();
            if (licensedTrial == null)
            {
                // Returning here leaves the panel as the XAML defines it, and it then subscribes
                // to neither event.
                return;
            }

            ulong TotalBytesCount = licensedTrial.BytesReservedForTransfer;
            ulong PartBytesCount = licensedTrial.TransferredBytesOfSpaceReservation;
            ChangeData(PartBytesCount, TotalBytesCount);

            MountServiceClient.Current.TransferredBytesCountChanged += new System.Action<DataSize>(
                delegate(DataSize partAndTotal)
                {
                    // Invoke runs the update on the thread that owns the control, because WPF
                    // elements can only be changed from that thread.
                    this.Dispatcher.Invoke(
                          System.Windows.Threading.DispatcherPriority.Normal
                        , new Common.Core.Action(
                              delegate()
                              {
                                  ChangeData(partAndTotal.TransferredBytesOfSpaceReservation, partAndTotal.BytesReservedForTransfer);
                              }
                          )
                    );
                });
            #endregion

            if (!ActivationManager.Current.IsInitialized)
            {
                return;
            }

            // ChangeViewForTrial runs unless LicenseType passes EqualsOrNullOrEmpty against the
            // empty string.
            if (!ActivationManager.Current.LicenseType.EqualsOrNullOrEmpty(""))
            {
                ChangeViewForTrial(licensedTrial);
            }
            // The subscription happens only when the activation manager is initialized, so later
            // license changes are ignored otherwise.
            ActivationManager.Current.LicenseInfoChanged += new Common.Core.Action<bool, string, string, string>(Current_LicenseInfoChanged);
        }

        void Current_LicenseInfoChanged(bool isActivated, string licenseType, string licenseExpirationVersion, string licenseExpirationDate)
        {
            if (isActivated && !licenseType.EqualsOrNullOrEmpty(""))
            {
                // The counts are fetched again here rather than reused, so the view shows their
                // current values when activation changes.
                DataSize partAndTotal = MountServiceClient.Current.GetTransferredBytesCount();
                if (partAndTotal != null)
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<DataSize>(ChangeViewForTrial), partAndTotal);
            }
        }

        private void ChangeViewForTrial(DataSize partAndTotalBytesCount)
        {
            ChangeData(partAndTotalBytesCount.TransferredBytesOfSpaceReservation, partAndTotalBytesCount.BytesReservedForTransfer);
            // block3 is shown even when ChangeData took the trial branch, where it does not touch
            // block3.
            block3.Visibility = Visibility.Visible;
        }

        private void ChangeData(ulong PartBytesCount, ulong TotalBytesCount)
        {
            // The remaining allowance is the reserved count minus the transferred count. For
            // example, with 10240 reserved and 4096 transferred, 6144 is left.
            long leftCount = (long)(TotalBytesCount - PartBytesCount);
            // With 6144 left, the trial texts show 6144 out of 10240. With 1000 reserved and none
            // transferred, 1000 is not above 1024, so the no-trial texts are used.
            if (leftCount > 1024)
            {
                string usedCountWithUnitCode = BytesCountToStringConverterPrimitive
                    .SafeConvert((long)(TotalBytesCount - PartBytesCount), PhoneStickLocalizedResources.Current, true, true);
                string totalCountWithUnitCode = BytesCountToStringConverterPrimitive
                    .SafeConvert((long)TotalBytesCount, PhoneStickLocalizedResources.Current, true, true);

                block1Lbl.SetTextForInlines(string.Format(PhoneStickLocalizedResources.Current.actvtn_block1_lblFormat, usedCountWithUnitCode, totalCountWithUnitCode));
                likePhoneStickLbl.SetTextForInlines(PhoneStickLocalizedResources.Current.actvtn_likePhoneStick_LblFormat);
            }
            else
            {
                block1Lbl.SetTextForInlines(PhoneStickLocalizedResources.Current.actvtn_block1_lblFormat_NoTrial);
                likePhoneStickLbl.SetTextForInlines(PhoneStickLocalizedResources.Current.actvtn_likePhoneStick_LblFormat_NoTrial);
                // The no-trial branch hides topLbl and shows block3. The trial branch changes
                // neither, so they keep whatever state they had before.
                topLbl.Visibility = Visibility.Collapsed;
                block3.Visibility = Visibility.Visible;
            }
        }

        private void buyNowBtn_Click(object sender, RoutedEventArgs e)
        {
            ActivationWindow.Current.Show();
            // The activation window is shown first, then the browser is opened. The boolean result
            // is stored but not read.
            bool ret = ProcessHelper.SafeStartBrowserLink(AppModeHelper.Current.BuyLink);
        }

        private void reedemBtn_Click(object sender, RoutedEventArgs e)
        {
            ActivationWindow.Current.Show();
            // The buy link gets the presenter's ShorUserName appended to its query string.
            bool ret = ProcessHelper.SafeStartBrowserLink(
                "http://shop.example/buy.php?type=activation&translation=1&uname="
                + ActivationPresenter.Current.ShorUserName
                );
        }
    }
}
