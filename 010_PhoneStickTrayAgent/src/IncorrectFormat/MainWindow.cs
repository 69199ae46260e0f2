using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ActivationClient;

namespace IncorrectFormat
{
    /// <summary>
    /// Lists the files that are in a format the device does not take. Closing it ends the
    /// program; FullClose closes it for a reopen with new files.
    /// </summary>
    public class MainWindow : Window
    {
        private bool fullClose;

        public MainWindow(List<string> files)
        {
            Title = ComponentNames.MainComponentName;
            Width = 400;
            SizeToContent = SizeToContent.Height;
            Content = new ListBox { ItemsSource = files };
        }

        public void FullClose()
        {
            fullClose = true;
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (!fullClose)
                Application.Current.Shutdown();
        }
    }
}
