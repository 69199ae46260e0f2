using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Windows;
using ActivationClient;
using MelreDex.WCFServices;
using MelreDex.WCFServices.DriveMessagesService;

namespace PhoneStickDriveMessages
{
    /// <summary>
    /// The /DriveMessages mode: the service starts it in the user's session when the drive begins
    /// post-processing a file. It shows the files being processed, and once none is left it
    /// reports its exit to the service and ends, unless the service says more are pending.
    /// Callbacks arrive on WCF threads and are handed to the dispatcher, so no callback waits on a
    /// call back to the service.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class App : Application, IDriveMessagesEventsSubscriber
    {
        private readonly string subscriberId = Guid.NewGuid().ToString();
        private DriveMessagesServiceClient client;
        private DriveMessagesWindow window;

        public void InitializeComponent()
        {
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            window = new DriveMessagesWindow();
            client = new DriveMessagesServiceClient(this,
                PipeBindingFactory.Create(),
                new EndpointAddress(WcfUriProvider.GetDriveMessagesServiceUri()));
            client.SubscribeToDriveMessagesEvents(subscriberId);

            PostProcessedFile[] files = client.GetPostProcessingFiles();
            if (files != null)
                foreach (PostProcessedFile file in files)
                    window.AddFile(file);
            ExitIfDone();
        }

        public void OnPostProcessingStarted(PostProcessedFile file)
        {
            Dispatcher.BeginInvoke((Action)(() => window.AddFile(file)));
        }

        public void OnPostProcessingFinished(PostProcessedFile file, bool result)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                window.RemoveFile(file);
                ExitIfDone();
            }));
        }

        /// <summary>
        /// The service answers true only when nothing is pending; it then waits for this process
        /// to exit before it starts handing out new work.
        /// </summary>
        private void ExitIfDone()
        {
            if (window.FileCount > 0)
                return;

            if (client.ReportSubscriberExiting(Process.GetCurrentProcess().Id))
            {
                client.UnsubscribeFromDriveMessagesEvents(subscriberId);
                Shutdown();
            }
        }
    }
}
