/*
 * Crash-report window that shows crash text, logs and system info, and lets the user send them
 * with an email address. CommandLineArgsProcessor fills the text properties and adds to
 * CustomErrorLocations. Send validates the form, builds a URL-encoded form body and posts it
 * asynchronously to the "ReportAddress" app setting. OnReportSend either re-enables Send or closes
 * the window. Closing deletes the collected error files and calls InternalFunctions.CloseApp.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Common.WinInterop.Helpers;
using Common.Core.Helpers;
using System.Windows.Threading;
using Common.Core;
 

namespace PhoneStickCrashReporter
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Common.UI.Controls.AdvancedWindow
    {
        const string IDENTIFIER = "PhoneStickWin", CRASH_LINK = "http://hook.reports.example/of.php";

        /// <summary>
        /// Paths of custom error files shown in this window; OnClosed deletes each one.
        /// </summary>
        List<string> customErrorLocations = new List<string>();

        public MainWindow()
        {
            // The shutdown-on-style-change handler is attached only when the window is created in
            // the WindowsMediaPlayer style.
            if (App.VisualStyle == Common.Core.Classes.VisualStyle.WindowsMediaPlayer)
            {
                App.VisualStyleChanged += new Common.Core.Action<string[]>(delegate(string[] args)
                {
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Common.Core.Action(delegate
                    {
                        Application.Current.Shutdown();
                    }));
                });
            }


            InitializeComponent();

            

            // The custom icon is used only on Windows 8.1 or later. If the resource fails
            // to load, the default icon stays.
            if (SystemInfo.OsVersion >= OSVersion.Windows8_1)
            {

                // Icon
                try
                {

                    string path = "Windows-8.1-Style/customerror.ico";
                    Uri uri = new Uri(path, UriKind.RelativeOrAbsolute);
                    Icon = BitmapFrame.Create(uri);
                }
                catch { }
            }
        }
        /// <summary>
        /// Each defaults to string.Empty, so its getter returns "" until a value is set.
        /// </summary>
        public static readonly DependencyProperty EmailProperty = DependencyProperty.Register("Email", typeof(string), typeof(MainWindow), new UIPropertyMetadata(string.Empty));

        public static readonly DependencyProperty CommentProperty = DependencyProperty.Register("Comment", typeof(string), typeof(MainWindow), new UIPropertyMetadata(string.Empty));

        public static readonly DependencyProperty CustomerNameProperty = DependencyProperty.Register("CustomerName", typeof(string), typeof(MainWindow), new UIPropertyMetadata(string.Empty));


        public string Email
        {
            get
            {
                return (string)this.GetValue(EmailProperty);
            }
            set
            {
                SetValue(EmailProperty, value);
            }
        }
        public string Comment
        {
            get
            {
                return (string)this.GetValue(CommentProperty);
            }
            set
            {
                SetValue(CommentProperty, value);
            }
        }
        public string CustomerName
        {
            get
            {
                return (string)this.GetValue(CustomerNameProperty);
            }
            set
            {
                SetValue(CustomerNameProperty, value);
            }
        }

        /// <summary>
        /// Returns the list itself, so callers add to the same list that OnClosed walks.
        /// </summary>
        public List<string> CustomErrorLocations
        {
            get
            {
                return customErrorLocations;
            }
        }
        /// <summary>
        /// These wrap WPF text boxes, so callers must be on the window's thread, which is why
        /// CommandLineArgsProcessor sets them through the Dispatcher.
        /// </summary>
        public string CrashText{
            set{
                this.crashContainer.Text = value;
            }
            get{
                return this.crashContainer.Text;
            }
        }

        public string LogsText
        {
            set
            {
                this.logsContainer.Text = value;
            }
            get
            {
                return this.logsContainer.Text;
            }
        }

        public string SysInfoText
        {
            set
            {
                this.sysinfoContainer.Text = value;
            }
            get
            {
                return this.sysinfoContainer.Text;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Border_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragMove(); 
        }

        private void controlBox_CloseInvoked()
        {
            this.Close();    
        }

         
 

 


        #region Main Form


        private void SendBtn_Click(object sender, RoutedEventArgs e)
        {
            // Pushes the current text of both boxes to their bound sources, so validation and
            // Email reflect what is typed right now.
            emailForm.GetBindingExpression(Common.UI.Controls.WatermarkTextBox.RealTextProperty).UpdateSource();
            commentForm.GetBindingExpression(Common.UI.Controls.WatermarkTextBox.RealTextProperty).UpdateSource();

            // With a validation error nothing is sent and both buttons stay enabled.
            if ( Validation.GetHasError(emailForm) || Validation.GetHasError(commentForm))
                return;
            SendReport();
        }

    

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
  

        #endregion
        #region Crash
        /// <summary>
        /// Each delete is caught on its own, so one failing file does not stop the rest or skip
        /// CloseApp.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            for (int i = 0; i < customErrorLocations.Count; i++)
            {
                try
                {
                    File.Delete(customErrorLocations[i]);
                }
                catch { }
            }
            InternalFunctions.CloseApp(Paths.CrashLocation);
        }
        private void SendReport()
        {
            // Both buttons stay disabled while the request is in flight; on failure only Send is
            // re-enabled.
            SendBtn.IsEnabled = false;
            cancelBtn.IsEnabled = false;
            SendBtn.Content = "Sending crash report";

            InternetHelper helper = new InternetHelper();
            helper.RequestCompleted +=
                new EventHandler<RequestCompletedEventArgs>(OnReportSend);

            StringBuilder bodyParams = new StringBuilder("object=<this-product-id>&version={1}&platform={2}&product={0}&email={3}&name={4}&comments={5}&crash={6}&logs={7}" +
                "&sysinfo={8}&date={9}&stamp={10}&memory={11}");


            string formatedBody = bodyParams.ToString();
            // The "<this-product-id>" marker is removed, so "object=" goes out with an empty
            // value.
            formatedBody = formatedBody.Replace("<this-product-id>", string.Empty).Replace("<partner-id>", string.Empty).Replace("<partner-product-id>", string.Empty);
            // Array positions match the {0} to {11} placeholders. {1} is the version cut to three
            // parts, for example "2.4.1". {6} is the ConcatCrash text, which carries the name and
            // comment. Encoding each value stops '&' or '=' in user text from splitting fields.
            string[] parameters =  {HttpUtility.UrlEncode(IDENTIFIER), HttpUtility.UrlEncode(Common.Core.Paths.RunningAppVersion.ToString(3)), HttpUtility.UrlEncode(SystemInfoData.Current.OsVersion), HttpUtility.UrlEncode(Email), HttpUtility.UrlEncode(string.Empty), HttpUtility.UrlEncode(string.Empty),
                                   HttpUtility.UrlEncode(ConcatCrash()), HttpUtility.UrlEncode(String.Empty), HttpUtility.UrlEncode(string.Empty), 
                                   HttpUtility.UrlEncode(string.Empty), HttpUtility.UrlEncode(string.Empty), HttpUtility.UrlEncode(string.Empty)};

            string args = string.Format(formatedBody, parameters);

            // The body is sent as UTF-8 bytes, and the result comes back through RequestCompleted
            // to OnReportSend.
            helper.SendPOSTRequestWithResponseAsync(System.Configuration.ConfigurationManager.AppSettings["ReportAddress"], ASCIIEncoding.UTF8.GetBytes(args), true);

        }

        /// <summary>
        /// Joins the sections in fixed order under bracketed headers, for example
        /// "\n[NAME]\nAnn\n\n[COMMENT]\n..."; a null name adds nothing.
        /// </summary>
        private string ConcatCrash()
        {
            String resultString;
            resultString = "\n[NAME]\n";
            resultString += CustomerName;

            resultString += "\n\n[COMMENT]\n";
            resultString += Comment;

            resultString += "\n\n[MAIN CRASH]\n";
            resultString += crashContainer.Text;

            resultString += "\n\n[LOGS]\n";
            resultString += logsContainer.Text;

            resultString += "\n\n[SYSTEM INFO]\n";
            resultString += sysinfoContainer.Text;

            return resultString;
        }
        private void OnReportSend(object sender, Common.Core.Helpers.RequestCompletedEventArgs e)
        {
            // BeginInvoke moves the UI update onto the window's thread. Success closes the window,
            // which runs OnClosed; failure restores the Send label while Cancel stays disabled.
            if (!e.Successful)
            {                
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Common.Core.Action(delegate() { 
                    SendBtn.IsEnabled = true;
                    SendBtn.Content = "Send Report";
                }));
            }
            else
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Common.Core.Action(this.Close));
            }
        }
        #endregion
    }
}
