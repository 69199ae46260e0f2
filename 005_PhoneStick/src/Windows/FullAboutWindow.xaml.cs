/*
 * Shows the About window: the constructor fills the version label from the app version and the
 * assembly file's timestamp, and sets the application icon where the OS supports it. The handlers
 * close or drag the window and open the support mail or the product page.
 */
namespace PhoneStick.Windows;

using Common.Core;
using MelreDex;
using MelreDex.Controls;
using Common.WinInterop.Helpers;
using Common.UI.Controls;
using Common.UI.Helpers;
using PhoneStick.Services;
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Imaging;

public sealed partial class FullAboutWindow : AdvancedWindow
{
    /// <summary>
    /// The activation state texts the About tab shows; the trial text is appended to the first.
    /// </summary>
    public static readonly string EnabledString = "Activated";
    public static readonly string DisabledString = "Not activated";
    public static readonly string FullTrialString = " (trial)";

    public FullAboutWindow()
    {
        InitializeComponent();

        // The build date shown is the last-write time of the running assembly file, so it follows
        // that file on disk.
        DateTime buildDateTime = File.GetLastWriteTime(Assembly.GetExecutingAssembly().Location);
        currentVersionLbl.Text = string.Format("{0}, {1}", BuildSettings.AppVersion.ToString(3),
            buildDateTime.ToString("dd MMMM yyyy", new CultureInfo("en-US")));

        // The icon is applied only on Windows 8.1 or later. Load failures are swallowed so the
        // About window still opens.
        if (SystemInfo.OsVersion >= OSVersion.Windows8_1)
        {
            try
            {
                var uri = IconsAndImagesHelper.GetApplicationIconUri();
                this.Icon = BitmapFrame.Create(uri);
            }
            catch
            {
                
            }
        }
    }

    private void controlBox_CloseInvoked()
    {
        this.Close();
    }

    /// <summary>
    /// DragMove only works while the left button is held, which this handler ensures.
    /// </summary>
    private void Border_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        this.DragMove();
    }

    private void emailLinkLbl_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        ProcessHelper.SafeStartBrowserLink("mailto:support@vendor.example");
    }

    private void aboutLinkLbl_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        ProcessHelper.SafeStartBrowserLink("http://www.vendor.example/apps/phonestick");
    }
}
