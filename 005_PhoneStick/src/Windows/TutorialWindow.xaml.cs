/*
 * Shows one of three HTML tutorials in a hosted Windows Forms browser. The constructor maps the
 * Tutorials value to a resource folder and a visible header, passes that folder to
 * App.SaveResourceFolder with a target under the temp path, and then navigates to its index.html.
 * Each of the three static properties keeps one window per tutorial and builds a new one when none
 * exists or the last one was closed. Navigating to a page whose address ends with finished.html
 * closes the window.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using MelreDex.Controls;
using Common.UI.Controls;
using Common.WinInterop.Helpers;
using WebBrowser = System.Windows.Forms.WebBrowser;

namespace PhoneStick.Windows
{
    public sealed partial class TutorialWindow : AdvancedWindow
    {
        private static TutorialWindow currentMusic;
        private static TutorialWindow currentBooks;
        private static TutorialWindow currentUSB;

        public TutorialWindow(Tutorials tutorial)
        {
            this.InitializeComponent();

            if (SystemInfo.OsVersion >= OSVersion.Windows7)
            {
                try
                {
                    Uri url = new Uri("pack://siteoforigin:,,,/this.Resources/Assets/Icons/006-infos.ico", UriKind.RelativeOrAbsolute);
                    this.Icon = BitmapFrame.Create(url);
                }
                catch { }
            }

            // Subscribed before the first Navigate call, so the finished check also covers the
            // initial page load.
            this.tutorialPage.Navigating += tutorialPage_Navigating;

            // GetTempPath ends with a separator, so this names a PhoneStick folder directly inside
            // the temp directory.
            this.path = Path.GetTempPath() + "PhoneStick";
            if (!Directory.Exists(this.path))
                Directory.CreateDirectory(this.path);

            // Any value not matched below keeps this folder and shows no header; Music uses the
            // same folder but shows mediaHeader.
            String folder = "Tutorials";
            switch (tutorial)
            {
                case Tutorials.Books:
                    folder = "Books";
                    this.booksHeader.Visibility = Visibility.Visible;
                    break;
                case Tutorials.Music:
                    folder = "Tutorials";
                    this.mediaHeader.Visibility = Visibility.Visible;
                    break;
                case Tutorials.Points:
                    folder = "Points";
                    this.usbHeader.Visibility = Visibility.Visible;
                    break;
            }

            // Separators end up mixed, for example ...\PhoneStick/Books, which Windows file APIs
            // accept.
            this.path += "/" + folder;
            if (!Directory.Exists(this.path))
                Directory.CreateDirectory(this.path);

            App.SaveResourceFolder(folder, this.path);

            // A rooted local path becomes a file URI here.
            tutorialPage.Navigate(new Uri(this.path + "/index.html"));
        }
        static TutorialWindow() { }

        #region VAR

        public static TutorialWindow CurrentMusic
        {
            get
            {
                // The getter only creates the window and never shows it, so the caller must call
                // Show. Replacing a closed window runs the constructor again, including the
                // resource copy step.
                if (currentMusic == null || currentMusic.IsClosed)
                {
                    currentMusic = new TutorialWindow(Tutorials.Music);
                }

                return TutorialWindow.currentMusic;
            }
        }

        public static TutorialWindow CurrentBooks
        {
            get
            {
                if (currentBooks == null || currentBooks.IsClosed)
                {
                    currentBooks = new TutorialWindow(Tutorials.Books);
                }

                return TutorialWindow.currentBooks;
            }
        }

        public static TutorialWindow CurrentUSB
        {
            get
            {
                if (currentUSB == null || currentUSB.IsClosed)
                {
                    currentUSB = new TutorialWindow(Tutorials.Points);
                }

                return TutorialWindow.currentUSB;
            }
        }

        #endregion // VAR

        #region EVENTS

        /// <summary>
        /// Field initializers run before the constructor body, so this empty value is always
        /// replaced before use.
        /// </summary>
        private string path = string.Empty;

        private void tutorialPage_Navigating(object o, System.Windows.Forms.WebBrowserNavigatingEventArgs ee)
        {
            // The match is on the whole absolute URI, so any page whose address ends this way
            // closes the window, and navigation is not cancelled first.
            if (ee.Url.AbsoluteUri.EndsWith("finished.html"))
                this.Close();
        }

        #endregion // EVENTS
    }
}
