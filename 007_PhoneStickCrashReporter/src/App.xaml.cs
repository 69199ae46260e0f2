using System.Windows;
using Common.Core.Classes;

namespace PhoneStickCrashReporter
{
    /// <summary>
    /// Creates the report window and hands it the command line.
    /// </summary>
    public sealed partial class App : Application
    {
        public static VisualStyle VisualStyle { get; set; }

        public static event Common.Core.Action<string[]> VisualStyleChanged;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var mainWindow = new MainWindow();
            CommandLineArgsProcessor.ProcessArgs(e.Args);
            // Queued behind a shutdown that ProcessArgs may have asked for, so a silent start shows nothing.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Common.Core.Action(mainWindow.Show));
        }
    }
}
