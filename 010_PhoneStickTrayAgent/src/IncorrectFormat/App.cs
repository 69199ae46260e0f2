using System.Collections.Generic;
using System.Windows;

namespace IncorrectFormat
{
    /// <summary>
    /// The /IncorrectFormat mode: shows the files named on the command line. A later start with
    /// new files is handed to this instance, which reopens its window for them.
    /// </summary>
    public class App : Application
    {
        private List<string> files;

        public App(List<string> args)
        {
            CurrentApp = this;
            PrepareData(args);
        }

        public static App CurrentApp { get; private set; }

        public void InitializeComponent()
        {
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
        }

        /// <summary>
        /// Every argument but the switches is a file.
        /// </summary>
        public void PrepareData(List<string> args)
        {
            files = args.FindAll(arg => !arg.StartsWith("/"));
        }

        public void ShowWindow()
        {
            MainWindow = new MainWindow(files);
            MainWindow.Show();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            ShowWindow();
        }
    }
}
