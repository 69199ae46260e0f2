using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using App;
using Common.WinInterop.ManagedProgram;
using DriversInstaller;
using MelreDex.WCFServices.DriveMessagesService;
using MelreDex.WCFServices.ErrorReporting;
using MelreDex.WCFServices.LifetimeService;
using Xunit;

namespace PhoneStick.Tests
{
    /// <summary>
    /// The service's drivers installation, update, lifetime, error report and drive messages jobs,
    /// in the parts that run without the hidden string table.
    /// </summary>
    public class ServiceDataTests
    {
        [Fact]
        public void DriversAreDownloadedIntoTheCacheAndHandedToTheInstaller()
        {
            byte[] package = Encoding.ASCII.GetBytes("driver package");
            string cache = NewDirectory();
            using (var server = new LocalWebServer(new Dictionary<string, byte[]> { { "/drivers.zip", package } }))
            {
                var data = NewCommonData(cache);
                // Points the download at the local server rather than the downloader's own
                // address.
                var downloader = new DriversDownloader(data) { DownloadUri = new Uri(server.Prefix + "drivers.zip") };
                var installRequired = new ManualResetEvent(false);
                downloader.InstallRequired += (sender, e) => installRequired.Set();

                downloader.DownloadDriversAsync();

                // The 20-second limit makes a stuck download fail the test instead of hanging it.
                Assert.True(installRequired.WaitOne(20000));
                Assert.Equal(package, File.ReadAllBytes(data.LoadedDriverName));
                // After the download, the package sits under LoadedDriverName and no temp file is
                // left behind.
                Assert.False(File.Exists(data.TempDriverName));
            }
            Directory.Delete(cache, true);
        }

        [Theory]
        [InlineData(InstallOption.Advanced)]
        [InlineData(InstallOption.Download)]
        public void AFailedStepEndsTheInstallationAsFailedInsteadOfWaitingForever(InstallOption option)
        {
            string cache = NewDirectory();
            var data = NewCommonData(cache);
            data.InstallOption = option;
            var installer = new Installer(data);
            List<Error> errors = null;
            DriversInstallationProcessResult? result = null;
            // errors ?? list keeps only the first reported error list.
            installer.ExceptionOccurs += (list, exception, showSendReport, showTryAgain) => errors = errors ?? list;
            installer.DriversInstallationProcessFinished += r => result = r;

            // No unpacker (Advanced) and no downloaded setup program (Download) can be started here,
            // so the first step fails.
            Assert.True(Task.Run(() => installer.InstallDownloadedDriver()).Wait(20000));

            // Run on a task with a 20-second limit, so an installer that waits forever fails the
            // test instead of blocking it.
            Assert.Equal(DriversInstallationProcessResult.Failed, result);
            // The failed first step is reported with error code 3.
            Assert.Equal(3, errors[0].Code);
            Directory.Delete(cache, true);
        }

        [Fact]
        public void ACanceledDownloadNoLongerShowsTheInstallationAsRunning()
        {
            string cache = NewDirectory();
            using (var server = new LocalWebServer(new Dictionary<string, byte[]> { { "/drivers.zip", new byte[1 << 20] } }))
            {
                var manager = new DriversInstallationManager("PhoneStickTest");
                // The cache paths come from the hidden string table, so the test gives its own.
                var data = (CommonData)typeof(DriversInstallationManager).GetField("_commonData", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
                var paths = NewCommonData(cache);
                data.DriversInstallCacheDir = paths.DriversInstallCacheDir;
                data.TempDriverName = paths.TempDriverName;
                data.LoadedDriverName = paths.LoadedDriverName;
                var canceled = new ManualResetEvent(false);
                // Cancels on the first progress report. The 1 << 20 = 1,048,576-byte body gives
                // the download progress to report.
                manager.DownloadProgressChanged += (done, total) => manager.ForceCancel();
                manager.DownloadCanceled += (sender, e) => canceled.Set();

                manager.StartDriverInstallationProcess(InstallOption.Advanced, new Uri(server.Prefix + "drivers.zip"));

                Assert.True(canceled.WaitOne(20000));
                // After the cancel, the installation is no longer shown as running.
                Assert.False(manager.NeedShowAsterisk());
            }
            Directory.Delete(cache, true);
        }

        [Fact]
        public void UpdateCheckDownloadsTheNewestPackageOfTheFeed()
        {
            byte[] package = Encoding.ASCII.GetBytes("update package");
            string feed = "<rss version=\"2.0\"><channel>" +
                "<item><version>98.0</version><enclosure url=\"{0}old.exe\" /></item>" +
                "<item><version>99.1.0.0</version><enclosure url=\"{0}new.exe\" /></item>" +
                "</channel></rss>";
            using (var server = new LocalWebServer(new Dictionary<string, byte[]> { { "/new.exe", package } }))
            {
                // Added after the server starts because the prefix, with its free port, is only
                // known then.
                server.Files["/feed.xml"] = Encoding.UTF8.GetBytes(string.Format(feed, server.Prefix));
                var location = new UpdateLocation { FeedAddress = server.Prefix + "feed.xml" };
                var manager = new UpdateManager(new UpdateVersionGate(), location, null);
                UpdateReadyEventArgs ready = null;
                manager.UpdateDownloadSucceeded += (sender, e) => ready = e;

                Assert.True(manager.CheckForNewUpdates(false, true));

                Assert.True(ready.IsReady);
                Assert.Equal(new Version(99, 1, 0, 0), ready.Version);
                IUpdateLocation paths = location;
                // The package lands in the location's TempDirectory under UpdatePackageFilename.
                Assert.Equal(package, File.ReadAllBytes(Path.Combine(paths.TempDirectory, paths.UpdatePackageFilename)));
            }
        }

        [Fact]
        public void UpdateCheckReportsNoUpdateFinalUpdateAndFailureWithoutDownloading()
        {
            using (var server = new LocalWebServer(new Dictionary<string, byte[]>
            {
                { "/old.xml", Encoding.UTF8.GetBytes("<rss><channel><item><version>0.0.1</version><enclosure url=\"http://127.0.0.1:1/x.exe\" /></item></channel></rss>") },
                { "/final.xml", Encoding.UTF8.GetBytes("<rss><channel><item final=\"true\"><version>99.0</version><enclosure url=\"http://127.0.0.1:1/x.exe\" /></item></channel></rss>") },
            }))
            {
                var location = new UpdateLocation();
                var manager = new UpdateManager(new UpdateVersionGate(), location, null);
                var reasons = new List<UpdateDownloadResultEventArgs>();
                bool started = false;
                manager.RSSCheckFailed += (sender, e) => reasons.Add(e);
                manager.UpdateDownloadStarted += (sender, e) => started = true;

                location.FeedAddress = server.Prefix + "old.xml";
                Assert.False(manager.CheckForNewUpdates(false, true));
                location.FeedAddress = server.Prefix + "final.xml";
                Assert.False(manager.CheckForNewUpdates(false, true));
                // missing.xml is answered with 404, which is reported as Failed with an Error.
                location.FeedAddress = server.Prefix + "missing.xml";
                Assert.False(manager.CheckForNewUpdates(false, true));

                // Reasons arrive in the order of the three checks.
                Assert.Equal(UpdateDownloadResultEventArgs.UpdateResultReason.NoUpdate, reasons[0].Reason);
                Assert.Equal(UpdateDownloadResultEventArgs.UpdateResultReason.FinalUpdate, reasons[1].Reason);
                Assert.Contains("99.0", reasons[1].FinalUpdateRss);
                Assert.Equal(UpdateDownloadResultEventArgs.UpdateResultReason.Failed, reasons[2].Reason);
                Assert.NotNull(reasons[2].Error);
                Assert.False(started);
            }
        }

        [Fact]
        public void AClientProgramClosesWhenTheServiceEndsAllProcesses()
        {
            var service = new LifetimeService2();
            var closing = new ManualResetEventSlim();
            Action<string[]> onClose = args => closing.Set();
            Support.SessionHub.Checks.UICallbackRequested += onClose;
            try
            {
                using (var host = new LoopbackHost<ILifetimeService>(service))
                {
                    // The subscription must succeed before termination is requested, or no
                    // callback could reach the client.
                    Assert.True(host.Connect(Support.SessionHub.Checks).SubscribeToLifetimeEvents("autoplay"));

                    service.RequestTermination();

                    // RequestTermination must reach the subscriber's UICallbackRequested within 20
                    // seconds.
                    Assert.True(closing.Wait(20000));
                }
            }
            finally
            {
                Support.SessionHub.Checks.UICallbackRequested -= onClose;
            }
        }

        [Fact]
        public void AnErrorReportWritesItsDetailsFile()
        {
            // The reporter's start reads a hidden string and stops there; the file comes first.
            string details = "details " + Guid.NewGuid().ToString("N");
            using (var host = new LoopbackHost<IErrorReportingService>(new ErrorReportingService()))
            {
                var channel = host.Connect(null);
                channel.ReportError("PhoneStick", "1.2.3", details);
                ((IClientChannel)channel).Close();

                string file = null;
                // The report file is written asynchronously and polled for up to about 10 seconds.
                // It is matched by the unique details text among other PhoneStick reports.
                for (int i = 0; i < 100 && file == null; i++)
                {
                    Thread.Sleep(100);
                    DirectoryInfo reports = DirectoryHelper.GetDirectory("ErrorReports", false);
                    file = reports == null ? null : Array.Find(reports.GetFiles("PhoneStick_*.txt"), f => File.ReadAllText(f.FullName).Contains(details))?.FullName;
                }

                Assert.NotNull(file);
                string text = File.ReadAllText(file);
                // Deleted before the assert, so the file is not left behind when the assert fails.
                File.Delete(file);
                Assert.Contains("Version: 1.2.3", text);
            }
        }

        [Fact]
        public void ASubscriberThatIsGoneAlreadyLeavesTheDriveMessagesServiceAnswering()
        {
            using (var host = new LoopbackHost<IDriveMessagesService>(new DriveMessagesService2()))
            {
                var channel = host.Connect(new DriveMessagesSubscriber());

                // int.MaxValue stands for a subscriber that is already gone. The service must
                // still accept the call.
                Assert.True(channel.ReportSubscriberExiting(int.MaxValue));

                // Run on a task with a time limit, so a service that stops answering fails the
                // test instead of blocking it.
                var files = Task.Run(() => channel.GetPostProcessingFiles());
                Assert.True(files.Wait(20000));
                Assert.Empty(files.Result);
            }
        }

        /// <summary>
        /// The callbacks do nothing. They exist only so the duplex channel has a callback object.
        /// </summary>
        private sealed class DriveMessagesSubscriber : IDriveMessagesEventsSubscriber
        {
            public void OnPostProcessingFinished(ActivationClient.PostProcessedFile file, bool result)
            {
            }

            public void OnPostProcessingStarted(ActivationClient.PostProcessedFile file)
            {
            }
        }

        /// <summary>
        /// Hosts a service object on a loopback TCP endpoint (named pipes do not run under Mono)
        /// and connects duplex clients to it, as WCF calls the service.
        /// </summary>
        private sealed class LoopbackHost<TContract> : IDisposable
        {
            private readonly ServiceHost host;
            private readonly Uri address;

            public LoopbackHost(object service)
            {
                // A free port plus the contract name makes each host's address unique.
                // SecurityMode.None is used on both host and client because the bindings must
                // match.
                address = new Uri("net.tcp://127.0.0.1:" + FreePort() + "/" + typeof(TContract).Name);
                host = new ServiceHost(service, address);
                host.AddServiceEndpoint(typeof(TContract), new NetTcpBinding(SecurityMode.None), "");
                host.Open();
            }

            public TContract Connect(object callback)
            {
                if (callback == null)
                {
                    // A null callback gives a plain channel. Otherwise the callback object is
                    // wrapped in an InstanceContext for a duplex channel.
                    return new ChannelFactory<TContract>(new NetTcpBinding(SecurityMode.None), new EndpointAddress(address)).CreateChannel();
                }
                return new DuplexChannelFactory<TContract>(new InstanceContext(callback), new NetTcpBinding(SecurityMode.None), new EndpointAddress(address)).CreateChannel();
            }

            public void Dispose()
            {
                // Abort, not Close, so open client channels do not hold up disposal.
                host.Abort();
            }
        }

        /// <summary>
        /// Port 0 lets the system pick an unused port. The listener is stopped at once so the
        /// caller can bind that port itself.
        /// </summary>
        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private static CommonData NewCommonData(string cache)
        {
            return new CommonData
            {
                ErrorsHolder = new DriverInstallationErrors(),
                DriversInstallCacheDir = cache,
                TempDriverName = Path.Combine(cache, "drivers.tmp"),
                LoadedDriverName = Path.Combine(cache, "drivers.zip"),
            };
        }

        private static string NewDirectory()
        {
            // A Guid in the name keeps each test's cache directory apart.
            string path = Path.Combine(Path.GetTempPath(), "PhoneStickTest_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Serves fixed files on a loopback port while the test runs.
        /// </summary>
        private sealed class LocalWebServer : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();

            public LocalWebServer(Dictionary<string, byte[]> files)
            {
                Files = files;
                Prefix = "http://127.0.0.1:" + FreePort() + "/";
                listener.Prefixes.Add(Prefix);
                listener.Start();
                // A background thread does not keep the test process alive after the run.
                new Thread(Serve) { IsBackground = true }.Start();
            }

            public string Prefix { get; private set; }

            public Dictionary<string, byte[]> Files { get; private set; }

            private void Serve()
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        // GetContext throws once Dispose closes the listener, and the serving
                        // thread ends there.
                        context = listener.GetContext();
                    }
                    catch
                    {
                        return;
                    }

                    byte[] body;
                    if (Files.TryGetValue(context.Request.Url.AbsolutePath, out body))
                    {
                        context.Response.ContentLength64 = body.Length;
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    else
                    {
                        // Unknown paths get 404, which the update check reports as Failed.
                        context.Response.StatusCode = 404;
                    }
                    // Closing the response sends it; otherwise the client would wait for it.
                    context.Response.Close();
                }
            }

            public void Dispose()
            {
                listener.Close();
            }
        }
    }
}
