/*
 * Coordinates downloading and installing drivers for one product, and shares a single CommonData
 * object between a DriversDownloader and an Installer. StartDriverInstallationProcess picks the
 * route. It installs a driver file already in the cache directory, or it starts an asynchronous
 * download whose InstallRequired event then leads to installation. Events from both workers are
 * relayed to this class's own public events, and some of them move _installerState to
 * DownloadingDrivers, InstallingDrivers or Done. That state, guarded by a lock, decides whether
 * NeedShowAsterisk reports activity and whether ForceCancel has a download to cancel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Common.Core;
using Common.WinInterop.Synchronization;

namespace DriversInstaller
{
    public sealed class DriversInstallationManager : IDriverManager
    {
        /// <summary>
        /// Milliseconds that NeedShowAsterisk and ForceCancel wait for the write lock. If the lock
        /// is not obtained in that time, they still read the state, and their finally blocks
        /// release the lock only if it is actually held.
        /// </summary>
        const int WriteLockTimeOut = 1000;

        /// <summary>
        /// Guards _installerState. Only the write side is used, even where the state is only read.
        /// </summary>
        readonly ReaderWriterLockSlim _lockObj = new ReaderWriterLockSlim();

        /// <summary>
        /// The same instance is passed to the downloader and the installer, so the cache paths and
        /// install option set in this class are visible to both.
        /// </summary>
        readonly CommonData _commonData;
        readonly DriversDownloader _driversDownloader;
        readonly Installer _driversInstaller;

        InstallerStates _installerState;

        /// <summary>
        /// With a null or empty productName nothing is built, and every field but the lock stays
        /// null. Otherwise both workers are created and their events wired before the cache
        /// directory, CommonApplicationData combined with companyName, productName and a table
        /// entry, is resolved and created. An exception there is caught and ignored, which leaves
        /// the path fields unset.
        /// </summary>
        public DriversInstallationManager(string productName, string companyName = "Dratedex")
        {
            if (!string.IsNullOrEmpty(productName))
            {
                _commonData = new CommonData
                {
                    ErrorsHolder = new DriverInstallationErrors(),
                    CompanyName = companyName,
                    ProductName = productName,
                };

                _driversDownloader = new DriversDownloader(_commonData);
                _driversDownloader.DownloadProgressChanged += RaiseDownloadProgressChanged;
                _driversDownloader.ExceptionOccurs += OnExceptionOccurs;
                _driversDownloader.InstallRequired += OnInstallRequired;
                _driversDownloader.DownloadCanceled += RaiseDownloadCanceled;

                _driversInstaller = new Installer(_commonData);
                _driversInstaller.ExceptionOccurs += OnExceptionOccurs;
                _driversInstaller.MsIinstallinFinished += RaiseMsIinstallinFinished;
                _driversInstaller.MsIinstallinStarted += RaiseMsIinstallinStarted;
                _driversInstaller.DriversExtractingFinished += RaiseDriversExtractingFinished;
                _driversInstaller.DriversExtractingStarted += RaiseDriversExtractingStarted;
                _driversInstaller.DriversInstallationProcessFinished += RaiseDriversInstallationProcessFinished;
                
                try
                {
                    _commonData.DriversInstallCacheDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                        Path.Combine(Path.Combine(_commonData.CompanyName, _commonData.ProductName), StringTable.Get(2221)));

                    if (!Directory.Exists(_commonData.DriversInstallCacheDir))
                    {
                        Directory.CreateDirectory(_commonData.DriversInstallCacheDir);
                    }

                    // Both file names sit inside the cache directory.
                    // StartDriverInstallationProcess checks LoadedDriverName to decide whether a
                    // download can be skipped.
                    _commonData.TempDriverName = Path.Combine(_commonData.DriversInstallCacheDir, StringTable.Get(2246));
                    _commonData.LoadedDriverName = Path.Combine(_commonData.DriversInstallCacheDir, StringTable.Get(2267));
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Returns the value held in the shared CommonData; nothing in this class sets it.
        /// </summary>
        public bool VistaOrLater 
        {
            get 
            {
                return _commonData.VistaOrLater;
            }
        }

        /// <summary>
        /// True only while downloading or installing. NotStartedYet, Done and any other value give
        /// false.
        /// </summary>
        public bool NeedShowAsterisk()
        {
            _lockObj.TryEnterWriteLock(WriteLockTimeOut);
            try
            {
                switch (_installerState)
                {
                    case InstallerStates.NotStartedYet:
                        return false;
                    case InstallerStates.DownloadingDrivers:
                        return true;
                    case InstallerStates.InstallingDrivers:
                        return true;
                    case InstallerStates.Done:
                        return false;
                }

                return false;
            }
            finally
            {
                if (_lockObj.IsWriteLockHeld)
                    _lockObj.ExitWriteLock();
            }
        }

        /// <summary>
        /// Only a running download can be canceled; before the start, during installation or after
        /// completion the call does nothing. If the downloader then raises DownloadCanceled,
        /// RaiseDownloadCanceled sets the state to Done.
        /// </summary>
        public void ForceCancel()
        {
            _lockObj.TryEnterWriteLock(WriteLockTimeOut);
            try
            {
                switch (_installerState)
                {
                    case InstallerStates.NotStartedYet:
                        break;
                    case InstallerStates.DownloadingDrivers:
                        _driversDownloader.CancelDriversDownloading();
                        break;
                    case InstallerStates.InstallingDrivers:
                        break;
                    case InstallerStates.Done:
                        break;
                }
            }
            finally
            {
                if (_lockObj.IsWriteLockHeld)
                    _lockObj.ExitWriteLock();
            }
        }

        /// <summary>
        /// Unlike the public methods, waits for the lock with no timeout, so the state change is
        /// not skipped.
        /// </summary>
        void SafeChangeInstallerState(InstallerStates state)
        {
            _lockObj.EnterWriteLock();
            try
            {
                _installerState = state;
            }
            finally
            {
                if (_lockObj.IsWriteLockHeld)
                    _lockObj.ExitWriteLock();
            }
        }

        /// <summary>
        /// Stores the URI and the option first, so both are kept even when the option is None and
        /// the method returns early. If the option is not None, a cached LoadedDriverName file
        /// starts installation at once with no download. Otherwise a URI that passes
        /// CheckDownlaodUri starts the async download, and one that fails reports ErrorsHolder[2]
        /// with send-report on and try-again off.
        /// </summary>
        public void StartDriverInstallationProcess(InstallOption option, Uri uri)
        {
            _driversDownloader.DownloadUri = uri;
            _commonData.InstallOption = option;

            if (_commonData.InstallOption == InstallOption.None)
                return;

            // With two or more files in the cache directory, RemoveSetupFiles runs before the next
            // step; with zero or one file nothing is removed.
            var downloadedThings = new DirectoryInfo(_commonData.DriversInstallCacheDir).GetFiles();
            if (downloadedThings.Length > 1)
            {
                _driversDownloader.RemoveSetupFiles();
            }

            if (File.Exists(_commonData.LoadedDriverName))
            {
                // The state is set before the install call so that NeedShowAsterisk already
                // reports activity while it runs.
                SafeChangeInstallerState(InstallerStates.InstallingDrivers);
                _driversInstaller.InstallDownloadedDriver();
                return;
            }

            if (_driversDownloader.CheckDownlaodUri())
            {
                SafeChangeInstallerState(InstallerStates.DownloadingDrivers);
                _driversDownloader.DownloadDriversAsync();
                return;
            }

            RaiseExceptionOccurs(new List<Error> { _commonData.ErrorsHolder[2] }, null, true, false);
        }

        /// <summary>
        /// Raised by the downloader when installation should follow. Moves to InstallingDrivers and
        /// installs, the same as the cached-file route in StartDriverInstallationProcess.
        /// </summary>
        void OnInstallRequired(object sender, EventArgs e)
        {
            SafeChangeInstallerState(InstallerStates.InstallingDrivers);
            _driversInstaller.InstallDownloadedDriver();
        }

        /// <summary>
        /// Shared error handler for both workers. It marks the process Done, which turns
        /// NeedShowAsterisk false, and forwards all four arguments unchanged.
        /// </summary>
        void OnExceptionOccurs(List<Error> description, Exception exception, bool showSendReport, bool showTryAgain)
        {
            _installerState = InstallerStates.Done;
            RaiseExceptionOccurs(description, exception, showSendReport, showTryAgain);
        }

        public event Common.Core.Action<List<Error>, Exception, bool, bool> ExceptionOccurs;
        void RaiseExceptionOccurs(List<Error> description, Exception exception, bool showSendReport, bool showTryAgain)
        {
            // Copying the delegate to a local before the null check means an unsubscribe on
            // another thread cannot leave a null delegate to be invoked between the check and the
            // call.
            Common.Core.Action<List<Error>, Exception, bool, bool> handler = ExceptionOccurs;
            if (handler != null)
                handler(description, exception, showSendReport, showTryAgain);
        }

        public event Common.Core.Action<ulong, ulong> DownloadProgressChanged;
        /// <summary>
        /// Relays the downloaded and total sizes without touching the state.
        /// </summary>
        void RaiseDownloadProgressChanged(ulong downloadedSize, ulong fileSize)
        {
            Common.Core.Action<ulong, ulong> handler = DownloadProgressChanged;
            if (handler != null)
                handler(downloadedSize, fileSize);
        }

        public event EventHandler DownloadCanceled;
        void RaiseDownloadCanceled(object sender, EventArgs args)
        {
            // A canceled download ends the process, so the asterisk goes and a new start is taken.
            SafeChangeInstallerState(InstallerStates.Done);
            EventHandler handler = DownloadCanceled;
            if (handler != null) handler(sender, args);
        }

        /// <summary>
        /// The MSI and extraction events are relayed as they arrive and leave the state unchanged.
        /// </summary>
        public event System.Action<string> MsIinstallinStarted;
        void RaiseMsIinstallinStarted(string appName)
        {
            System.Action<string> handler = MsIinstallinStarted;
            if (handler != null)
                handler(appName);
        }

        public event System.Action<string> MsIinstallinFinished;
        void RaiseMsIinstallinFinished(string appName)
        {
            System.Action<string> handler = MsIinstallinFinished;
            if (handler != null)
                handler(appName);
        }

        public event System.Action<DriversInstallationProcessResult> DriversInstallationProcessFinished;
        /// <summary>
        /// The installer's finish event sets Done through the lock, as a canceled download does,
        /// before subscribers are told.
        /// </summary>
        void RaiseDriversInstallationProcessFinished(DriversInstallationProcessResult result)
        {
            SafeChangeInstallerState(InstallerStates.Done);
            System.Action<DriversInstallationProcessResult> handler = DriversInstallationProcessFinished;
            if (handler != null)
                handler(result);
        }

        public event System.Action<bool> DriversExtractingFinished;
        void RaiseDriversExtractingFinished(bool result)
        {
            System.Action<bool> handler = DriversExtractingFinished;
            if (handler != null)
                handler(result);
        }

        public event EventHandler DriversExtractingStarted;
        void RaiseDriversExtractingStarted(object sender, EventArgs args)
        {
            EventHandler handler = DriversExtractingStarted;
            if (handler != null) handler(sender, args);
        }
    }
}
