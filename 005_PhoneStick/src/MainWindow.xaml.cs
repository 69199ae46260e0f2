/*
 * Drives the main window. At load it checks whether the background service, the external API and
 * Dokan are present. If one is missing it shows a matching install or start prompt; otherwise it
 * binds HasAnyDevice to the shared presenter, and changes to that value swap the connect prompt
 * for the tab menu. Presenter events for device connection and mounting step a tutorial overlay
 * whose highlighted row follows per-user configured and watched flags, while two background loops
 * nudge prompts every few seconds under flags set on the UI thread. After rendering it counts
 * launches and, on fixed launch numbers, offers a like-page or rate-us popup whose dismissals are
 * kept as registry strings.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Threading;
using Microsoft.Win32;
using Common.Core;
using MelreDex;
using MelreDex.Model;
using MelreDex.Resources;
using MelreDex.TrackReporting;
using Common.UI.Animations;
using Common.UI.Animations.Easing;
using Common.UI.ControlExtenders;
using Common.UI.Helpers;
using Common.WinInterop.Helpers;
using Common.WinInterop.Win32;
using PhoneStick.Windows;
using PhoneStick.Presenters;
using PhoneStick.MainControls;
using PhoneStick.Controls;
using PhoneStick.Localization;
using Common.UI.Controls;
using ButtonBase = System.Windows.Controls.Primitives.ButtonBase;
using System.Windows.Media.Effects;
using MenuItem = System.Windows.Controls.MenuItem;
using TabControl = System.Windows.Controls.TabControl;
using Binding = System.Windows.Data.Binding;
using System.Windows.Data;
using Action = Common.Core.Action;
using IEasingFunction = Common.UI.Animations.Easing.IEasingFunction;
using CubicEase = Common.UI.Animations.Easing.CubicEase;
using CircleEase = Common.UI.Animations.Easing.CircleEase;
using ElasticEase = Common.UI.Animations.Easing.ElasticEase;
#endregion

namespace PhoneStick
{
    public sealed partial class MainWindow
    {
        /// <summary>
        /// Length in milliseconds of the fades and slides that use it: the device prompt swap, the
        /// tab border and the tutorial overlay. The popups use their own 300 ms values instead.
        /// </summary>
        private const int DURATION = 500;
        /// <summary>
        /// One easing instance shared by the bottomBorder fades in topMenu_SelectedTabChanged; the
        /// other animations create a new CubicEase on each call.
        /// </summary>
        private readonly IEasingFunction easeFunction = new CubicEase();
        /// <summary>
        /// The icon is set from the resource URI only when the OS is Windows 8.1 or newer; on older
        /// systems the constructor stops right after InitializeComponent. Any exception from
        /// building the frame is swallowed and Icon stays unchanged.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            if (OSVersion.Windows8_1 > SystemInfo.OsVersion)
                return;

            try
            {
                var icoUri = new Uri(MelreDex.Resources.PhoneStickConsts.ApplicationIconRelativeUri, UriKind.RelativeOrAbsolute);
                Icon = BitmapFrame.Create(icoUri);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Raised when the tutorial overlay fades out after no device remains, a skip or the
        /// thank-you button; the first two raise it before collapsing the overlay, thank-you after.
        /// </summary>
        public event EventHandler TutorialPopupHidden;
        /// <summary>
        /// When set to true before the first render, the like-page popup is not offered on this
        /// launch even if the launch number qualifies.
        /// </summary>
        public bool isFromWelcomeScreen = false;
        /// <summary>
        /// Tab selected in both contentPanel and topMenu once HasAnyDevice first turns true;
        /// Devices unless changed before then.
        /// </summary>
        public TabsEnum TabToLoad = TabsEnum.Devices;
        /// <summary>
        /// Read by the ConnectDeviceBlink loop on its background thread. It is cleared while a
        /// device is present so the connect prompt stops nudging, and set again once the menu has
        /// faded out.
        /// </summary>
        bool shakeThread = true;
        /// <summary>
        /// Gates the ShakeTheMountControl loop. The mount-start, no-device, skip and thank-you
        /// handlers clear it; a completed mount sets it again, except for the Books mount point.
        /// </summary>
        bool shakeThreadTutorial = true;
        /// <summary>
        /// Holds the single tutorial shake thread; it stays null until the tutorial overlay is
        /// first shown.
        /// </summary>
        Thread shakeTutorialThread;
        /// <summary>
        /// Cleared by each of the three early-return branches of Window_Loaded. Nothing sets it
        /// back, so a session that started without the service, the external API or Dokan never
        /// shows the like-page popup.
        /// </summary>
        bool canShowFacebookPopup = true;
        /// <summary>
        /// Starts true and is overwritten from PresenterHelper in Window_Loaded.
        /// skipTutorialBtn_Click and mainWindowElement_ContentRendered skip their service calls
        /// when it is false.
        /// </summary>
        bool serviceStarted = true;
        /// <summary>
        /// Launch count including this run, set in mainWindowElement_ContentRendered before the two
        /// launch-number schedules read it; it is 0 until then.
        /// </summary>
        private int currentProgramRunNumber;

        /// <summary>
        /// Registered under the name in AssemblyPhoneStick.HasAnyDevice with a default of false.
        /// The first true pushed through the binding made in Window_Loaded therefore counts as a
        /// change and runs OnHasAnyDeviceChanged; setting the same value again does not.
        /// </summary>
        public static readonly DependencyProperty HasAnyDeviceProperty = DependencyProperty.Register(AssemblyPhoneStick.HasAnyDevice, typeof(Boolean), typeof(MainWindow), new FrameworkPropertyMetadata(false, OnHasAnyDeviceChanged));

        /// <summary>
        /// Raised after the overlay is made visible in Current_AtLeastOneDeviceConnected and before
        /// its fade-in starts.
        /// </summary>
        public event EventHandler TutorialPopupShown;

        /// <summary>
        /// Copies the delegate to a local before the null test, so a handler removed between the
        /// test and the call cannot cause a null invocation. RaiseTutorialPopupHidden uses the same
        /// pattern.
        /// </summary>
        public void RaiseTutorialPopupShown(EventArgs e)
        {
            var handler = TutorialPopupShown;
            if (handler != null)
                handler(this, e);
        }

        public void RaiseTutorialPopupHidden(EventArgs e)
        {
            var handler = TutorialPopupHidden;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// CLR wrapper over HasAnyDeviceProperty. The value is normally fed by the binding to
        /// PresenterHelper.Current, and a local value set here replaces that binding.
        /// </summary>
        public Boolean HasAnyDevice
        {
            get
            {
                return (Boolean)GetValue(HasAnyDeviceProperty);
            }
            set
            {
                SetValue(HasAnyDeviceProperty, value);
            }
        }

        /// <summary>
        /// Static callback required by the metadata. It forwards the new and old values to the
        /// instance overload and ignores any sender that is not a MainWindow.
        /// </summary>
        private static void OnHasAnyDeviceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var self = sender as MainWindow;
            if (self != null) self.OnHasAnyDeviceChanged((Boolean)e.NewValue, (Boolean)e.OldValue);
        }

        /// <summary>
        /// true hides the connect prompt (slides it 20 px left and fades it) and then shows the top
        /// menu and the tab to load. false reverses this, and shakeThread is only turned back on
        /// after the menu has faded out.
        /// </summary>
        private void OnHasAnyDeviceChanged(Boolean newValue, Boolean oldValue)
        {
            if (newValue)
            {
                // Cleared before the exit animations start, so the blink loop leaves its inner
                // loop at its next check and posts no more nudges.
                shakeThread = false;

                connectDevicePanel.CreateAnimationList(this)
                    .EasingFadeOut(DURATION, new CubicEase(), FillBehavior.Stop)
                    .EasingRenderTranslationSlideTo(
                             new Duration(TimeSpan.FromMilliseconds(DURATION)),
                             -20,
                             easingFunction: new CubicEase())
                    .Begin();

                // The error-report panel is also collapsed once its fade ends, so it takes no
                // space while devices are shown.
                sendErrorReportPanel.CreateAnimationList(this)
                    .EasingFadeOut(DURATION, new CubicEase(), FillBehavior.Stop)
                    .EasingRenderTranslationSlideTo(
                             new Duration(TimeSpan.FromMilliseconds(DURATION)),
                             -20,
                             easingFunction: new CubicEase())
                    .Begin((s, e) => sendErrorReportPanel.Visibility = Visibility.Collapsed);

                // The tab switch waits for this label's fade to finish, so the menu and content
                // only appear after the prompt's 500 ms exit.
                haveiPodLbls.CreateAnimationList(this)
                    .EasingFadeOut(DURATION, new CubicEase(), FillBehavior.Stop)
                    .EasingRenderTranslationSlideTo(
                             new Duration(TimeSpan.FromMilliseconds(DURATION)),
                             -20,
                             easingFunction: new CubicEase())
                    .Begin((s1, e1) =>
                    {
                        haveiPodLbls.Visibility = Visibility.Collapsed;
                        topMenu.Visibility = Visibility.Visible;

                        // contentPanel is moved from Null to TabToLoad, and topMenu is then set to
                        // the same tab through ChangeTab.
                        contentPanel.ChangeTab(TabsEnum.Null, TabToLoad);
                        ChangeTab(TabToLoad);

                        // Placing the menu 20 px to the right first makes its slide to 0 enter
                        // from the right, the mirror of the prompt leaving 20 px to the left.
                        topMenu.FindOrAddRenderTransform().X = 20;
                        topMenu.CreateAnimationList(this)
                            .EasingFadeIn(DURATION, new CubicEase(), FillBehavior.Stop)
                            .EasingRenderTranslationSlideTo(
                                     new Duration(TimeSpan.FromMilliseconds(DURATION)),
                                     0,
                                     easingFunction: new CubicEase())
                            .Begin();
                    });

            }
            else
            {
                // Runs at once, before the menu fade, so the Devices content goes back to Null
                // while the menu is still on screen.
                contentPanel.ChangeTab(TabsEnum.Devices, TabsEnum.Null);

            topMenu.CreateAnimationList(this)
                .EasingFadeOut(DURATION, new CubicEase(), FillBehavior.Stop)
                .EasingRenderTranslationSlideTo(
                    new Duration(TimeSpan.FromMilliseconds(DURATION)),
                    20,
                    easingFunction: new CubicEase())
                .Begin((s, e) =>
                {
                    topMenu.Visibility = Visibility.Collapsed;

                    haveiPodLbls.Visibility = Visibility.Visible;

                    // All three prompt elements start 20 px to the left and slide back to 0, the
                    // reverse of their exit.
                    connectDevicePanel.FindOrAddRenderTransform().X = -20;
                    sendErrorReportPanel.FindOrAddRenderTransform().X = -20;
                    haveiPodLbls.FindOrAddRenderTransform().X = -20;
                    connectDevicePanel.CreateAnimationList(this)
                        .EasingFadeIn(DURATION, new CubicEase(), FillBehavior.Stop)
                        .EasingRenderTranslationSlideTo(
                                 new Duration(TimeSpan.FromMilliseconds(DURATION)),
                                 0,
                                 easingFunction: new CubicEase())
                        .Begin();
                    // Opacity is set to 0 before the panel becomes visible, so it does not show at
                    // full opacity before the fade-in begins.
                    sendErrorReportPanel.Opacity = 0;
                    sendErrorReportPanel.Visibility = Visibility.Visible;
                    sendErrorReportPanel.CreateAnimationList(this)
                        .EasingFadeIn(DURATION, new CubicEase(), FillBehavior.Stop)
                        .EasingRenderTranslationSlideTo(
                                 new Duration(TimeSpan.FromMilliseconds(DURATION)),
                                 0,
                                 easingFunction: new CubicEase())
                        .Begin();
                    haveiPodLbls.CreateAnimationList(this)
                        .EasingFadeIn(DURATION, new CubicEase(), FillBehavior.Stop)
                        .EasingRenderTranslationSlideTo(
                                 new Duration(TimeSpan.FromMilliseconds(DURATION)),
                                 0,
                                 easingFunction: new CubicEase())
                        .Begin();

                    // Set last, so nudges resume only once the menu is gone and the prompt has
                    // begun fading back in.
                    shakeThread = true;
                });

            }
        }

        /// <summary>
        /// Returns the application's main window as a MainWindow, or null when there is no
        /// Application or the main window is of another type. From a non-UI thread it reads
        /// MainWindow through a synchronous Dispatcher.Invoke, which blocks the caller until the UI
        /// thread has run it.
        /// </summary>
        public static MainWindow Current
        {
            get
            {
                if (Application.Current != null)
                {
                    if (!Application.Current.Dispatcher.CheckAccess())
                    {
                        return Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Common.Core.Func<Window>(() => Application.Current.MainWindow)) as MainWindow;
                    }

                    return Application.Current.MainWindow as MainWindow;
                }
                return null;
            }
        }
        /// <summary>
        /// Changes only topMenu.SelectedTab; contentPanel is not touched here.
        /// </summary>
        public void ChangeTab(TabsEnum newTab)
        {
            topMenu.SelectedTab = newTab;
        }

        private void MoveIPhone(TabsEnum tab)
        {
        }

        private void controlBox_CloseInvoked()
        {
            Close();
        }

        /// <summary>
        /// Minimize is sent to the window's own handle so it reaches WindowProc, which makes the
        /// style change. m_hWnd is zero until Window_Loaded stores it.
        /// </summary>
        private void controlBox_MinimizeInvoked()
        {
            NativeCode.SendMessage(m_hWnd, NativeCode.WM_SYSCOMMAND, NativeCode.SC_MINIMIZE, 0);
        }

        /// <summary>
        /// Native handle captured in Window_Loaded and used as the target of the minimize message.
        /// </summary>
        IntPtr m_hWnd;
        /// <summary>
        /// Hook added in Window_Loaded. On a WM_SYSCOMMAND minimize it gives the window a single
        /// border before minimizing; on restore it returns to WindowStyle.None after restoring.
        /// Setting handled keeps the default handler from acting on either command, and the return
        /// value is zero in every case.
        /// </summary>
        private IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == NativeCode.WM_SYSCOMMAND)
            {
                if (wParam.ToInt32() == NativeCode.SC_MINIMIZE)
                {
                    try
                    {
                        // A failure to change the style is swallowed, so the window is still
                        // minimized.
                        WindowStyle = WindowStyle.SingleBorderWindow;
                    }
                    catch (Exception)
                    {
                    }

                    WindowState = WindowState.Minimized;
                    handled = true;
                }

                // Restore sets the state first and the borderless style after, the reverse order
                // of minimize.
                if (wParam.ToInt32() == NativeCode.SC_RESTORE)
                {
                    WindowState = WindowState.Normal;
                    try
                    {
                        WindowStyle = WindowStyle.None;
                    }
                    catch (Exception)
                    {

                    }
                    handled = true;
                }

            }
            return IntPtr.Zero;
        }


        /// <summary>
        /// Runs when the window loads and again from startServiceBtn_Click after the service
        /// starts. The service, the external API and Dokan are checked in that order. A missing one
        /// shows its prompt and returns before any binding, thread or event subscription is made;
        /// the rest of setup runs only when all three are present.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var interopHelper = new WindowInteropHelper(this);
            m_hWnd = interopHelper.Handle;
            HwndSource src = HwndSource.FromHwnd(m_hWnd);
            // The hook is attached here, before any minimize request can be sent to this handle
            // through controlBox_MinimizeInvoked.
            src.AddHook(WindowProc);

            contentPanelBorder.Opacity = 1;

            serviceStarted = PresenterHelper.Current.IsServiceAvailable;

            // With no service, every device element is hidden and supportBtn2 becomes the start
            // button, wired to startServiceBtn_Click.
            if (!serviceStarted)
            {
                canShowFacebookPopup = false;
                haveiPodLbls.Visibility = Visibility.Collapsed;
                connectorImg.Visibility = Visibility.Collapsed;
                whyItunesNeededLbl.Visibility = Visibility.Collapsed;
                connectDevicePanel.Visibility = Visibility.Collapsed;
                itunesButtons.Visibility = Visibility.Collapsed;
                sendErrorReportPanel.Visibility = Visibility.Collapsed;
                installITunesPanel.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                installITunesPanel.Visibility = Visibility.Visible;

                // On Windows 7 the button gets the dark image variant.
                if (OSVersion.Windows7 == SystemInfo.OsVersion)
                {
                    supportBtn2.ImageSource = new BitmapImage(new Uri("Images/support_image_button_dark.png", UriKind.RelativeOrAbsolute));
                }

                // The image is shown only when the user is not an administrator, the same test
                // startServiceBtn_Click uses to add the runas verb.
                if (SystemInfo.OsVersion >= OSVersion.Windows7)
                {
                    supportBtn2.ShowImage = !WindowsUsersHelper.IsCurrentUserInRole(WindowsBuiltInRole.Administrator);
                }

                supportBtn2.Content = "Install Service";
                supportBtn2.Click += startServiceBtn_Click;
                supportBtn2.Visibility = Visibility.Visible;

                noDeviceLbl.Text = "PhoneStick Service is not started.";
                noDeviceDescriptionLbl.SetTextForInlines("Click button below to start PhoneStick service.");
                return;
            }
            else if (!PresenterHelper.Current.IsExternalAPIAvailable)
            {
                canShowFacebookPopup = false;
                haveiPodLbls.Visibility = Visibility.Collapsed;
                connectorImg.Visibility = Visibility.Collapsed;
                connectDevicePanel.Visibility = Visibility.Collapsed;
                sendErrorReportPanel.Visibility = Visibility.Collapsed;
                installITunesPanel.Visibility = Visibility.Visible;
                return;
            }
            else if (!PresenterHelper.Current.IsDokanAvailable)
            {
                canShowFacebookPopup = false;
                haveiPodLbls.Visibility = Visibility.Collapsed;
                connectorImg.Visibility = Visibility.Collapsed;
                connectDevicePanel.Visibility = Visibility.Collapsed;
                itunesButtons.Visibility = Visibility.Collapsed;
                whyItunesNeededLbl.Visibility = Visibility.Collapsed;
                sendErrorReportPanel.Visibility = Visibility.Collapsed;
                installITunesPanel.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                installITunesPanel.Visibility = Visibility.Visible;

                supportBtn2.Click += supportBtn_Click;
                supportBtn2.Visibility = Visibility.Visible;

                noDeviceLbl.Text = "PhoneStick does not work properly yet. It needs Dokan for current Windows.";
                noDeviceDescriptionLbl.SetTextForInlines("Please, install Dokan first.");
                return;
            }
            else
                switch (SystemInfo.OsVersion)
                {
                    case OSVersion.Windows8:
                    case OSVersion.Windows8_1:
                        chipLogoBlock.Visibility = Visibility.Visible;
                        break;
                }

            // The error-report panel starts invisible, and a background thread posts
            // ShowSendErrorReport to the UI thread after 15 s. As a background thread it does not
            // keep the process alive if the window closes first.
            sendErrorReportPanel.Opacity = 0;
            new Thread(() =>
                       {
                           Thread.Sleep(15000);
                           Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(ShowSendErrorReport));
                       }) { IsBackground = true }
                .Start();

            // From here on HasAnyDevice follows PresenterHelper.Current, and its changes drive
            // OnHasAnyDeviceChanged.
            var hasAnyDeviceBinding = new Binding();
            hasAnyDeviceBinding.Source = PresenterHelper.Current;
            hasAnyDeviceBinding.Path = new PropertyPath(AssemblyPhoneStick.HasAnyDevice);
            SetBinding(HasAnyDeviceProperty, hasAnyDeviceBinding);

            // Starts the connect-prompt nudge loop. It runs for the life of the process and pauses
            // only through shakeThread.
            new Thread(ConnectDeviceBlink) { IsBackground = true }.Start();

            // On Windows 8 and later, oneGbLbl shows the used space of the drive holding the
            // system directory as a shortened byte string.
            if (WindowsVersionHelper.IsWin8OrLater())
            {
                var diskUsage = DiskHelper.GetDiskUsage(Environment.SystemDirectory);
                // Capacity at or below Free gives 0, so the unsigned subtraction can't wrap.
                Int64 usedMemory = diskUsage.Capacity > diskUsage.Free ? (Int64)diskUsage.Capacity - (Int64)diskUsage.Free : 0;
                var memoryStr = Common.Core.ConverterPrimitives.BytesCountToStringConverterPrimitive.SafeConvert(
                    usedMemory,
                    PhoneStickLocalizedResources.Current,
                    shortenIfNeed: true,
                    appendIDBad: true);
                oneGbLbl.Text = memoryStr;
            }

            // For the Win8 variant running elevated on 8.1 or later, when no PhoneStick process is
            // found, the services are unregistered and then registered again, in that order.
            if (PresenterHelper.IsPhoneStickWin8() &&
                App.CurrentApp.IsUACElevated &&
                WindowsVersionHelper.IsWin8Point1OrLater() &&
                !ProcessHelper.ProcessExists(AssemblyPhoneStickConsts.PhoneStick, -1))
            {
                PresenterHelper.Current.UnregisterServicesOnly(false);
                PresenterHelper.Current.RegisterServicesOnly(true);
            }

            // From now on, every tab change also switches contentPanel and fades bottomBorder.
            topMenu.SelectedTabChanged += topMenu_SelectedTabChanged;

            // Only the Win8 variant listens for activation success, which can move the user off
            // the Activation tab.
            if (PresenterHelper.IsPhoneStickWin8())
                PhoneStick.Windows.ActivationWindow.Current.ActivationSuccessEvent += PhoneStickWin8ActivationSuccessEventHandler;

            DeviceMountControl.Current.AttachToEvents(this);

            // These four presenter events drive the tutorial overlay and its nudge loop.
            PresenterHelper.Current.AtLeastOneDeviceConnected += Current_AtLeastOneDeviceConnected;
            PresenterHelper.Current.NoDeviceConnected += Current_NoDeviceConnected;
            PresenterHelper.Current.MountStarted += Current_MountStarted;
            PresenterHelper.Current.MountPointMounted += Current_MountPointMounted;
        }

        /// <summary>
        /// Runs 15 s after a successful load. If the user is on another tab by then, the panel
        /// stays at Opacity 0; HoldEnd keeps it at full opacity after the fade.
        /// </summary>
        private void ShowSendErrorReport()
        {
            if (topMenu.SelectedTab == TabsEnum.Devices)
            {
                sendErrorReportPanel.CreateAnimationList(this)
                    .LinearFadeIn(DURATION, FillBehavior.HoldEnd)
                    .Begin();
            }
        }

        /// <summary>
        /// This loop never ends. Every 4 s, while shakeThread is true, it posts a nudge of 20 px and
        /// an elastic return to the UI thread. Clearing shakeThread pauses it at the next check
        /// without stopping the thread.
        /// </summary>
        private void ConnectDeviceBlink()
        {
            while (true)
            {
                Thread.Sleep(4000);
                while (shakeThread)
                {
                    // Each nudge is posted asynchronously to the UI thread because the animation
                    // touches connectDeviceBorder. The loop then sleeps 4 s, so posts are spaced
                    // by the sleep and not by how long each nudge takes to run.
                    App.CurrentApp.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        // Each nudge slides 20 px in 300 ms, then springs back to 0 in another 300
                        // ms with two oscillations.
                        connectDeviceBorder.CreateAnimationList(this)
                            .EasingRenderTranslationSlideTo(300, 0, 20, easingFunction: new CubicEase(), fillBehavior: FillBehavior.Stop)
                            .Begin((s1, e1) =>
                                connectDeviceBorder.CreateAnimationList(this)
                                    .EasingRenderTranslationSlideTo(300, 0, 0,
                                        easingFunction: new ElasticEase { Springiness = 1.6, Oscillations = 2 },
                                        fillBehavior: FillBehavior.Stop)
                                    .Begin());
                    }));
                    Thread.Sleep(4000);
                }
            }
        }

        /// <summary>
        /// This is the same pattern for the tutorial label, gated by shakeThreadTutorial. The first
        /// device connection that opens the tutorial starts it; later ones reuse it.
        /// </summary>
        private void ShakeTheMountControl()
        {
            while (true)
            {
                Thread.Sleep(4000);
                while (shakeThreadTutorial)
                {
                    App.CurrentApp.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        tutorialLbl.CreateAnimationList(this)
                            .EasingRenderTranslationSlideTo(300, 0, 20, easingFunction: new CubicEase(), fillBehavior: FillBehavior.Stop)
                            .Begin((s1, e1) =>
                                tutorialLbl.CreateAnimationList(this)
                                    .EasingRenderTranslationSlideTo(300, 0, 0,
                                        easingFunction: new ElasticEase { Springiness = 1.6, Oscillations = 2 },
                                        fillBehavior: FillBehavior.Stop)
                                    .Begin());
                    }));
                    Thread.Sleep(4000);
                }
            }
        }

        /// <summary>
        /// MoveIPhone runs first, then contentPanel switches panels. bottomBorder fades in only
        /// when leaving Devices for About, Activation, Settings or Tutorial, and fades out on any
        /// return to Devices; every other move leaves it as it is.
        /// </summary>
        private void topMenu_SelectedTabChanged(SelectedTabChanged tabChange)
        {
            MoveIPhone(tabChange.NewTab);
            contentPanel.ChangeTab(tabChange.OldTab, tabChange.NewTab);

            if (tabChange.OldTab == TabsEnum.Devices &&
                (tabChange.NewTab == TabsEnum.About ||
                 tabChange.NewTab == TabsEnum.Activation ||
                 tabChange.NewTab == TabsEnum.Settings ||
                 tabChange.NewTab == TabsEnum.Tutorial))
            {
                bottomBorder.CreateAnimationList(this)
                    .EasingFadeIn(DURATION, easeFunction, FillBehavior.Stop)
                    .Begin();
            }
            else if (tabChange.NewTab == TabsEnum.Devices)
            {
                bottomBorder.CreateAnimationList(this)
                    .EasingFadeOut(DURATION, easeFunction, FillBehavior.Stop)
                    .Begin();
            }
        }

        /// <summary>
        /// Ignores unsuccessful and trial activations, and uses none of the other license details.
        /// The tab check is posted through BeginInvoke so it runs on this window's dispatcher.
        /// </summary>
        private void PhoneStickWin8ActivationSuccessEventHandler(bool isActivated, string licenseType, string licenseExpirationVersion, string licenseExpirationDate)
        {
            if (isActivated && !MelreDex.Activation.ActivationPresenter.IsLicenseTrial(licenseType))
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    if (topMenu.SelectedTab == TabsEnum.Activation)
                        ChangeTab(TabsEnum.Devices);
                }));
            }
        }

        /// <summary>
        /// Stops the tutorial nudge while mounting and changes the label's text and background;
        /// Current_MountPointMounted replaces both when the mount completes.
        /// </summary>
        private void Current_MountStarted(object sender, EventArgs e)
        {
            shakeThreadTutorial = false;
            tutorialLbl.Text = "Please wait until device mounted.";
            tutorialLbl.TextBackground = new BrushConverter().ConvertFromString("#FFFFDE68") as SolidColorBrush;
        }

        /// <summary>
        /// Moves the tutorial to its next step based on the mount point type and the per-user
        /// flags. Off the Win7 variant both configured flags stay true, so a USB or Tracks mount
        /// goes straight to the final step.
        /// </summary>
        private void Current_MountPointMounted(MountPointType mountPoint)
        {
            Boolean wasConfigured_iPhone = true;
            Boolean wasConfigured_iPod = true;
            if (PresenterHelper.IsPhoneStickWin7())
            {
                Boolean wasWatchedTutorial_iPhone = MelreDex.Presenters.PresenterHelper.Current.WasWatchedTutorial_iPhone(Environment.UserName);
                wasConfigured_iPhone = MelreDex.Presenters.PresenterHelper.Current.WasConfigured_iPhone(Environment.UserName);
                wasConfigured_iPod = MelreDex.Presenters.PresenterHelper.Current.WasConfigured_iPod(Environment.UserName);
            }

            // Nudging restarts for every mount point except Books, which clears it again below.
            shakeThreadTutorial = true;
            // For a USB mount: if the iPhone is not configured, the row at y 179 is highlighted;
            // if the iPhone is configured but the iPod is not, the highlight moves to y 243; if
            // both are configured, finalStep is shown instead.
            if (mountPoint == MountPointType.USB)
            {
                if (wasConfigured_iPhone == false)
                {
                    howToUseLbl.Margin = new Thickness(270, 108, 0, 0);
                    howToUseLbl.Text = "How to use PhoneStick:";
                    selectionRectangle.Rect = new Rect(270, 179, 602, 72);
                }
                else if (wasConfigured_iPod == false)
                {
                    howToUseLbl.Margin = new Thickness(270, 172, 0, 0);
                    howToUseLbl.Text = "How to use PhoneStick:";
                    selectionRectangle.Rect = new Rect(270, 243, 602, 72);
                }
                else
                {
                    selectionRectangle.Rect = new Rect(750, 115, 602, 200);

                    tutorialLbl.Visibility = Visibility.Collapsed;
                    howToUseLbl.Visibility = Visibility.Collapsed;
                    finalStep.Visibility = Visibility.Visible;
                }
            }

            // Tracks skips the iPhone check; only the iPod flag decides between the y 243 row and
            // the final step.
            if (mountPoint == MountPointType.Tracks)
            {
                if (wasConfigured_iPod == false)
                {
                    howToUseLbl.Margin = new Thickness(270, 172, 0, 0);
                    howToUseLbl.Text = "How to use PhoneStick:";
                    selectionRectangle.Rect = new Rect(270, 243, 602, 72);
                }
                else
                {
                    selectionRectangle.Rect = new Rect(750, 115, 602, 200);

                    tutorialLbl.Visibility = Visibility.Collapsed;
                    howToUseLbl.Visibility = Visibility.Collapsed;
                    finalStep.Visibility = Visibility.Visible;
                }
            }

            // Books always ends the tutorial; it also hides the skip button and stops the nudge.
            if (mountPoint == MountPointType.Books)
            {
                selectionRectangle.Rect = new Rect(750, 115, 602, 200);

                tutorialLbl.Visibility = Visibility.Collapsed;
                howToUseLbl.Visibility = Visibility.Collapsed;
                skipTutorialBtn.Visibility = Visibility.Collapsed;
                finalStep.Visibility = Visibility.Visible;
                shakeThreadTutorial = false;
            }

            // Applied for every mount point, replacing the text and background set in
            // Current_MountStarted.
            tutorialLbl.Text = "Tap on this box to mount.";
            tutorialLbl.TextBackground = new BrushConverter().ConvertFromString("#FFA2C3DE") as SolidColorBrush;
        }

        /// <summary>
        /// With no device left, the nudge stops and the overlay fades out; the hidden event is
        /// raised when the fade ends, before the overlay collapses.
        /// </summary>
        private void Current_NoDeviceConnected(object sender, EventArgs e)
        {
            shakeThreadTutorial = false;

            tutorialOverlay.CreateAnimationList(this)
                .LinearFadeOut(DURATION)
                .Begin(
                    (ss, ee) =>
                    {
                        RaiseTutorialPopupHidden(EventArgs.Empty);

                        tutorialOverlay.Visibility = Visibility.Collapsed;
                    }
                );
        }

        /// <summary>
        /// Shows the tutorial overlay only on the Win7 variant, when some per-user flag is false
        /// and the Devices tab is selected. On other variants all three flags stay true and nothing
        /// happens. The first time the overlay is shown, the shake thread is started as well.
        /// </summary>
        private void Current_AtLeastOneDeviceConnected(object sender, EventArgs e)
        {
            Boolean wasConfigured_iPhone = true;
            Boolean wasConfigured_iPod = true;
            Boolean wasWatchedTutorial_iPhone = true;

            if (PresenterHelper.IsPhoneStickWin7())
            {
                wasConfigured_iPhone = MelreDex.Presenters.PresenterHelper.Current.WasConfigured_iPhone(Environment.UserName);
                wasConfigured_iPod = MelreDex.Presenters.PresenterHelper.Current.WasConfigured_iPod(Environment.UserName);
                wasWatchedTutorial_iPhone = MelreDex.Presenters.PresenterHelper.Current.WasWatchedTutorial_iPhone(Environment.UserName);
            }

            // Example: watched is true and neither device is configured, so the row at y 179 is
            // highlighted. If the iPhone is also configured, the second block overrides this with
            // y 243. If the tutorial was not watched, neither block runs and the overlay keeps its
            // current layout.
            if ((!wasConfigured_iPhone || !wasConfigured_iPod || !wasWatchedTutorial_iPhone) &&
                topMenu.SelectedTab == TabsEnum.Devices
                )
            {
                if (wasWatchedTutorial_iPhone)
                {
                    howToUseLbl.Margin = new Thickness(270, 108, 0, 0);
                    howToUseLbl.Text = "How to use PhoneStick:";
                    selectionRectangle.Rect = new Rect(270, 179, 602, 72);
                }
                if (wasConfigured_iPhone)
                {
                    howToUseLbl.Text = "How to use PhoneStick:";
                    selectionRectangle.Rect = new Rect(270, 243, 602, 72);
                }

                // Visibility is set before the fade-in starts, since a collapsed element renders
                // nothing while it animates.
                tutorialOverlay.Visibility = Visibility.Visible;

                RaiseTutorialPopupShown(EventArgs.Empty);

                tutorialOverlay.CreateAnimationList(this).LinearFadeIn(DURATION).Begin();

                if (shakeTutorialThread == null)
                {
                    shakeTutorialThread = new Thread(ShakeTheMountControl) { IsBackground = true };
                    shakeTutorialThread.Start();
                }
            }
        }

        /// <summary>
        /// Does nothing when the service was not running at load. Otherwise it marks the tutorial
        /// as watched and both devices as configured for the current user, so later connections on
        /// the Win7 variant no longer open the overlay.
        /// </summary>
        private void skipTutorialBtn_Click(object sender, RoutedEventArgs e)
        {
            if (serviceStarted)
            {
                MelreDex.Presenters.PresenterHelper.Current.WatchedTutorial_iPhone(Environment.UserName, true);
                MelreDex.Presenters.PresenterHelper.Current.Configured_iPhone(Environment.UserName, true);
                MelreDex.Presenters.PresenterHelper.Current.Configured_iPod(Environment.UserName, true);

                // The nudge stops only once the fade has finished.
                tutorialOverlay.CreateAnimationList(this)
                    .LinearFadeOut(DURATION)
                    .Begin(
                        (ss, ee) =>
                        {
                            shakeThreadTutorial = false;

                            RaiseTutorialPopupHidden(EventArgs.Empty);
                            tutorialOverlay.Visibility = Visibility.Collapsed;
                        }
                    );
            }
        }

        /// <summary>
        /// Closes the overlay at the final step; unlike skipping, it writes no per-user flags.
        /// </summary>
        private void ThankYouBtn_OnClick(object sender, RoutedEventArgs e)
        {
            tutorialOverlay.CreateAnimationList(this)
                .LinearFadeOut(DURATION)
                .Begin(
                    (ss, ee) =>
                    {
                        shakeThreadTutorial = false;

                        tutorialOverlay.Visibility = Visibility.Collapsed;
                        RaiseTutorialPopupHidden(EventArgs.Empty);
                    }
                );
        }

        /// <summary>
        /// Starts the service by running the installer with "-start" on a separate thread, so the
        /// UI stays responsive while it waits for the installer to exit. The button is disabled
        /// here, and only the failure path enables it again.
        /// </summary>
        private void startServiceBtn_Click(object sender, RoutedEventArgs e)
        {
            supportBtn2.Content = "Service starting...";
            supportBtn2.IsEnabled = false;
            new Thread(() =>
            {
                var psi = new ProcessStartInfo();
                psi.FileName = App.CurrentApp.AppExecutableFile.PhoneStickInstaller();
                psi.Arguments = "-start";

                // Non-administrators get the runas verb, which asks the shell for elevation.
                if (!WindowsUsersHelper.IsCurrentUserInRole(WindowsBuiltInRole.Administrator))
                    psi.Verb = "runas";
                using var process = new Process() { StartInfo = psi };
                // Success needs both a started process and an exit code of 0; a process that could
                // not start counts as a failure without any wait.
                var started = ProcessHelper.SafeStartProcess(process);
                if (started)
                {
                    process.WaitForExit();
                    started = process.ExitCode == 0;
                }
                // On failure the button becomes an error-report link: the start handler is removed
                // and errorReportBtn_Click added, so a second click does not retry the start. The
                // image is hidden and the prompt text is reset.
                if (!started)
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                                                                                 {
                                                                                     supportBtn2.IsEnabled = true;

                                                                                     supportBtn2.ShowImage = false;
                                                                                     noDeviceLbl.Text = "Unable to start service.";
                                                                                     noDeviceDescriptionLbl.
                                                                                         SetTextForInlines
                                                                                         (
                                                                                             "Click button below to start PhoneStick service."
                                                                                         );

                                                                                     supportBtn2.Content = "Install Service";
                                                                                     supportBtn2.Click -= (startServiceBtn_Click);
                                                                                     supportBtn2.Click += (errorReportBtn_Click);
                                                                                 }));
                }
                else
                {
                    // On success the install panel is hidden and the lifetime service connection
                    // is made. The connect prompt returns only when no device is listed.
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                           new Action(() =>
                                                      {
                                                          installITunesPanel.Visibility = Visibility.Collapsed;
                                                          App.CurrentApp.ConnectToLifetimeService();
                                                          if (PresenterHelper.Current.DeviceCollectionPresenter.
                                                                  DeviceCollection.Count == 0)
                                                          {
                                                              connectDevicePanel.Visibility = Visibility.Visible;
                                                              sendErrorReportPanel.Visibility = Visibility.Visible;
                                                          }


                                                          // Each content panel sets up its connection now that
                                                          // the service is running.
                                                          contentPanel.devicesPanel.InitializeConnection();
                                                          contentPanel.settingsPanel.InitializeConnection();
                                                          contentPanel.aboutPanel.InitializeConnection();
                                                          contentPanel.activationPanel.InitializeConnection();

                                                          PhoneStick.Windows.ActivationWindow.Current.isItDeveloperComputer();

                                                          // Re-running Window_Loaded repeats the checks and,
                                                          // with the service now available, performs the
                                                          // binding, threads and subscriptions that the first
                                                          // pass skipped.
                                                          Window_Loaded(sender, e);
                                                      }));
                }
            }).Start();
        }

        /// <summary>
        /// Lets the borderless window be dragged by dragBorder; DragMove needs the left button held
        /// down, which this handler's event guarantees.
        /// </summary>
        private void dragBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Finds the device whose UDID matches exactly and makes it the current item of the
        /// presenter's view; an unknown UDID changes nothing.
        /// </summary>
        public void SelectDevice(String udid)
        {
            var device = PresenterHelper.Current.DeviceCollectionPresenter.DeviceCollection.Find(dev => dev.UDID == udid);
            if (device != null)
                PresenterHelper.Current.DeviceCollectionPresenter.DeviceCollectionView.MoveCurrentTo(device);
        }

        /// <summary>
        /// Starts the support target from PhoneStickConsts through the process helper.
        /// </summary>
        private void errorReportBtn_Click(object sender, RoutedEventArgs e)
        {
            using var process = new Process() { StartInfo = new ProcessStartInfo(PhoneStickConsts.PhoneStickCommonAppDataGetSupportLink) };
            ProcessHelper.SafeStartProcess(process);
        }

        /// <summary>
        /// Opens the support page through SafeStartBrowserLink.
        /// </summary>
        private void supportBtn_Click(object sender, RoutedEventArgs e)
        {
            ProcessHelper.SafeStartBrowserLink("http://www.vendor.example/phonestick/support/");
        }

        /// <summary>
        /// Opens the download page through SafeStartBrowserLink.
        /// </summary>
        private void downloadiTunesBtn_Click(object sender, RoutedEventArgs e)
        {
            ProcessHelper.SafeStartBrowserLink("http://www.apple.com/itunes/download/");
        }

        /// <summary>
        /// Records an app-started track event first. Then, if the service was running at load, it
        /// increments the stored launch count and shows at most one popup. Non-activated users can
        /// get the like-page popup and activated users the rate-us popup. Either one needs the
        /// launch number to be on its schedule and, on the Win7 variant, all three per-user flags
        /// to be true.
        /// </summary>
        private void mainWindowElement_ContentRendered(object sender, EventArgs e)
        {
            MelreDex.Presenters.PresenterHelper.Current.SaveTrackInfo(TrackTypes.AppStarted);

            if (serviceStarted)
            {
                // The count is read, incremented and written back, so this run's number is the
                // stored count plus one.
                currentProgramRunNumber = MelreDex.Presenters.PresenterHelper.Current.GetValueByName(PhoneStickVariableConsts.NumberOfAppLaunchesVariableName);
                currentProgramRunNumber++;
                MelreDex.Presenters.PresenterHelper.Current.SetValueByName(PhoneStickVariableConsts.NumberOfAppLaunchesVariableName, currentProgramRunNumber);

                Boolean wasConfigured_iPhone = true;
                Boolean wasConfigured_iPod = true;
                Boolean WatchedTutorial_iPhone = true;
                if (PresenterHelper.IsPhoneStickWin7())
                {
                    wasConfigured_iPhone = MelreDex.Presenters.PresenterHelper.Current.WasConfigured_iPhone(Environment.UserName);
                    wasConfigured_iPod = MelreDex.Presenters.PresenterHelper.Current.WasConfigured_iPod(Environment.UserName);
                    WatchedTutorial_iPhone = MelreDex.Presenters.PresenterHelper.Current.WasWatchedTutorial_iPhone(Environment.UserName);
                }

                Boolean rateUsPopupAllowed = ShowRateUsPopupOnThisProgramNumber() &&
                    (wasConfigured_iPhone && wasConfigured_iPod && WatchedTutorial_iPhone);

                Boolean facebookPopupAllowed = ShowFacebookPopupOnThisProgramNumber() &&
                    (wasConfigured_iPhone && wasConfigured_iPod && WatchedTutorial_iPhone);

                // The like-page popup also needs canShowFacebookPopup, no welcome-screen start and
                // no DoNotShowFacebook flag; the rate-us popup also needs no WasRated flag.
                if (!MelreDex.Activation.ActivationPresenter.Current.IsActivated)
                {
                    if (canShowFacebookPopup && !isFromWelcomeScreen && facebookPopupAllowed && !IsFacebookOff())
                        ShowFacebookPopup();
                }
                else if (rateUsPopupAllowed && !IsAlreadyRated())
                    ShowRateUsPopup();
            }
        }

        /// <summary>
        /// Builds the schedule on each call. Starting at 2 and adding 3, 4, ... up to 99 gives 97
        /// launch numbers: 5, 9, 14, 20, 27, ... ending at 4949. The popup is allowed only when the
        /// current launch number is one of them.
        /// </summary>
        private Boolean ShowFacebookPopupOnThisProgramNumber()
        {
            List<Int32> programRunNumbers = new List<Int32>();
            int programRunNumber = 2;
            for (int i = 3; i < 100; i++)
            {
                programRunNumber += i;
                programRunNumbers.Add(programRunNumber);
            }


            return programRunNumbers.Contains(currentProgramRunNumber);
        }

        /// <summary>
        /// Makes the popup visible, waits 300 ms and fades it in over 300 ms, and only then
        /// staggers its parts.
        /// </summary>
        private void ShowFacebookPopup()
        {
            likeFacebookPopup.Visibility = Visibility.Visible;

            // This one easing instance is shared by all seven slides.
            IEasingFunction animEase = new CircleEase();

            TimelineList tlList = (new TimelineList())
                .Wait(300, FillBehavior.HoldEnd)
                .CombineSequantial(
                    likeFacebookPopup.CreateAnimationList()
                    .LinearFadeIn(300, FillBehavior.Stop));
            tlList.ContainingObject = this;

            // Now show each item one by one
            tlList.Begin((s1, e1) =>
            {
                // Text Item 
                lbl1.FindOrAddRenderTransform().X = 20;
                // Each part is placed 20 px to the right, waits its own delay, then slides to 0
                // while fading in over 300 ms. The delays after the popup appears are 200, 400,
                // 600, 1000, 1200, 1400 and 1700 ms, so the last part finishes at 2000 ms.
                TimelineList tlList1 = (new TimelineList())
                                        .Wait(200, FillBehavior.HoldEnd)
                                        .CombineSequantial(
                                            lbl1.CreateAnimationList()
                                            .EasingRenderTranslationSlideTo(
                                                300, 0, easingFunction: animEase,
                                                fillBehavior: FillBehavior.HoldEnd)
                                            .LinearFadeIn(300, FillBehavior.Stop));
                tlList1.ContainingObject = this;
                tlList1.Begin();

                //Second item
                lbl2.FindOrAddRenderTransform().X = 20;
                TimelineList tlList2 = (new TimelineList())
                                        .Wait(400, FillBehavior.HoldEnd)
                                        .CombineSequantial(
                                            lbl2.CreateAnimationList()
                                                .EasingRenderTranslationSlideTo(
                                                    300, 0, easingFunction: animEase,
                                                    fillBehavior: FillBehavior.HoldEnd)
                                                .LinearFadeIn(300, FillBehavior.Stop));
                tlList2.ContainingObject = this;
                tlList2.Begin();


                //Image item
                imgBlock.FindOrAddRenderTransform().X = 20;
                TimelineList tlList3 = (new TimelineList())
                                        .Wait(600, FillBehavior.HoldEnd)
                                        .CombineSequantial(
                                            imgBlock.CreateAnimationList()
                                            .EasingRenderTranslationSlideTo(
                                                300, 0, easingFunction: animEase,
                                                fillBehavior: FillBehavior.HoldEnd)
                                            .LinearFadeIn(300, FillBehavior.Stop));
                tlList3.ContainingObject = this;
                tlList3.Begin();

                //remind me later button
                remindBlock.FindOrAddRenderTransform().X = 20;
                TimelineList tlList4 = (new TimelineList())
                                        .Wait(1000, FillBehavior.HoldEnd)
                                        .CombineSequantial(
                                            remindBlock.CreateAnimationList()
                                            .EasingRenderTranslationSlideTo(
                                                300, 0, easingFunction: animEase,
                                                fillBehavior: FillBehavior.HoldEnd)
                                            .LinearFadeIn(300, FillBehavior.Stop));
                tlList4.ContainingObject = this;
                tlList4.Begin();

                //or label
                orLbl.FindOrAddRenderTransform().X = 20;
                TimelineList tlList5 = (new TimelineList())
                                        .Wait(1200, FillBehavior.HoldEnd)
                                        .CombineSequantial(
                                            orLbl.CreateAnimationList()
                                            .EasingRenderTranslationSlideTo(
                                                300, 0, easingFunction: animEase,
                                                fillBehavior: FillBehavior.HoldEnd)
                                            .LinearFadeIn(300, FillBehavior.Stop));
                tlList5.ContainingObject = this;
                tlList5.Begin();


                // do not show button 
                doNotShowBlock.FindOrAddRenderTransform().X = 20;
                TimelineList tlList6 = (new TimelineList())
                                        .Wait(1400, FillBehavior.HoldEnd)
                                        .CombineSequantial(
                                            doNotShowBlock.CreateAnimationList()
                                            .EasingRenderTranslationSlideTo(
                                                300, 0, easingFunction: animEase,
                                                fillBehavior: FillBehavior.HoldEnd)
                                            .LinearFadeIn(300, FillBehavior.Stop));
                tlList6.ContainingObject = this;
                tlList6.Begin();


                // enter code label
                enterCodelbl.FindOrAddRenderTransform().X = 20;
                TimelineList tlList7 =  (new TimelineList())
                                        .Wait(1700, FillBehavior.HoldEnd)
                                        .CombineSequantial(
                                            enterCodelbl.CreateAnimationList()
                                            .EasingRenderTranslationSlideTo(
                                                300, 0, easingFunction: animEase,
                                                fillBehavior: FillBehavior.HoldEnd)
                                            .LinearFadeIn(300, FillBehavior.Stop));
                tlList7.ContainingObject = this;
                tlList7.Begin();
            });
        }

        /// <summary>
        /// Fades the popup out over 300 ms and collapses it. With showEnterCode, the activation
        /// window is shown after the fade, owned by this window; the default leaves it closed.
        /// </summary>
        private void HideFacebookPopup(Boolean showEnterCode = false)
        {
            likeFacebookPopup.CreateAnimationList(this)
                .LinearFadeOut(300)
                .Begin((s, e) =>
                {
                    likeFacebookPopup.Visibility = Visibility.Collapsed;
                    if (showEnterCode)
                    {
                        PhoneStick.Windows.ActivationWindow.Current.Owner = this;
                        PhoneStick.Windows.ActivationWindow.Current.Show();
                    }
                }
            );
        }

        /// <summary>
        /// The get button and the clickable border both run the like action.
        /// </summary>
        private void getBtn_Click(object sender, RoutedEventArgs e)
        {
            FacebookLike();
        }

        private void remindMeLaterBtn_Click(object sender, RoutedEventArgs e)
        {
            HideFacebookPopup();
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FacebookLike();
        }

        /// <summary>
        /// Opens the profile page built from the activation presenter's ShorUserName at once.
        /// Through HideFacebookPopup(true), it also shows the activation window once the popup has
        /// faded.
        /// </summary>
        private void FacebookLike()
        {
            HideFacebookPopup(true);
            ProcessHelper.SafeStartBrowserLink(String.Format("http://www.facebook.com/{0}", MelreDex.Activation.ActivationPresenter.Current.ShorUserName));
        }

        /// <summary>
        /// Like the like action, but without opening the browser: it hides the popup and shows the
        /// activation window.
        /// </summary>
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HideFacebookPopup(true);
        }

        /// <summary>
        /// Reads DoNotShowFacebook under Software\PhoneStickSettings in the current user's hive,
        /// opening the key writable or creating it if absent. The value is stored as the string
        /// "True", which bool.TryParse accepts regardless of case. A missing, unreadable or
        /// unparseable value gives false, so the popup stays allowed.
        /// </summary>
        private Boolean IsFacebookOff()
        {
            Boolean doNotShowFlag = false;
            using RegistryKey settingsKey = RegistryHelper.SafeOpenSubKey(Registry.CurrentUser, @"Software\PhoneStickSettings", true) ?? RegistryHelper.SafeCreateSubKey(Registry.CurrentUser, @"Software\PhoneStickSettings");
            try
            {
                Object obj = RegistryHelper.SafeGetValue(settingsKey, "DoNotShowFacebook", null);
                if (obj != null)
                {
                    try
                    {
                        String doNotShowFlagStr = obj.ToString();
                        // A failed parse sets doNotShowFlag to false, the same result as a missing
                        // value.
                        bool.TryParse(doNotShowFlagStr, out doNotShowFlag);
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception) { }
            return doNotShowFlag;
        }

        /// <summary>
        /// Writes true in its string form, "True", so IsFacebookOff can read it back with
        /// bool.TryParse. A null key skips the write, and errors are swallowed.
        /// </summary>
        private void SetDoNotShowFacebook()
        {
            using RegistryKey settingsKey = RegistryHelper.SafeOpenSubKey(Registry.CurrentUser, @"Software\PhoneStickSettings", true) ?? RegistryHelper.SafeCreateSubKey(Registry.CurrentUser, @"Software\PhoneStickSettings");


            try
            {
                if (settingsKey != null)
                {
                    try
                    {
                        settingsKey.SetValue("DoNotShowFacebook", true.ToString());
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Hides the popup first, then records the choice. The record is per current user and
        /// nothing here clears it.
        /// </summary>
        private void doNotShowBtn_Click(object sender, RoutedEventArgs e)
        {
            HideFacebookPopup();
            SetDoNotShowFacebook();
        }

        /// <summary>
        /// Same idea as the like-page schedule, but starting at 7 and adding 0, 1, ... 99. This
        /// gives 100 launch numbers: 7, 8, 10, 13, 17, 22, ... ending at 4957.
        /// </summary>
        private Boolean ShowRateUsPopupOnThisProgramNumber()
        {
            List<Int32> programRunNumbers = new List<Int32>();
            int programRunNumber = 7;

            for (int i = 0; i < 100; i += 1)
            {
                programRunNumber += i;
                programRunNumbers.Add(programRunNumber);
            }


            return programRunNumbers.Contains(currentProgramRunNumber);
        }

        /// <summary>
        /// Same read as IsFacebookOff, for the WasRated value; it is true once either the rate
        /// button or the never-show button has been pressed.
        /// </summary>
        private Boolean IsAlreadyRated()
        {
            Boolean wasRatedFlag = false;
            using RegistryKey settingsKey = RegistryHelper.SafeOpenSubKey(Registry.CurrentUser, @"Software\PhoneStickSettings", true) ?? RegistryHelper.SafeCreateSubKey(Registry.CurrentUser, @"Software\PhoneStickSettings");
            try
            {
                Object obj = RegistryHelper.SafeGetValue(settingsKey, "WasRated", null);
                if (obj != null)
                {
                    try
                    {
                        String wasRatedFlagStr = obj.ToString();
                        bool.TryParse(wasRatedFlagStr, out wasRatedFlag);
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception) { }
            return wasRatedFlag;
        }

        /// <summary>
        /// Called by both the rate button and the never-show button, so both stop the popup from
        /// appearing again; remind-later writes nothing.
        /// </summary>
        private void SetIsAlreadyRated()
        {
            using RegistryKey settingsKey = RegistryHelper.SafeOpenSubKey(Registry.CurrentUser, @"Software\PhoneStickSettings", true) ?? RegistryHelper.SafeCreateSubKey(Registry.CurrentUser, @"Software\PhoneStickSettings");

            try
            {
                if (settingsKey != null)
                {
                    try
                    {
                        settingsKey.SetValue("WasRated", true.ToString());
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Below Windows 8 the rate button reads "It's Free" instead of its markup text. The popup
        /// fades in over 300 ms after a 300 ms wait.
        /// </summary>
        private void ShowRateUsPopup()
        {
            rateUsPopup.Visibility = Visibility.Visible;

            if (SystemInfo.OsVersion < OSVersion.Windows8)
            {
                rateWin8Btn.Content = "It's Free";
            }

            TimelineList tlList = (new TimelineList())
                .Wait(300, FillBehavior.HoldEnd)
                .CombineSequantial(rateUsPopup.CreateAnimationList()
                .LinearFadeIn(300, FillBehavior.Stop));
            tlList.ContainingObject = this;
            tlList.Begin();
        }

        /// <summary>
        /// Fades the popup out and collapses it. With openStore, Windows 8 and later open the store
        /// protocol link, and older systems open a web order page.
        /// </summary>
        private void HideRateUsPopup(Boolean openStore = false)
        {
            rateUsPopup.CreateAnimationList(this)
                .LinearFadeOut(300)
                .Begin((s, e) =>
                {
                    rateUsPopup.Visibility = Visibility.Collapsed;
                    if (openStore)
                    {
                        if (SystemInfo.OsVersion >= OSVersion.Windows8)
                        {
                            ProcessHelper.SafeStartProcess(new Process() { StartInfo = new ProcessStartInfo("microsoft.windows.store:navigate?appid=YOUR_STORE_APP_ID", "-storeapp") });
                        }
                        else
                        {
                            ProcessHelper.SafeStartBrowserLink("http://www.vendor.example/services/Orders/Finalize/113067");
                        }
                    }
                }
            );
        }

        /// <summary>
        /// Records the rating before the fade, so the flag is set whatever happens when the store
        /// is opened.
        /// </summary>
        private void rateWin8Btn_Click(object sender, RoutedEventArgs e)
        {
            SetIsAlreadyRated();
            HideRateUsPopup(true);
        }

        /// <summary>
        /// Only hides the popup; it can appear again on a later scheduled launch.
        /// </summary>
        private void remindLaterBtn_Click(object sender, RoutedEventArgs e)
        {
            HideRateUsPopup();
        }

        private void neverShowRateBtn_Click(object sender, RoutedEventArgs e)
        {
            SetIsAlreadyRated();
            HideRateUsPopup();
        }

        /// <summary>
        /// Opens a fixed order page and ignores the hyperlink's own target.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            ProcessHelper.SafeStartBrowserLink("http://www.vendor.example/services/Orders/Finalize/117140");
        }
    }
}
