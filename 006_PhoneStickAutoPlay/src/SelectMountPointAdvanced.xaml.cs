/*
 * A window that lets the user choose how a connected device is mounted: as a removable disk, a
 * network drive or a USB device. The udid constructor connects to the USB device manager, fills in
 * the device's name, icon and images, and subscribes to its connection and mount-point events. The
 * OK button works in two clicks: the first reveals the remember-my-choice option, and the second
 * saves that choice and asks the manager to mount each selected type. Each requested type is kept
 * in a locked per-device list. Mount notifications open Explorer and may show a tutorial before
 * removing the type, and the window closes when the list empties. On first render a persisted run
 * counter and registry flags decide whether a promotional popup appears.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Common.Core;
using Common.Core.ConverterPrimitives;
using MelreDex.Activation;
using MelreDex.Controls;
using MelreDex.Data;
using MelreDex.Model;
using MelreDex.Mount.Service;
using MelreDex.Presenters;
using ActivationClient;
using MelreDex.Windows;
using Common.UI.Animations;
using Common.UI.Animations.Easing;
using Common.UI.ControlExtenders;
using Common.UI.Controls;
using Common.UI.Helpers;
using Common.WinInterop.Helpers;
using PhoneStick.Controls;
using PhoneStick.Localization;
using PhoneStick.Windows;
using PhoneStickAutoPlay.Controls;
using Support;

namespace PhoneStickAutoPlay
{
    public sealed partial class SelectMountPointAdvanced
    {
        /// <summary>
        /// Stage flag for okBtn_Click: false until the first click has revealed the
        /// remember-my-choice toggle, and then the next click mounts.
        /// </summary>
        private bool isRememberChoiceShown;
        /// <summary>
        /// Device id this window serves; it is matched against connection events and sent with
        /// every mount request. The parameterless constructor leaves it empty.
        /// </summary>
        private string UDID = string.Empty;

        /// <summary>
        /// Shared setup for both constructors; the udid constructor chains here first, so controls
        /// exist before it touches img1, devName or oneGBLbl.
        /// </summary>
        public SelectMountPointAdvanced()
        {
            this.InitializeComponent();
            // Any UI callback request from SessionHub shuts the whole application down (see
            // App_UICallbackRequested), so the handler is attached only when that channel is
            // available.
            if (SessionHub.Checks.IsAvailable())
            {
                SessionHub.Checks.UICallbackRequested += App_UICallbackRequested;
            }

            // Icon load failures are swallowed, so a bad resource only leaves the window with its
            // default icon.
            if (SystemInfo.OsVersion >= OSVersion.Windows7)
            {
                try
                {
                    var uri = new System.Uri(PhoneStick.Properties.Resources.PhoneStickIcon, UriKind.RelativeOrAbsolute);
                    this.Icon = BitmapFrame.Create(uri);
                }
                catch
                {
                }
            }

            // handledEventsToo is true so the press-and-release animation still runs after the
            // list items have marked the mouse events as handled during selection. Button-down and
            // button-up share one handler, which tells them apart by RoutedEvent.
            pointsList.AddHandler(ListViewItem.MouseLeftButtonDownEvent,
              new MouseButtonEventHandler(MountPointSelector_MouseLeftButtonDown), true);
            pointsList.AddHandler(ListViewItem.MouseLeftButtonUpEvent,
              new MouseButtonEventHandler(MountPointSelector_MouseLeftButtonDown), true);
            pointsList.AddHandler(ListViewItem.MouseMoveEvent,
              new MouseEventHandler(MountPointSelector_MouseHover), true);
            pointsList.AddHandler(ListViewItem.MouseLeaveEvent,
             new MouseEventHandler(MountPointSelector_MouseHover), true);

            // While the process named by Const.Localhelp is running, the social popup is
            // suppressed for this window's lifetime whatever the run counter says.
            if (ProcessHelper.ProcessExists(Const.Localhelp, -1))
            {
                canShowFacebookPopup = false;
            }
        }


        /// <summary>
        /// Main entry for a specific device. If the device manager cannot be reached, the
        /// application is asked to shut down; otherwise the device's details fill the title, name
        /// text and icon.
        /// </summary>
        public SelectMountPointAdvanced(string udid)
            : this()
        {
            this.UDID = udid;

            // Shutdown is asynchronous, so execution continues past this branch and still
            // subscribes to the device manager's events.
            if (!ServiceUsbDeviceManager.Current.Connect())
            {
                App.Current.Shutdown();
            }
            else
            {
                // deviceInfo supplies ModelType for the icon and Name for both the disc title and
                // the window title.
                var deviceInfo = ServiceUsbDeviceManager.Current.WmdcDevice(udid);
                // Versions such as 7.0 and later select the alternate selector images; older
                // devices keep the images set in XAML.
                this.IsIos7 = ServiceUsbDeviceManager.Current.GetIosVersion(udid) >= new Version(7, 0);
                if (IsIos7)
                {

                    this.img1.PointImage = BitmapFrame.Create(new Uri("/PhoneStickAutoPlay;component/resources/white_screen_place_tip-ios7-1.png", UriKind.Relative));
                    this.img2.PointImage = BitmapFrame.Create(new Uri("/PhoneStickAutoPlay;component/resources/white_screen_place_tip-ios7-2.png", UriKind.Relative));
                    this.img3.PointImage = BitmapFrame.Create(new Uri("/PhoneStickAutoPlay;component/resources/white_screen_place_tip-ios7-3.png", UriKind.Relative));
                }

                // The icon path is built from the model type; see GetIconNameForDevice for the
                // resulting pack URI.
                this.DeviceIcon = new BitmapImage(new Uri(GetIconNameForDevice(deviceInfo.ModelType), UriKind.RelativeOrAbsolute));

                var appName = ComponentNames.MainComponentName;
                // The localized format string receives the device name and the main component name
                // as its two arguments.
                this.DeviceName = String.Format(PhoneStickLocalizedResources.Current.SelectMountPoint_DiscTitle, deviceInfo.Name, appName);
                TextBlockExtender.SetTextForInlines(devName, DeviceName);

                Title = String.Format(PhoneStickLocalizedResources.Current.SelectMountPoint_Title, deviceInfo.Name, appName);
            }

            if (SettingsServiceClient.Current.Connect())
            {
                // After an update both tutorials are marked as shown for this user, so later
                // mounts and the popup checks treat them as already seen.
                if (SettingsServiceClient.Current.IsUpdated())
                {
                    PresenterHelper.Current.SetNetworkTutorialShown(Environment.UserName, true);
                    PresenterHelper.Current.SetDiskTutorialShown(Environment.UserName, true);
                }
            }

            // These subscriptions are removed when the window closes (OnClosed).
            ServiceUsbDeviceManager.Current.DeviceConnectionStateChanged += Current_DeviceConnectionStateChanged;
            // TryRunOpenExplorer is the second half of the mount flow that MountPoint starts.
            ServiceUsbDeviceManager.Current.MountPointChanged += TryRunOpenExplorer;

            if (MountServiceClient.Current.Connect())
            {
                var diskSpace = MountServiceClient.Current.GetTransferredBytesCount();
                // Free space is the reserved bytes minus the transferred bytes, clamped at zero.
                // For example, 1000 reserved and 300 transferred gives 700, while 300 reserved and
                // 1000 transferred gives 0 rather than a negative amount.
                long freeBytes = diskSpace.BytesReservedForTransfer < diskSpace.TransferredBytesOfSpaceReservation ? 0L : (long)(diskSpace.BytesReservedForTransfer - diskSpace.TransferredBytesOfSpaceReservation);
                oneGBLbl.Text = BytesCountToStringConverterPrimitive.SafeConvert(freeBytes, PhoneStickLocalizedResources.Current, true, true);
            }
        }

        /// <summary>
        /// Unsubscribes from the singleton device manager so it no longer calls into a closed
        /// window. Without this, a later mount notification could still run TryRunOpenExplorer
        /// here.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            ServiceUsbDeviceManager.Current.DeviceConnectionStateChanged -= Current_DeviceConnectionStateChanged;
            ServiceUsbDeviceManager.Current.MountPointChanged -= TryRunOpenExplorer;
            base.OnClosed(e);
        }

        /// <summary>
        /// Only a disconnect of this window's own device matters. Close is queued on the window's
        /// dispatcher because the event is not handled as a UI-thread call here.
        /// </summary>
        private void Current_DeviceConnectionStateChanged(string deviceUdid, DriveFlags state)
        {
            if (deviceUdid == UDID && !DeviceInfo.IsConnectedState(state))
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Common.Core.Action(Close));
            }
        }

        /// <summary>
        /// The args are ignored: any request shuts the application down. Invoke is synchronous, so
        /// the raising thread waits until Shutdown has been called on the UI thread.
        /// </summary>
        private static void App_UICallbackRequested(string[] args)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Common.Core.Action(() =>
            {
                System.Windows.Application.Current.Shutdown();
            }));
        }

        #region dependency properties

        /// <summary>
        /// Defaults to false; the udid constructor assigns IsIos7 from the device's iOS version.
        /// </summary>
        public static readonly DependencyProperty IsIos7Property = DependencyProperty.Register("IsIos7", typeof(bool), typeof(SelectMountPointAdvanced), new UIPropertyMetadata(false));
        public static readonly DependencyProperty DeviceIconProperty = DependencyProperty.Register("DeviceIcon", typeof(ImageSource), typeof(SelectMountPointAdvanced), new UIPropertyMetadata(null));
        public static readonly DependencyProperty DeviceNameProperty = DependencyProperty.Register("DeviceName", typeof(string), typeof(SelectMountPointAdvanced), new UIPropertyMetadata(String.Empty));
        /// <summary>
        /// Set to true by MountSelectedPoints once at least one mount has been requested; it stays
        /// false when nothing was mounted and the window closes instead.
        /// </summary>
        public static readonly DependencyProperty IsMountingProperty = DependencyProperty.Register("IsMounting", typeof(bool), typeof(SelectMountPointAdvanced), new UIPropertyMetadata(false));

        public ImageSource DeviceIcon
        {
            get { return (ImageSource)GetValue(DeviceIconProperty); }
            set { SetValue(DeviceIconProperty, value); }
        }
        public bool IsIos7
        {
            get { return (bool)GetValue(IsIos7Property); }
            set { SetValue(IsIos7Property, value); }
        }
        public string DeviceName
        {
            get { return (string)GetValue(DeviceNameProperty); }
            set { SetValue(DeviceNameProperty, value); }
        }
        public bool IsMounting
        {
            get { return (bool)GetValue(IsMountingProperty); }
            set { SetValue(IsMountingProperty, value); }
        }
        #endregion

        #region ui handlers

        private void controlBox_CloseInvoked()
        {
            this.Close();
        }

        /// <summary>
        /// Lets the user drag the borderless window by its grid; DragMove must be called while the
        /// left button is down, which this handler guarantees.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Runs in two stages keyed on isRememberChoiceShown. The first click with a selection only
        /// animates the remember-my-choice option into view, and the second click commits.
        /// </summary>
        private void okBtn_Click(object sender, RoutedEventArgs e)
        {

            // An empty selection just closes the window.
            if (this.pointsList.SelectedItems.Count == 0)
            {
                this.Close();
                return;
            }

            // The toggle is frozen before its value is saved, so the stored remount preference
            // matches what is mounted.
            if (isRememberChoiceShown)
            {
                this.rememberMyChoiceToggle.IsHitTestVisible = false;
                this.rememberMyChoiceToggle.IsTabStop = false;
                this.SaveRemountOnConnect();
                this.MountSelectedPoints();
            }
            else
            {
                // Locking the list on the first click keeps the selection fixed while the layout
                // animates and until the second click reads it.
                this.pointsList.IsHitTestVisible = false;
                this.pointsList.IsTabStop = false;

                // Slides the grid to a margin of -158 with a circular ease over 300.
                // FillBehavior.Stop means the animated value is not held after the animation ends,
                // while the list fade and button resize below are held.
                this.listViewGrid.CreateAnimationList(this).EasingMarginSlideTo(300, -158, null, null, null, new CircleEase(), System.Windows.Media.Animation.FillBehavior.Stop).Begin();
                this.pointsList.CreateAnimationList(this).LinearFadeTo(150, 0.3).Begin();
                this.okBtn.Content = PhoneStickLocalizedResources.Current.SelectMountPoint_MountButton;
                this.okBtn.CreateAnimationList(this).EasingSizeSlideTo(300, 141, -1, new CubicEase(), System.Windows.Media.Animation.FillBehavior.HoldEnd).Begin();

                // Setting the flag last means the next click takes the mount branch.
                isRememberChoiceShown = true;
            }
        }

        /// <summary>
        /// Maps list positions to mount types: index 0 is RemovableDisk, 1 is NetworkDrive and 2 is
        /// USBDevice. Items must therefore be MountPointSelector instances in that order.
        /// </summary>
        private void MountSelectedPoints()
        {
            int mountPointCount = 0;

            // Every item is disabled whether or not it was selected, so no selection can change
            // once mounting starts; selected items past index 2 are disabled without being
            // mounted.
            for (int i = 0; i < this.pointsList.Items.Count; i++)
            {

                // Each selected item is marked as mounting before its request is sent, so its own
                // state reflects the pending mount.
                if ((this.pointsList.Items[i] as MountPointSelector).IsSelected && i == 0)
                {
                    (this.pointsList.Items[i] as MountPointSelector).IsMounting = true;
                    mountPointCount++;
                    MountPoint(MountPointType.RemovableDisk);

                }
                if ((this.pointsList.Items[i] as MountPointSelector).IsSelected && i == 1)
                {
                    (this.pointsList.Items[i] as MountPointSelector).IsMounting = true;
                    mountPointCount++;
                    MountPoint(MountPointType.NetworkDrive);

                }
                if ((this.pointsList.Items[i] as MountPointSelector).IsSelected && i == 2)
                {
                    (this.pointsList.Items[i] as MountPointSelector).IsMounting = true;
                    mountPointCount++;
                    MountPoint(MountPointType.USBDevice);
                }

                (this.pointsList.Items[i] as MountPointSelector).IsEnabled = false;
            }

            // If no item at indexes 0 to 2 was selected, there is nothing to wait for and the
            // window closes; otherwise it stays open until RemoveMountPointFromOpenExplorerList
            // empties the pending list.
            if (mountPointCount > 0)
            {
                this.IsMounting = true;
            }
            else
            {
                this.Close();
            }
        }

        /// <summary>
        /// Sends one mount request. Before the first request of a DRM-sensitive type, a modal
        /// warning may be shown.
        /// </summary>
        private void MountPoint(MountPointType mountPointType)
        {
            // The warning appears at most once per window (isDRMMessageShown), only for types
            // listed in ReadWriteAttention.typesWithDRMAttention, and only while the user's
            // GetShowDRMAttention setting returns false.
            if (ReadWriteAttention.typesWithDRMAttention.Contains(mountPointType) && !isDRMMessageShown && !SettingsServiceClient.Current.GetShowDRMAttention(Environment.UserName))
            {
                var warning = new ReadWriteAttention(AttentionKind.DrmWarning)
                {
                    Owner = this,
                    ShowInTaskbar = false,
                };
                // ShowDialog blocks, so the mount request below waits until the user closes the
                // warning.
                warning.ShowDialog();

                isDRMMessageShown = true;
            }

            // Mounted = true asks the manager to mount this type for this device.
            var option = new MountPointInfo
            {
                Udid = this.UDID,
                Mounted = true,
                Type = mountPointType,
            };

            // The type must be recorded before ChangeMountPoint so a fast MountPointChanged
            // notification finds it and opens Explorer.
            AddMountPointToOpenExplorerList(option);
            ServiceUsbDeviceManager.Current.ChangeMountPoint(option);
        }

        /// <summary>
        /// Launches the main application and points it at this device.
        /// </summary>
        private void StartMainApp()
        {
            // For a udid of "abc" this yields the argument string "/SelectDevice abc".
            string processArgs = "/SelectDevice " + this.UDID;
            var startInfo = new ProcessStartInfo(PathResolver.GetFullPath(ComponentNames.MainProcessName + ".exe"), processArgs);
            // The process handle is released at once because nothing here waits on it; the null
            // check covers Process.Start returning no process object.
            Process.Start(startInfo)?.Dispose();
        }

        /// <summary>
        /// The model prefix is substituted into a pack URI inside this assembly; a prefix of "abc"
        /// gives "/PhoneStickAutoPlay;component/logos/abc_stick_logo_t.png".
        /// </summary>
        private string GetIconNameForDevice(DeviceModelType modelType)
        {
            string iconPrefix = DeviceIconResolver.GetModelPrefix(modelType);

            return String.Format("/PhoneStickAutoPlay;component/logos/{0}_stick_logo_t.png", iconPrefix);
        }

        /// <summary>
        /// Opens the main application and stores the current remember-my-choice state; this window
        /// itself stays open.
        /// </summary>
        private void LabelWithLink_Click(object sender, MouseButtonEventArgs e)
        {
            this.StartMainApp();
            this.SaveRemountOnConnect();
        }

        /// <summary>
        /// Persists the toggle's state as the device's remount-on-connect preference, whichever
        /// stage the window is in.
        /// </summary>
        private void SaveRemountOnConnect()
        {
            ServiceUsbDeviceManager.Current.SetRemountOnConnect(this.UDID, rememberMyChoiceToggle.IsToggled);
        }

        /// <summary>
        /// Gives the pressed selector a quick scale-down and scales it back on release. The
        /// animation is held at its end value, so the item stays at 0.95 until a button-up arrives.
        /// </summary>
        private void MountPointSelector_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var mountSelector = e.Source as MountPointSelector;

            if (mountSelector != null)
            {
                // A button-down scales to 0.95 on both axes; any other event routed here, which is
                // the button-up, returns the scale to 1.0.
                mountSelector.CreateAnimationList(this).EasingRenderScaleTo(50,
                  e.RoutedEvent == MountPointSelector.MouseLeftButtonDownEvent ? 0.95 : 1.0,
                  e.RoutedEvent == MountPointSelector.MouseLeftButtonDownEvent ? 0.95 : 1.0,
                  new CircleEase(), System.Windows.Media.Animation.FillBehavior.HoldEnd).Begin();
            }


        }

        private void MountPointSelector_MouseHover(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Pending mounts per device whose completion should open Explorer. When the last entry is
        /// removed the window closes. The UI thread adds and the mount-notification threads read
        /// and remove, so every use locks it.
        /// </summary>
        private Dictionary<string, List<MountPointType>> udidToOpenExplorer = new Dictionary<string, List<MountPointType>>();

        /// <summary>
        /// Records a pending type under the device's udid, creating the per-device list on first
        /// use. Adding the same type twice stores it twice.
        /// </summary>
        private void AddMountPointToOpenExplorerList(MountPointInfo mountPoint)
        {
            lock (udidToOpenExplorer)
            {
                if (udidToOpenExplorer.ContainsKey(mountPoint.Udid))
                {
                    var mountlist = udidToOpenExplorer[mountPoint.Udid];
                    mountlist.Add(mountPoint.Type);
                }
                else
                {
                    udidToOpenExplorer.Add(mountPoint.Udid, new List<MountPointType>() { mountPoint.Type });
                }
            }
        }

        /// <summary>
        /// Drops one pending type and, once no device has any pending type left, queues the
        /// window's close.
        /// </summary>
        private void RemoveMountPointFromOpenExplorerList(MountPointInfo mountPoint)
        {
            lock (udidToOpenExplorer)
            {
                if (udidToOpenExplorer.ContainsKey(mountPoint.Udid))
                {
                    var mountlist = udidToOpenExplorer[mountPoint.Udid];
                    // List.Remove deletes a single occurrence, so a type added twice needs two
                    // completed mounts before it is gone.
                    mountlist.Remove(mountPoint.Type);

                    // Empty per-device lists are removed so that the dictionary count reflects
                    // only devices that still have pending mounts.
                    if (mountlist.Count == 0)
                    {
                        udidToOpenExplorer.Remove(mountPoint.Udid);
                    }

                    if (udidToOpenExplorer.Count == 0)
                    {
                        // BeginInvoke because removal happens on the mount-notification thread. The
                        // count is read again on the UI thread, which adds every selected type before
                        // it runs this, so a mount that finishes first does not close the window.
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Common.Core.Action(() =>
                        {
                            if (udidToOpenExplorer.Count == 0)
                            {
                                Close();
                            }
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// Handles a mount-point change from the device manager. It acts only on successful mounts
        /// of types this window requested for a device it knows, opening Explorer, possibly showing
        /// a tutorial, and then removing the pending entry.
        /// </summary>
        private void TryRunOpenExplorer(MountPointInfo mountPoint)
        {
            if (mountPoint.Mounted)
            {
                List<MountPointType> mountlist;
                lock (udidToOpenExplorer)
                {
                    // The list is copied under the lock and the lock is released, so the slow work
                    // below (starting Explorer, waiting for a tutorial) never blocks the UI thread
                    // from adding entries.
                    mountlist = udidToOpenExplorer.ContainsKey(mountPoint.Udid) ? new List<MountPointType>(udidToOpenExplorer[mountPoint.Udid]) : null;
                }
                // Notifications for other devices, or for types this window did not request, fall
                // through without touching the pending list.
                if (mountlist != null)
                {
                    if (mountlist.Contains(mountPoint.Type))
                    {
                        // Both flags default to true, so if the settings service cannot be reached
                        // no tutorial is shown.
                        bool diskTutorialShown = true;
                        bool networkTutorialShown = true;

                        if (SettingsServiceClient.Current.Connect())
                        {
                            diskTutorialShown = PresenterHelper.Current.IsDiskTutorialShown(Environment.UserName);
                            networkTutorialShown = PresenterHelper.Current.IsNetworkTutorialShown(Environment.UserName);
                        }

                        // A '\0' drive letter means there is no drive root to open; the entry is
                        // still removed below so the window can close.
                        if (mountPoint.DriveLetter != '\0')
                        {
                            var mountedPath = mountPoint.DriveLetter + ":\\";

                            ProcessHelper.SafeStartProcess(new Process
                            {
                                StartInfo = new ProcessStartInfo(mountedPath),
                            });
                        }

                        // At most one tutorial thread is started, because a notification carries a
                        // single type.
                        Thread th = null;
                        if (mountPoint.Type == MountPointType.RemovableDisk && !diskTutorialShown)
                        {
                            th = new Thread(new ThreadStart(DiskTutorialThread));

                            th.IsBackground = true; th.Start();

                        }

                        if (mountPoint.Type == MountPointType.NetworkDrive && !networkTutorialShown)
                        {
                            th = new Thread(new ThreadStart(NetworkTutorialThread));

                            th.IsBackground = true; th.Start();
                        }

                        // Join waits until the tutorial dialog has been closed, because the
                        // tutorial thread invokes it synchronously on the UI dispatcher. The
                        // pending entry, and with it the window, is therefore kept until the user
                        // dismisses the tutorial.
                        if (th != null)
                        {
                            th.Join();
                        }

                        // Removal comes last so that the window's close is not queued until
                        // Explorer has been started and any tutorial has finished.
                        RemoveMountPointFromOpenExplorerList(mountPoint);
                    }
                }
            }
        }

        #endregion

        #region rate us popup
        /// <summary>
        /// Persisted run count for this start, read by the two schedule checks below; it is 0 until
        /// content is rendered.
        /// </summary>
        private int currentProgramRunNumber = 0;

        /// <summary>
        /// On first render, this bumps the stored "AppsStart" counter and decides which popup, if
        /// any, to show. Unactivated installs may get the social popup, and activated ones on
        /// Windows 8 or later may get the rate-us popup.
        /// </summary>
        private void autoPlayElement_ContentRendered(object sender, EventArgs e)
        {
            // Read, increment and write back; a stored 4 becomes 5, and the 5 is used for this
            // run's checks.
            currentProgramRunNumber = PresenterHelper.Current.GetValueByName("AppsStart");
            currentProgramRunNumber++;
            PresenterHelper.Current.SetValueByName("AppsStart", currentProgramRunNumber);

            bool diskTutorialShown = true;
            bool networkTutorialShown = true;

            if (SettingsServiceClient.Current.Connect())
            {
                diskTutorialShown = PresenterHelper.Current.IsDiskTutorialShown(Environment.UserName);
                networkTutorialShown = PresenterHelper.Current.IsNetworkTutorialShown(Environment.UserName);
            }

            // Both popups also require both tutorials to have been seen, so a popup never appears
            // before a user has been shown either tutorial.
            bool canShowRateUs = ShowRateUsPopupOnThisProgramNumber() && diskTutorialShown && networkTutorialShown;
            bool canShowFacebook = ShowFacebookPopupOnThisProgramNumber() && diskTutorialShown && networkTutorialShown;

            // Activation picks exactly one branch. For example, run 5 is on the social schedule
            // (2, 3, 5, 8...) but not the rate schedule (7, 8, 10...), so only an unactivated
            // install sees a popup on that run.
            if (!ActivationPresenter.Current.IsActivated)
            {
                if (canShowFacebookPopup && canShowFacebook && !this.IsFacebookOff())
                {
                    this.ShowFacebookPopup();
                }
            }
            else if (canShowRateUs && SystemInfo.OsVersion >= OSVersion.Windows8 && !this.IsAlreadyRated())
            {
                this.ShowRateUsPopup();
            }
        }

        #region facebook
        /// <summary>
        /// Limits the DRM warning in MountPoint to one showing per window.
        /// </summary>
        bool isDRMMessageShown;
        /// <summary>
        /// Cleared in the constructor when the Const.Localhelp process is running, which suppresses
        /// the social popup for this window.
        /// </summary>
        private bool canShowFacebookPopup = true;

        /// <summary>
        /// Schedule of 2 plus the triangular numbers: i = 0, 1, 2, 3 give 2, 3, 5, 8, and the last
        /// value, at i = 99, is 4952. It returns true only when the current run number is in that
        /// set.
        /// </summary>
        private bool ShowFacebookPopupOnThisProgramNumber()
        {
            List<int> runNumbers = new List<int>();
            int num = 2;
            for (int i = 0; i < 100; i++)
            {
                num += i;
                runNumbers.Add(num);
            }

            return runNumbers.Contains(currentProgramRunNumber);
        }

        /// <summary>
        /// Fades the popup in after a 300 delay. When that finishes, each inner element starts 20
        /// to the right and slides to 0 while fading in, with start delays of 200, 400, 600, 1000
        /// and 1200 so they appear one after another.
        /// </summary>
        private void ShowFacebookPopup()
        {
            var animEase = new CircleEase();

            this.likeFacebookPopup.Visibility = System.Windows.Visibility.Visible;

            var animList = new TimelineList().Wait(300)
                .CombineSequantial(likeFacebookPopup.CreateAnimationList().LinearFadeIn(300));

            animList.ContainingObject = this;
            animList.Begin((s, e) =>
            {
                RenderTransformExtender.FindOrAddRenderTransform<TranslateTransform>(lbl1).X = 20;
                var animList1 = new TimelineList().Wait(200)
                    .CombineSequantial(lbl1.CreateAnimationList().EasingRenderTranslationSlideTo(300, 0, null, animEase).LinearFadeIn(300));
                animList1.ContainingObject = this;
                animList1.Begin();

                RenderTransformExtender.FindOrAddRenderTransform<TranslateTransform>(lbl2).X = 20;
                var animList2 = new TimelineList().Wait(400)
                    .CombineSequantial(lbl2.CreateAnimationList().EasingRenderTranslationSlideTo(300, 0, null, animEase).LinearFadeIn(300));
                animList2.ContainingObject = this;
                animList2.Begin();

                RenderTransformExtender.FindOrAddRenderTransform<TranslateTransform>(imgBlock).X = 20;
                var animList3 = new TimelineList().Wait(600)
                    .CombineSequantial(imgBlock.CreateAnimationList().EasingRenderTranslationSlideTo(300, 0, null, animEase).LinearFadeIn(300));
                animList3.ContainingObject = this;
                animList3.Begin();

                RenderTransformExtender.FindOrAddRenderTransform<TranslateTransform>(remindBlock).X = 20;
                var animList4 = new TimelineList().Wait(1000)
                    .CombineSequantial(remindBlock.CreateAnimationList().EasingRenderTranslationSlideTo(300, 0, null, animEase).LinearFadeIn(300));
                animList4.ContainingObject = this;
                animList4.Begin();

                RenderTransformExtender.FindOrAddRenderTransform<TranslateTransform>(doNotShowBlock).X = 20;
                var animList5 = new TimelineList().Wait(1200)
                    .CombineSequantial(doNotShowBlock.CreateAnimationList().EasingRenderTranslationSlideTo(300, 0, null, animEase).LinearFadeIn(300));
                animList5.ContainingObject = this;
                animList5.Begin();
            });
        }

        /// <summary>
        /// Collapses the popup only after the fade-out completes, so it stays hit-testable during
        /// the fade.
        /// </summary>
        private void HideFacebookPopup()
        {
            likeFacebookPopup.CreateAnimationList(this).LinearFadeOut(300).Begin((s, e) =>
            {
                this.likeFacebookPopup.Visibility = System.Windows.Visibility.Collapsed;
            });
        }

        private void getBtn_Click(object sender, RoutedEventArgs e)
        {
            this.FacebookClick();
        }

        private void remindMeLaterBtn_Click(object sender, RoutedEventArgs e)
        {
            this.HideFacebookPopup();
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.FacebookClick();
        }

        /// <summary>
        /// Hides the popup and opens the user's profile page, built from ActivationPresenter's
        /// ShorUserName, through the helper's browser launch.
        /// </summary>
        private void FacebookClick()
        {
            this.HideFacebookPopup();

            var link = String.Format("http://www.facebook.com/{0}", ActivationPresenter.Current.ShorUserName);
            Common.WinInterop.Helpers.ProcessHelper.SafeStartBrowserLink(link);
        }

        private void doNotShowBtn_Click(object sender, RoutedEventArgs e)
        {
            this.HideFacebookPopup();
            this.SetDoNotShowFacebook();
        }



        /// <summary>
        /// Reads the opt-out flag from the product's software key under HKCU, creating the key if
        /// it is absent. Any failure or an unparsable value leaves the result false, so the popup
        /// stays allowed.
        /// </summary>
        private bool IsFacebookOff()
        {
            bool result = false;
            Microsoft.Win32.RegistryKey key = null;
            try
            {
                var softwareKey = RegistryHelper.SafeOpenSubKey(Microsoft.Win32.Registry.CurrentUser, @"SOFTWARE\TorlaNix\PhoneStick", true);
                if (softwareKey == null)
                    softwareKey = RegistryHelper.SafeCreateSubKey(Microsoft.Win32.Registry.CurrentUser, @"SOFTWARE\TorlaNix\PhoneStick");

                key = softwareKey;
                var value = Common.WinInterop.Helpers.RegistryHelper.SafeGetValue(key, "DoNotShowFacebook");
                if (value != null)
                {
                    try
                    {
                        var val = value.ToString();
                        // SetDoNotShowFacebook stores the string "True", which bool.TryParse reads
                        // back as true.
                        bool.TryParse(val, out result);
                    }
                    catch { }
                }
            }
            catch { }
            finally
            {
                if (key != null)
                    key.Close();
            }

            return result;
        }

        /// <summary>
        /// Writes the opt-out as the string form of true under the same HKCU key. Errors are
        /// swallowed, so a failed write only means the popup may appear again.
        /// </summary>
        private void SetDoNotShowFacebook()
        {
            Microsoft.Win32.RegistryKey key = null;
            try
            {
                var softwareKey = RegistryHelper.SafeOpenSubKey(Microsoft.Win32.Registry.CurrentUser, @"SOFTWARE\TorlaNix\PhoneStick", true);
                if (softwareKey == null)
                    softwareKey = RegistryHelper.SafeCreateSubKey(Microsoft.Win32.Registry.CurrentUser, @"SOFTWARE\TorlaNix\PhoneStick");

                key = softwareKey;
                if (key != null)
                {
                    try
                    {
                        key.SetValue("DoNotShowFacebook", true.ToString());
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            catch { }
            finally
            {
                if (key != null)
                    key.Close();
            }
        }
        #endregion

        #region RateUs

        /// <summary>
        /// Schedule of 7 plus the triangular numbers: 7, 8, 10, 13, 17 and so on, up to 4957 at i =
        /// 99. Membership of the current run number decides the rate-us popup.
        /// </summary>
        private bool ShowRateUsPopupOnThisProgramNumber()
        {
            List<int> runNumbers = new List<int>();
            int num = 7;
            for (int i = 0; i < 100; i++)
            {
                num += i;
                runNumbers.Add(num);
            }

            return runNumbers.Contains(currentProgramRunNumber);
        }
        /// <summary>
        /// Same pattern as IsFacebookOff, but for the "IsRated" value; a missing or unreadable
        /// value means not rated.
        /// </summary>
        private bool IsAlreadyRated()
        {
            bool result = false;
            Microsoft.Win32.RegistryKey key = null;
            try
            {
                var softwareKey = RegistryHelper.SafeOpenSubKey(Microsoft.Win32.Registry.CurrentUser, @"SOFTWARE\TorlaNix\PhoneStick", true);
                if (softwareKey == null)
                    softwareKey = RegistryHelper.SafeCreateSubKey(Microsoft.Win32.Registry.CurrentUser, @"SOFTWARE\TorlaNix\PhoneStick");

                key = softwareKey;
                var value = RegistryHelper.SafeGetValue(key, "IsRated");
                if (value != null)
                {
                    try
                    {
                        var val = value.ToString();
                        bool.TryParse(val, out result);
                    }
                    catch { }
                }
            }
            catch { }
            finally
            {
                if (key != null)
                    key.Close();
            }

            return result;
        }

        /// <summary>
        /// Marks the app as rated so IsAlreadyRated returns true and the popup is not offered on
        /// later runs.
        /// </summary>
        private void SetIsAlreadyRated()
        {
            Microsoft.Win32.RegistryKey key = null;
            try
            {
                var softwareKey = RegistryHelper.SafeOpenSubKey(Microsoft.Win32.Registry.CurrentUser, @"SOFTWARE\TorlaNix\PhoneStick", true);
                if (softwareKey == null)
                    softwareKey = RegistryHelper.SafeCreateSubKey(Microsoft.Win32.Registry.CurrentUser, @"SOFTWARE\TorlaNix\PhoneStick");

                key = softwareKey;
                if (key != null)
                {
                    try
                    {
                        key.SetValue("IsRated", true.ToString());
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            catch { }
            finally
            {
                if (key != null)
                    key.Close();
            }
        }

        #region ui

        /// <summary>
        /// Makes the popup visible first so the delayed fade-in has something to render; there is a
        /// 300 wait and then a 300 fade.
        /// </summary>
        private void ShowRateUsPopup()
        {
            this.rateUsPopup.Visibility = System.Windows.Visibility.Visible;
            var animList = new TimelineList().Wait(300)
                .CombineSequantial(rateUsPopup.CreateAnimationList().LinearFadeIn(300));
            animList.ContainingObject = this;
            animList.Begin();
        }

        /// <summary>
        /// With openStore set, the store page is launched only after the fade-out completes and the
        /// popup has collapsed.
        /// </summary>
        private void HideRateUsPopup(bool openStore = false)
        {
            rateUsPopup.CreateAnimationList(this).LinearFadeOut(300).Begin((s2, e2) =>
            {
                this.rateUsPopup.Visibility = System.Windows.Visibility.Collapsed;

                if (openStore)
                    Common.WinInterop.Helpers.ProcessHelper.SafeStartProcess(new System.Diagnostics.Process() { StartInfo = new System.Diagnostics.ProcessStartInfo("http://apps.microsoft.com/windows/app/phonestick/STORE_APP_ID", "/OpenFromStickClient") });

            });


        }

        /// <summary>
        /// The rated flag is written before the store launch, so the popup is suppressed in future
        /// even if the launch does not succeed.
        /// </summary>
        private void rateWin8Btn_Click(object sender, RoutedEventArgs e)
        {
            this.SetIsAlreadyRated();
            this.HideRateUsPopup(true);
        }

        private void remindLaterBtn_Click(object sender, RoutedEventArgs e)
        {
            this.HideRateUsPopup();
        }

        #endregion ui

        #endregion RateUs

        #endregion

        #region tutorials

        /// <summary>
        /// Runs on a background thread. After a one-second pause it synchronously shows the disk
        /// tutorial as a topmost modal window on the UI dispatcher, so this thread and any Join on
        /// it wait until the tutorial closes.
        /// </summary>
        private static void DiskTutorialThread()
        {
            Thread.Sleep(1000);
            App.CurrentApp.Dispatcher.Invoke(DispatcherPriority.Normal, new Common.Core.Action(
               () =>
               {
                   var tutorial = new TutorialWindow(Tutorials.PhoneStick)
                   {
                       Topmost = true,
                   };
                   tutorial.ShowDialog();
                   // The flag is set only after the dialog returns, so closing the application
                   // mid-tutorial leaves it unmarked and it can appear again.
                   PresenterHelper.Current.SetDiskTutorialShown(Environment.UserName, true);
               }));
        }

        /// <summary>
        /// Network-drive counterpart of DiskTutorialThread, with the same one-second delay,
        /// blocking Invoke and marking after close.
        /// </summary>
        private static void NetworkTutorialThread()
        {
            Thread.Sleep(1000);
            App.CurrentApp.Dispatcher.Invoke(DispatcherPriority.Normal, new Common.Core.Action(
               () =>
               {
                   var tutorial = new TutorialWindow(Tutorials.NetworkDrive)
                   {
                       Topmost = true,
                   };
                   tutorial.ShowDialog();
                   PresenterHelper.Current.SetNetworkTutorialShown(Environment.UserName, true);
               }));
        }

        #endregion tutorials
    }
}
