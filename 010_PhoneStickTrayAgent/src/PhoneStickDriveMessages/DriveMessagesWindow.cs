using System.Windows;
using System.Windows.Controls;
using ActivationClient;

namespace PhoneStickDriveMessages
{
    /// <summary>
    /// Lists the files whose post-processing has started and not yet finished; it shows while the
    /// list holds any.
    /// </summary>
    public class DriveMessagesWindow : Window
    {
        private readonly ListBox files = new ListBox();

        public DriveMessagesWindow()
        {
            Title = ComponentNames.MainComponentName;
            Width = 400;
            SizeToContent = SizeToContent.Height;
            Topmost = true;
            Content = files;
        }

        public int FileCount
        {
            get { return files.Items.Count; }
        }

        public void AddFile(PostProcessedFile file)
        {
            files.Items.Add(new ListBoxItem { Content = file.DriveFileSystemPath, Tag = file.Context });
            Show();
        }

        /// <summary>
        /// A finish is matched to its start by Context, as the service matches them.
        /// </summary>
        public void RemoveFile(PostProcessedFile file)
        {
            foreach (ListBoxItem item in files.Items)
                if ((int)item.Tag == file.Context)
                {
                    files.Items.Remove(item);
                    break;
                }

            if (files.Items.Count == 0)
                Hide();
        }

        /// <summary>
        /// Closing only hides the window, so a later start can show it again.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }
    }
}
