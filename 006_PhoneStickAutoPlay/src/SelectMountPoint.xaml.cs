/*
 * A borderless window where the user picks how a connected device's mount points are set up. The
 * udid constructor chains to the parameterless one, which wires up the callbacks and the icon. It
 * then loads the device's name and icon, checks whether any mount point is jailbroken and
 * subscribes to mount changes. Pressing OK turns the selected combo index into mount requests or a
 * launch of the main app. It then saves the remember choice and closes. The application shuts down
 * once this device reports a mount, or when a UI callback is requested.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Diagnostics;
using Common.WinInterop.Helpers;
using MelreDex.Data;
using MelreDex.Model;
using MelreDex.Mount.Service;
using ActivationClient;
using Support;

namespace PhoneStickAutoPlay {
    /// <summary>
    /// Логика взаимодействия для SelectMountPoint.xaml
    /// </summary>
    public sealed partial class SelectMountPoint {
        /// <summary>
        /// Set only when one of the device's mount points is of type Jailbroken. It changes the
        /// second request made for option 3 and the label of twoMountPointsItem.
        /// </summary>
        private bool isJailbroken;
        /// <summary>
        /// Stays empty unless the udid constructor runs. OnMounting and the mount requests compare
        /// against it.
        /// </summary>
        private string UDID = string.Empty;

        public SelectMountPoint() {
            InitializeComponent();

            // Any UI callback request shuts the helper down.
            if (SessionHub.Checks.IsAvailable()) {
                SessionHub.Checks.UICallbackRequested += OnUICallbackRequested;
            }

            // The result is ignored here. The udid constructor calls Connect again and checks it.
            ServiceUsbDeviceManager.Current.Connect();

            if (SystemInfo.OsVersion >= OSVersion.WindowsVista) {
                try {
                    // The window icon is set only on Vista or later. The empty catch keeps the
                    // default icon if this resource fails to load.
                    var uri = new Uri("/icon.png", UriKind.RelativeOrAbsolute);
                    Icon = BitmapFrame.Create(uri);
                }
                catch {
                }
            }
        }

        public SelectMountPoint(string udid)
            : this() {
            UDID = udid;

            if (!ServiceUsbDeviceManager.Current.Connect()) {
                // Shutdown is only queued, so construction goes on: isJailbroken stays false and
                // the MountPointChanged handler is still attached.
                App.Current.Shutdown();
            }
            else {
                var dev = ServiceUsbDeviceManager.Current.WmdcDevice(udid);
                DeviceIcon = new BitmapImage(new Uri(GetIconNameForDevice(dev.ModelType), UriKind.RelativeOrAbsolute));
                DeviceName = dev.Name;

                var points = ServiceUsbDeviceManager.Current.GetListOfMountPoints(udid);
                // Stops at the first jailbroken point, since one is enough to set the flag.
                foreach(var point in points.MountPoints) {
                    if (point.Type == MountPointType.Jailbroken) {
                        isJailbroken = true;
                        break;
                    }
                }
            }

            if (isJailbroken) {
                twoMountPointsItem.Content = "2. Восстановление";
            }

            // Get Mounting Events
            ServiceUsbDeviceManager.Current.MountPointChanged += OnMounting;
        }

        public static readonly DependencyProperty DeviceIconProperty = DependencyProperty.Register("DeviceIcon", typeof(ImageSource), typeof(SelectMountPoint), new UIPropertyMetadata(null));
        public static readonly DependencyProperty DeviceNameProperty = DependencyProperty.Register("DeviceName", typeof(String), typeof(SelectMountPoint), new UIPropertyMetadata(""));


        public ImageSource DeviceIcon {
            get { return (ImageSource)GetValue(DeviceIconProperty); }
            set { SetValue(DeviceIconProperty, value); }
        }

        public string DeviceName {
            get { return (string)GetValue(DeviceNameProperty); }
            set { SetValue(DeviceNameProperty, value); }
        }

        private void controlBox_CloseInvoked() {
            this.Close();
        }

        private void Grid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            this.DragMove();
        }

        /// <summary>
        /// Example: if GetModelPrefix returns "P", the result is "/Images/Icons/P.ico".
        /// </summary>
        public static string GetIconNameForDevice(MelreDex.Data.DeviceModelType modelType) {
            string modelNumber = DeviceIconResolver.GetModelPrefix(modelType);
            return string.Format(@"/Images/Icons/{0}.ico", modelNumber);
        }

        private void okBtn_Click(object sender, RoutedEventArgs e) {
            // Index 0 does nothing, and indexes 4 and 5 both start the main app. Index 3 sends two
            // requests in order: AppleNormal first, then Jailbroken or AppleInsecure.
            switch (mountCmb.SelectedIndex) {
                case 1:
                    MountPoint(MountPointType.Mounting);
                    break;
                // Restore
                case 2:
                    MountPoint(MountPointType.Restore);
                    break;
                // Two mount points
                case 3:
                    MountPoint(MountPointType.AppleNormal);
                    MountPoint(isJailbroken ? MountPointType.Jailbroken : MountPointType.AppleInsecure);
                    break;
                case 4:
                    StartMainApp();
                    break;
                case 5:
                    StartMainApp();
                    break;
                case 0:
                    break;
            }

            Hide();
            // Runs for every index, 0 included. An indeterminate checkbox (null) counts as false.
            ServiceUsbDeviceManager.Current.SetRemountOnConnect(UDID, rememberChb.IsChecked == true);
            Close();
        }

        private void MountPoint(MountPointType mountPointType) {
            // Mounted = true turns each call into a request to mount the given type on this
            // window's device.
            var args = new MountPointInfo() {
                Udid = UDID,
                Mounted = true,
                Type = mountPointType
            };
            ServiceUsbDeviceManager.Current.ChangeMountPoint(args);
        }
        private void StartMainApp() {
            // The UDID is quoted so it stays a single argument after /SelectDevice.
            var app = new ProcessStartInfo("PhoneStick.exe", "/SelectDevice \"" + UDID + "\"");
            // Process.Start can return null, and the null-conditional avoids a call on it. Dispose
            // only frees the handle and leaves the new process running.
            Process.Start(app)?.Dispose();
        }

        private static void OnUICallbackRequested(string[] args) {
            // Invoke runs Shutdown on the application's dispatcher thread, because Application
            // members must be used from that thread.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Common.Core.Action)(() => Application.Current.Shutdown()));
        }

        private void OnMounting(MountPointInfo mountPoint) {
            // Unmount events and events for other devices are ignored, so only a completed mount
            // of this device ends the helper.
            if (mountPoint.Mounted && UDID == mountPoint.Udid) {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Common.Core.Action)(() => Application.Current.Shutdown()));
            }
        }
    }
}
