/*
 * A WPF settings panel that keeps three checkboxes (autoplay prompt, tray app, extended logs) in
 * step with a settings service client, and shows update state from the application updater. The
 * constructor connects once, loads the current values into the checkboxes and only then sets the
 * guard flags, so later user clicks are forwarded to the service. Change events from the service
 * are queued onto the UI thread and clear the matching flag while they set the checkbox, so the
 * value is not sent back. Updater events set two dependency properties, and
 * DateTimeToLastCheckDate turns the last check time into display text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Common.WinInterop.ManagedProgram;
using ActivationClient;
using MelreDex.Mount.Service;
using Common.WinInterop.Logging;
using Logger = Common.Core.Logging.Logger;
using System.Collections.Generic;
using Brushes = System.Windows.Media.Brushes;
using MessageBox = System.Windows.MessageBox;
using System.Globalization;

namespace PhoneStick.MainControls
{
    public sealed partial class SettingsPanel : ContentPanelBase
    {
        #region Fields

        /// <summary>
        /// Each flag stays false until its checkbox has been loaded from the service. While it is
        /// false, the Checked and Unchecked handlers send nothing, so setting the box from code
        /// does not write to the service.
        /// </summary>
        private bool isUserChangeAsk;
        private bool isUserChangeTray;
        private bool isUserChangeLogs;
        /// <summary>
        /// These are dependency properties so that XAML bindings refresh when they change. A null
        /// date means no check is known, which the converter shows as "Never".
        /// </summary>
        public readonly static DependencyProperty LastUpdateCheckDateProperty =
            DependencyProperty.Register("LastUpdateCheckDate", typeof(DateTime?), typeof(SettingsPanel));
        public readonly static DependencyProperty UpdateAvailableProperty =
            DependencyProperty.Register("UpdateAvailable", typeof(bool), typeof(SettingsPanel), new UIPropertyMetadata(false));
        #endregion


        #region Properties

        public DateTime? LastUpdateCheckDate {
            get { return (DateTime?)GetValue(LastUpdateCheckDateProperty); }
            set { SetValue(LastUpdateCheckDateProperty, value); }
        }

        public bool UpdateAvailable {
            get { return (bool)GetValue(UpdateAvailableProperty); }
            set { SetValue(UpdateAvailableProperty, value); }
        }
        #endregion


        #region Ctor

        public SettingsPanel() {
            InitializeComponent();
            InitializeConnection();
        }
        #endregion
        public void InitializeConnection() {
            // If the connection fails, nothing is loaded, the flags stay false, toggles never
            // reach the service, and the updater is not wired up.
            if (SettingsServiceClient.Current.Connect() == false)
                return;

            askAboutNewDevice.IsChecked = SettingsServiceClient.Current.GetShowAutoPlay();
            // The flag is set after the assignment because setting IsChecked raises Checked or
            // Unchecked right away.
            isUserChangeAsk = true;

            showTray.IsChecked = SettingsServiceClient.Current.GetShowTrayApp();
            isUserChangeTray = true;

            extendLogs.IsChecked = SettingsServiceClient.Current.GetEnableExtendedLogs();
            isUserChangeLogs = true;

            SettingsServiceClient.Current.ShowAutoPlayChanged += Current_ShowAutoPlayChanged;
            SettingsServiceClient.Current.ShowTrayAppChanged += Current_ShowTrayAppChanged;

            // When the updater is not initialized, the properties keep their defaults: false and
            // null.
            if (ApplicationUpdater.Current.IsInitialized == false)
                return;

            UpdateAvailable = ApplicationUpdater.Current.UpdateAvailable;
            LastUpdateCheckDate = ApplicationUpdater.Current.LastCheckDate;

            // Updater events may arrive on another thread. Invoke runs the property change on the
            // dispatcher thread, which dependency properties need, and blocks the raising thread
            // until it is done.
            ApplicationUpdater.Current.NewVersionAvailable += version => Dispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.Normal, new Common.Core.Action(() => {
                    UpdateAvailable = true;
                }));

            ApplicationUpdater.Current.LastCheckDateChanged += dateTime => Dispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.Normal, new Common.Core.Action(() => {
                    LastUpdateCheckDate = dateTime;
                }));
        }

        void Current_ShowTrayAppChanged(bool newValue)
        {
            // BeginInvoke queues the update without waiting. The flag is cleared around the
            // assignment so the resulting Checked or Unchecked event is not echoed to the service.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Common.Core.Action)(() =>
            {
                isUserChangeTray = false;
                showTray.IsChecked = newValue;
                isUserChangeTray = true;
            }));
        }

        void Current_ShowAutoPlayChanged(bool newValue)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Common.Core.Action)(() =>
            {
                isUserChangeAsk = false;
                askAboutNewDevice.IsChecked = newValue;
                isUserChangeAsk = true;
            }));
        }

        /// <summary>
        /// Runs for both user clicks and code changes, and the flag tells them apart.
        /// </summary>
        void askAboutNewDevice_Checked(object sender, RoutedEventArgs e)
        {
            if (isUserChangeAsk == false) return;
            SettingsServiceClient.Current.SetShowAutoPlay(true);
        }

        void askAboutNewDevice_Unchecked(object sender, RoutedEventArgs e)
        {
            if (isUserChangeAsk == false) return;
            SettingsServiceClient.Current.SetShowAutoPlay(false);
        }

        void showTray_Checked(object sender, RoutedEventArgs e)
        {
            if (isUserChangeTray == false) return;
            SettingsServiceClient.Current.SetShowTrayApp(true);
        }

        void showTray_Unchecked(object sender, RoutedEventArgs e)
        {
            if (isUserChangeTray == false) return;
            SettingsServiceClient.Current.SetShowTrayApp(false);
        }

        private void saveBtn_Click(object sender, RoutedEventArgs e)
        {

        }

        void discardBtn_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// The install only runs when the updater is initialized, and any exception is dropped so
        /// the click cannot bring down the UI.
        /// </summary>
        private void installUpdateBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ApplicationUpdater.Current.IsInitialized)
                    ApplicationUpdater.Current.InstallUpdate();
            }
            catch { }
        }

        /// <summary>
        /// There is no guard flag here, so any change to IsChecked can run this handler, including
        /// the one made in InitializeConnection.
        /// </summary>
        void extendLogs_Checked(object sender, RoutedEventArgs e)
        {
            // The level is changed only when the current logger is a file logger, but the
            // setting is stored either way.
            var logger = Logger.CurrentLogger as LoggerToTextFile;
            if (logger != null)
                logger.LoggerTreshold = Common.Core.Logging.LogMessageLevel.Extended;

            SettingsServiceClient.Current.SetEnableExtendedLogs(true);
        }

        void extendLogs_Unchecked(object sender, RoutedEventArgs e)
        {
            var logger = Logger.CurrentLogger as LoggerToTextFile;
            if (logger != null)
                logger.LoggerTreshold = Common.Core.Logging.LogMessageLevel.Normal;

            SettingsServiceClient.Current.SetEnableExtendedLogs(false);
        }
    }

    /// <summary>
    /// A one-way binding converter that builds the text for the last update check.
    /// </summary>
    public sealed class DateTimeToLastCheckDate : System.Windows.Data.IValueConverter
    {
        public static string RelativeDate(DateTime theDate)
        {
            Dictionary<long, string> thresholds = new Dictionary<long, string>();
            // Values are in seconds. The largest product, day * 365 = 31,536,000, fits in an int.
            int minute = 60, hour = 60 * minute, day = 24 * hour;
            thresholds.Add(60, "{0} seconds ago");
            thresholds.Add(minute * 2, "a minute ago");
            thresholds.Add(45 * minute, "{0} minutes ago");
            thresholds.Add(120 * minute, "an hour ago");
            thresholds.Add(day, "{0} hours ago");
            thresholds.Add(day * 2, "yesterday");
            thresholds.Add(day * 30, "{0} days ago");
            thresholds.Add(day * 365, "{0} months ago");
            thresholds.Add(long.MaxValue, "{0} years ago");
            // One tick is 100 ns, so dividing by 10,000,000 gives whole elapsed seconds. A future
            // date gives a negative value, which falls under the first key.
            long since = (DateTime.Now.Ticks - theDate.Ticks) / 10000000;
            // Picks the first key, in enumeration order, that is greater than the elapsed seconds.
            // The keys are added in ascending order.
            foreach (long threshold in thresholds.Keys)
            {
                if (since < threshold)
                {
                    TimeSpan t = new TimeSpan(DateTime.Now.Ticks - theDate.Ticks);
                    // The count is picked separately from the key. For example, 11,400 seconds (3
                    // h 10 min) first passes the 86,400 key and gives "3 hours ago". For 40 days,
                    // the elapsed seconds fall under day * 365, and 40 / 30 gives "1 months ago".
                    // Templates with no {0} ignore the argument.
                    return string.Format(thresholds[threshold], (t.Days >= 365 ? t.Days / 365 : (t.Days >= 30 ? t.Days / 30 : (t.Days > 0 ? t.Days : (t.Hours > 0 ? t.Hours : (t.Minutes > 0 ? t.Minutes : (t.Seconds > 0 ? t.Seconds : 0)))))));
                }
            }
            return "";
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The culture argument is ignored. Date and time use invariant dd.MM.yyyy and 24-hour
            // HH:mm:ss.
            string _out = "Last check for updates: ";
            if (value == null)
                return _out + "Never";
            DateTime? datetime = (DateTime?)value;
            string format = _out + "{0} ({1} at {2})";
            return string.Format(format, RelativeDate(datetime.Value), datetime.Value.ToString("dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture), datetime.Value.ToString("HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The binding is display-only, so converting text back to a date is refused.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
