/*
 * Handles clicks on the tutorial panel. Each of the three tutorial borders opens its matching
 * TutorialWindow, and the hyperlink opens a fixed web page in the browser. The panel holds no
 * state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

using PhoneStick.Windows;
using Common.Core.ConverterPrimitives;
using Common.UI.Controls;
using Common.UI.ControlExtenders;
using PhoneStick.Localization;
using Common.WinInterop.Helpers;

namespace PhoneStick.MainControls
{
    /// <summary>
    /// Interaction logic for TutorialPanel.xaml
    /// </summary>
    public sealed partial class TutorialPanel : UserControl
    {
        public TutorialPanel()
        {
            InitializeComponent();
        }

        private void musicBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Show makes the window visible, and Activate brings it to the foreground if it was
            // already open behind other windows.
            TutorialWindow.CurrentMusic.Show();
            TutorialWindow.CurrentMusic.Activate();
        }

        private void booksBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TutorialWindow.CurrentBooks.Show();
            TutorialWindow.CurrentBooks.Activate();
        }

        private void usbBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TutorialWindow.CurrentUSB.Show();
            TutorialWindow.CurrentUSB.Activate();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The event's own Uri is ignored, and a fixed address is opened instead.
            ProcessHelper.SafeStartBrowserLink("http://code.google.com/p/phonestick/");
        }
    }
}
