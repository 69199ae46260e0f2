/*
 * Shows a small limitation popup near the bottom-right of the primary screen that reports how much
 * of the reserved transfer space remains, using counts from MountServiceClient. The constructor
 * connects to the mount service, reads the first DataSize and subscribes to its change and
 * restriction events. Each handler moves its work onto the dispatcher before it touches controls.
 * Closing only hides the window and records the used byte count at that moment; the window shows
 * again on a later transfer-count change that has grown far enough past that count, or on a
 * space-reservation restriction. License state from ActivationManager decides whether the extra
 * buttons are visible or whether the application shuts down.
 */
namespace CyvoMex
{
    using Common.Core;
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Common.UI.Controls;
    using System.Windows;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Windows.Input;
    using Common.WinInterop.Helpers;
    using CyvoMex.Localization;
    using System.Windows.Media.Imaging;
    using MelreDex.Activation;
    using Common.Core.Logging;
    using ActivationClient;
    using Common.WinInterop.SingleInstance;
    using MelreDex.Mount.Service;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public sealed partial class MainWindow : Common.UI.Controls.AdvancedWindow
    {
        /// <summary>
        /// CBT hook code for window activation, which CbtCallbackFunction blocks once.
        /// </summary>
        private const int HcbtActivate = 5;

        /// <summary>
        /// Minimum growth in used bytes since the popup was hidden before a transfer-count change
        /// shows it again; it is compared with currentUsedBytes minus lastShownUsedBytes.
        /// </summary>
        private const ulong ReshowUsedBytesThreshold = 272629760;

        /// <summary>
        /// Compared with each new total in UpdateTitleIfNeeded so an unchanged total does not
        /// reformat the title.
        /// </summary>
        private ulong lastSetTotalBytesCount;

        private ulong currentUsedBytes;

        /// <summary>
        /// Set by OnClosing and cleared by whichever event handler shows the window again.
        /// </summary>
        private bool isHided;

        /// <summary>
        /// Used byte count captured when the window was hidden; it is the baseline for the reshow
        /// threshold.
        /// </summary>
        private ulong lastShownUsedBytes;

        /// <summary>
        /// Kept in a field so the garbage collector does not collect the delegate passed to native
        /// SetWindowsHookEx while the hook is installed.
        /// </summary>
        private Common.WinInterop.Win32.NativeCode.HookProc cbtCallbackDelegate;

        /// <summary>
        /// Handle returned by SetWindowsHookEx; CbtCallbackFunction needs it to unhook.
        /// </summary>
        private int hook;

        #region Constructors
        public MainWindow()
        {
            InitializeComponent();
            // Places the window 390 pixels left of the right edge and 226 pixels above the bottom
            // of the primary screen's working area.
            Rectangle workingArea = Screen.PrimaryScreen.WorkingArea;
            Top = workingArea.Height - 226;
            Left = workingArea.Width - 390;

            if (SystemInfo.OsVersion >= OSVersion.Windows7)
            {
                // Any failure while loading the icon is swallowed so that the window still opens.
                try
                {
                    Uri iconUri = new Uri("Icons\\MainWindow.ico", UriKind.RelativeOrAbsolute);
                    Icon = BitmapFrame.Create(iconUri);
                }
                catch
                {
                }
            }

            cbtCallbackDelegate = new Common.WinInterop.Win32.NativeCode.HookProc(CbtCallbackFunction);
            // Installs a CBT hook for the current thread only, so the callback sees window
            // activations on the UI thread, including this window when it is first shown.
            hook = Common.WinInterop.Win32.NativeCode.SetWindowsHookEx((int)Common.WinInterop.Win32.NativeCode.HookType.WH_CBT, cbtCallbackDelegate, IntPtr.Zero, AppDomain.GetCurrentThreadId());

            // When another launch delivers its arguments to this instance, the running popup shuts
            // the application down.
            if (InstanceMonitor.Current.IsAvailable())
            {
                InstanceMonitor.Current.ExternalArgumentsArrived += delegate(string[] args)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Common.Core.Action(delegate
                    {
                        System.Windows.Application.Current.Shutdown();
                    }));
                };
            }

            // lastSetTotalBytesCount still holds its default of zero here, so the first title
            // formats a zero count until a DataSize arrives.
            titleText.Text = string.Format("Limitation: {0}", Common.Core.ConverterPrimitives.BytesCountToStringConverterPrimitive.SafeConvert((long)lastSetTotalBytesCount, LimitationPopupLocalizedResources.Current, true, false));
            MountServiceClient.Current.TransferredBytesCountChanged += Current_TransferredBytesCountChanged;
            // If the service can't be reached, the application is asked to shut down, but the rest
            // of the constructor still runs.
            if (!MountServiceClient.Current.Connect())
            {
                System.Windows.Application.Current.Shutdown();
            }
            else
            {
                DataSize info = MountServiceClient.Current.GetTransferredBytesCount();
                // A space-reservation restriction brings a hidden popup back no matter how many
                // bytes were used since it was hidden.
                MountServiceClient.Current.SpaceReservationRestricted += delegate(uint mb)
                    {
                        Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Common.Core.Action(delegate
                        {
                            if (isHided)
                            {
                                Show();
                                isHided = false;
                            }
                        }));
                    };

                if (info != null)
                {
                    UpdateTitleIfNeeded(info.BytesReservedForTransfer);
                    currentUsedBytes = info.TransferredBytesOfSpaceReservation;
                    // The remaining count is computed as signed, so a transfer count above the
                    // reservation gives a negative value instead of wrapping. Example: 2,000
                    // reserved and 500 transferred give 1,500, shown as "1,500 B". 1,000 reserved
                    // and 600 transferred give 400, which is below 512, so the rate text and the
                    // dark background appear instead.
                    long remainingBytesCount = (long)info.BytesReservedForTransfer - (long)info.TransferredBytesOfSpaceReservation;
                    if (remainingBytesCount >= 512)
                    {
                        this.remainingBytesText.Text = remainingBytesCount.ToString("n0", System.Globalization.CultureInfo.InvariantCulture) + " B";
                    }

                    else
                    {
                        this.remainingBytesText.Text = "80-85 Kbps";
                        this.bytesBorder.Background = new System.Windows.Media.BrushConverter().ConvertFromString("#FF565656") as System.Windows.Media.Brush;
                    }

                }
            }

            // Non-trial licenses see the or-label and the like button. When a license is activated
            // later, a non-trial license shuts the application down and a trial license collapses
            // those two controls.
            if (ActivationManager.Current.IsInitialized)
            {
                string currentLicense = ActivationManager.Current.LicenseType;
                if (!ActivationPresenter.IsLicenseTrial(currentLicense))
                {
                    orLabel.Visibility = Visibility.Visible;
                    facebookLikeBtn.Visibility = Visibility.Visible;
                }

                ActivationManager.Current.LicenseInfoChanged += delegate(bool activated, string licenseType, string str2, string str3)
                {
                    if (activated)
                    {
                        if (!ActivationPresenter.IsLicenseTrial(licenseType))
                        {
                            object obj = System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Common.Core.Action(delegate
                            {
                                System.Windows.Application.Current.Shutdown();
                            }));
                        }

                        else
                        {
                            object obj = System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Common.Core.Action(delegate
                            {
                                facebookLikeBtn.Visibility = Visibility.Collapsed;
                                orLabel.Visibility = Visibility.Collapsed;
                            }));
                        }

                    }

                };
            }
        }
        #endregion

        /// <summary>
        /// Win hooks
        /// </summary>
        private int CbtCallbackFunction(int code, IntPtr wParam, IntPtr lParam)
        {
            // Returning 1 for an activation code tells Windows to prevent that activation. The
            // hook is removed first, so only the first activation on this thread is blocked and
            // later ones go through normally. All other codes pass to the next hook.
            switch (code)
            {
                case HcbtActivate:
                    Common.WinInterop.Win32.NativeCode.UnhookWindowsHookEx(hook);
                    return 1;
                default:
                    return Common.WinInterop.Win32.NativeCode.CallNextHookEx(0, code, wParam, lParam);
            }
        }

        /// <summary>
        /// Handles each new DataSize from the mount service: it updates the title, stores the used
        /// count, reshows a hidden popup when usage has grown past the threshold, and refreshes the
        /// remaining-bytes text and its background.
        /// </summary>
        private void Current_TransferredBytesCountChanged(DataSize retVal)
        {
            if (retVal != null)
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Common.Core.Action(delegate
                {
                    UpdateTitleIfNeeded(retVal.BytesReservedForTransfer);
                    this.currentUsedBytes = retVal.TransferredBytesOfSpaceReservation;
                    // Example: the popup was hidden at 1,000,000,000 used bytes and a later count
                    // of 1,300,000,000 arrives; the growth of 300,000,000 is above 272,629,760, so
                    // the window shows again.
                    if (isHided && (currentUsedBytes - lastShownUsedBytes > ReshowUsedBytesThreshold))
                    {
                        this.Show();
                        this.isHided = false;
                    }

                    long remainingBytesCount = (long)retVal.BytesReservedForTransfer - (long)retVal.TransferredBytesOfSpaceReservation;
                    // Uses the same 512-byte cutoff as the constructor, but this branch also
                    // resets the background, which the low branch may have darkened.
                    if (remainingBytesCount >= 512)
                    {
                        this.remainingBytesText.Text = remainingBytesCount.ToString("n0", System.Globalization.CultureInfo.InvariantCulture) + " B";
                        this.bytesBorder.Background = new System.Windows.Media.BrushConverter().ConvertFromString("#FFFF98A7") as System.Windows.Media.Brush;
                    }

                    else
                    {
                        this.remainingBytesText.Text = "80-85 Kbps";
                        this.bytesBorder.Background = new System.Windows.Media.BrushConverter().ConvertFromString("#FF565656") as System.Windows.Media.Brush;
                    }

                }));
            }

        }

        private void UpdateTitleIfNeeded(ulong newTotalBytesCount)
        {
            // The title is reformatted only when the new total differs from
            // lastSetTotalBytesCount.
            if (lastSetTotalBytesCount != newTotalBytesCount)
            {
                titleText.Text = string.Format("Limitation: {0}", Common.Core.ConverterPrimitives.BytesCountToStringConverterPrimitive.SafeConvert((long)newTotalBytesCount, LimitationPopupLocalizedResources.Current, true, false));

            }

        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the user drag the window by pressing on the border element.
            DragMove();
        }

        private void controlBox_CloseInvoked()
        {
            // Close passes through OnClosing, which cancels it and hides the window instead.
            Close();
        }

        private void MetroButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
			// Starts PhoneStick.exe from the resolved application path with the license-key
			// switch, then hides the popup.
			Common.WinInterop.Helpers.ProcessHelper.SafeStartProcess(new Process()
			{
				StartInfo = new ProcessStartInfo(PathResolver.GetFullPath("PhoneStick.exe"), "/EnterLicenseKey")
			});

            Close();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // This is the baseline for the reshow check in Current_TransferredBytesCountChanged.
            lastShownUsedBytes = currentUsedBytes;
            isHided = true;
            // Hidden, not closed, so that more traffic or a near limit can show it again; an
            // application shutdown still closes it.
            e.Cancel = true;
            Hide();
            base.OnClosing(e);
        }

        private void facebookLikeBtn_Click(object sender, RoutedEventArgs e)
        {
            // Opens a browser link that embeds the short user name from ActivationPresenter, then
            // hides the popup.
            ProcessHelper.SafeStartBrowserLink(string.Format(@"http://www.facebook.com/sample{0}page", ActivationPresenter.Current.ShorUserName));
            this.Close();
        }
    }
}
