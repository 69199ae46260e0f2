/*
 * A small draggable window that offers to install a pending application update. On Windows 7 or
 * later the constructor loads an info icon from the application's site of origin and ignores any
 * load failure. The static Current property holds one shared instance and discards it once that
 * window reports it is closed. The install button calls ApplicationUpdater.Current only when an
 * update is flagged as available.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Input;
using MelreDex.Controls;
using Common.UI.Controls;
using Common.WinInterop.Helpers;
using ActivationClient;

namespace MelreDex.Windows
{
    public sealed partial class InstallUpdateWindow : AdvancedWindow
    {
        private static InstallUpdateWindow current;

        public InstallUpdateWindow()
        {
            this.InitializeComponent();

            // Below Windows 7 no icon is set here.
            if (SystemInfo.OsVersion >= OSVersion.Windows7)
            {
                try
                {
                    Uri url = new Uri("pack://siteoforigin:,,,/this.Resources/Assets/Icons/006-infos.ico", UriKind.RelativeOrAbsolute);
                    // BitmapFrame.Create can throw when the file is missing or unreadable; the
                    // catch lets the window open anyway.
                    this.Icon = BitmapFrame.Create(url);
                }
                catch { }
            }
        }
        static InstallUpdateWindow() { }

        #region VAR

        public static InstallUpdateWindow Current
        {
            get
            {
                // Clearing the field on read means a closed window is never handed out; the setter
                // does no check, so a closed window that is assigned still reads back as null.
                if (current != null)
                    if (current.IsClosed)
                        current = null;
                return current;
            }
            set
            {
                current = value;
            }
        }

        #endregion // VAR

        #region EVENTS

        private void controlBox_CloseInvoked()
        {
            this.Close();
        }

        private void installBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The service downloads the update; install runs only when it reports one
                // downloaded. Any exception is swallowed and the window stays open.
                if (ApplicationUpdater.Current.UpdateAvailable)
                {
                    ApplicationUpdater.Current.InstallUpdate();
                }
            }
            catch { }
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left mouse button to be down, which this handler's event
            // guarantees.
            this.DragMove();
        }

        #endregion // EVENTS
    }
}
