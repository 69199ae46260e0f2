/*
 * Tracks whether an update installer sits in the "Updates" directory, runs periodic update checks
 * through an update manager, and pushes events to clients over WCF callback channels. The
 * constructor wires settings, manager and device events, reads the directory once, then starts a
 * one-shot timer that fires at once; most check outcomes re-arm it for three hours. Availability,
 * version, last-check time and subscribers are shared state guarded by locking on the instance,
 * and RefreshUpdateStatus caches its directory read for two minutes unless a delay is passed.
 * Installation runs on its own thread, which stops the manager, notifies clients, requests
 * termination, waits and then launches the installer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.Threading;
using Common.Core.Logging;
using Common.Core.Types;
using MelreDex.WCFServices.UpdateService;
using Common.WinInterop.Helpers;
using Common.WinInterop.ManagedProgram;

namespace App
{
	/// <summary>
	/// One object serves every call with calls running concurrently, which is why each member that
	/// touches shared state locks the instance.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
	public class UpdateServiceHost : IUpdateService
	{
		private const string c_updateExeFilename = "PhoneStickUpdate.exe";

		private bool _isUpdateAvailable;
		private Version _updateVersion;
		private UpdateLocation _updateLocation;
		private UpdateVersionGate _versionGate;
		private UpdateManager _updateManager;
		private Timer _checkUpdatesTimer;
		/// <summary>
		/// Keyed by the client-supplied id, so subscribing again with the same id replaces the old
		/// callback; callbacks that throw are removed during notification.
		/// </summary>
		private Dictionary<string, IUpdateServiceEventsSubscriber> _subscribersDict = new Dictionary<string, IUpdateServiceEventsSubscriber>();
		/// <summary>
		/// Null means the directory has not been read yet, which forces the next
		/// RefreshUpdateStatus to run.
		/// </summary>
		private DateTime? _lastUpdateCheckCompletedTime = null;
		/// <summary>
		/// Kept so InstallUpdate can tell whether an installer thread is still alive.
		/// </summary>
		private Thread _installThread;

		public UpdateServiceHost()
		{
			SettingsStore.Instance.LastCheckChanged += new Common.Core.Action<DateTime?, string>(OnLastCheckChanged);

			_updateLocation = new UpdateLocation();
			_versionGate = new UpdateVersionGate();
			_updateManager = new UpdateManager(
				_versionGate,
				_updateLocation,
				ProgramBase.Current.CurrentLogger);

			_updateManager.RSSCheckFailed += OnRSSCheckFailed;
			_updateManager.UpdateDownloadStarted += OnUpdateDownloadStarted;
			_updateManager.UpdateDownloadFailed += OnUpdateDownloadFailed;
			_updateManager.UpdateDownloadSucceeded += OnUpdateDownloadSucceeded;

			DeviceDataService.Instance.RemountConfirmation += new Action<Boxed<bool>>(OnRemountConfirmation);

			// The first call always reads the directory, because no check time is recorded yet.
			RefreshUpdateStatus(null);

			if (_updateVersion != null)
				_versionGate.SaveLastInstalledUpdateVersion(_updateVersion);

			// The timer is started only once the field holds it, since the first check can re-arm it
			// through the field at once.
			_checkUpdatesTimer = new Timer(OnCheckUpdatesTimerTimeout, null, Timeout.Infinite, Timeout.Infinite);
			// Due time 0 with no period runs one check at once on a pool thread; later checks rely
			// on RestartUpdateCheckTimer.
			_checkUpdatesTimer.Change(0, Timeout.Infinite);
		}

		/// <summary>
		/// The static initializer builds the host, and with it the timer, the first time the type
		/// is used.
		/// </summary>
		private static UpdateServiceHost _current = new UpdateServiceHost();

		public static UpdateServiceHost Instance
		{
			get { return _current; }
			set { _current = value; }
		}

		private void OnRemountConfirmation(Boxed<bool> handled)
		{
			lock (this)
			{
				// When an update is waiting, the remount is marked not handled and a process named
				// by string resources is started in the active user session.
				if (this.GetIsUpdateAvailable())
				{
					handled.Value = false;
					ProcessHelper.CreateProcessAsUser(PathResolver.GetFullPath(StringResources.ReadString(5672)), StringResources.ReadString(6910), null, StringResources.ReadString(5530), SessionWatcherService.Instance.ActiveSessionId, 10);
				}
			}
		}

		public void RefreshUpdateStatus(TimeSpan? delay = null)
		{
			lock (this)
			{
				DateTime now = DateTime.Now;

				// A null delay means two minutes. A negative delay such as -1 second makes the
				// elapsed-time test below always true.
				TimeSpan checkDelay =
					(delay != null) ?
					delay.GetValueOrDefault() :
					TimeSpan.FromMinutes(2);

				// Runs when there was no earlier read, when the clock has moved back, or when more
				// than the delay has passed; for example, with the default of two minutes, a last
				// read at 10:00 and a call at 10:01 keep the cached values.
				if ((_lastUpdateCheckCompletedTime == null) ||
					(now < _lastUpdateCheckCompletedTime.Value) ||
					(now - _lastUpdateCheckCompletedTime.Value > checkDelay))
				{
					DirectoryInfo updateDirectory = DirectoryHelper.GetDirectory("Updates", true);

					string updateFilename = null;
					if ((updateDirectory != null) &&
						File.Exists(updateFilename = Path.Combine(updateDirectory.FullName, c_updateExeFilename)))
					{
						_isUpdateAvailable = true;

						try
						{
							var versionInfo = FileVersionInfo.GetVersionInfo(updateFilename);
							_updateVersion = new Version(versionInfo.FileVersion);

							if (_updateVersion <= UpdateVersionGate.CurrentVersion)
							{
								try
								{
									File.Delete(updateFilename);
								}
								catch
								{ }

								_isUpdateAvailable = false;
								_updateVersion = null;
							}
						}
						catch
						{
							// If the version cannot be read, the update still counts as available
							// but with a null version.
							_updateVersion = null;
						}
					}
					else
					{
						_isUpdateAvailable = false;
						_updateVersion = null;
					}

					// Stamped after the read, so the cache window is counted from when the read
					// finished.
					_lastUpdateCheckCompletedTime = DateTime.Now;
				}
			}
		}

		private void RestartUpdateCheckTimer()
		{
			_checkUpdatesTimer.Change(TimeSpan.FromHours(3), Timeout.InfiniteTimeSpan);
		}

		private void OnCheckUpdatesTimerTimeout(object state)
		{
			// On false the timer is re-armed here; on true re-arming is left to the manager event
			// handlers.
			bool result = _updateManager.CheckForNewUpdates(false, false);

			if (result == false)
				RestartUpdateCheckTimer();
		}

		private void OnRSSCheckFailed(UpdateDownloadSender sender, UpdateDownloadResultEventArgs e)
		{
			Logger.Log(string.Concat(StringResources.ReadString(6987), e.Reason, StringResources.ReadString(7098), e.Error), LogMessageLevel.Warning);

			// A final update with its feed present starts that download and returns without
			// recording a check time or re-arming the timer.
			if ((e.Reason == UpdateDownloadResultEventArgs.UpdateResultReason.FinalUpdate) &&
				(e.FinalUpdateRss != null))
			{
				_updateManager.DownloadFinalUpdate();
				return;
			}

			SettingsStore.Instance.SetLastCheck(DateTime.Now);
			RestartUpdateCheckTimer();
		}

		private void OnUpdateDownloadStarted(object sender, EventArgs e)
		{
			SettingsStore.Instance.SetLastCheck(DateTime.Now);
			RestartUpdateCheckTimer();
		}

		private void OnUpdateDownloadFailed(object sender, UpdateErrorEventArgs e)
		{
			SettingsStore.Instance.SetLastCheck(DateTime.Now);
			RestartUpdateCheckTimer();
		}

		private void OnUpdateDownloadSucceeded(object sender, UpdateReadyEventArgs e)
		{
			if (e.IsReady)
			{
				try
				{
					DirectoryInfo updateDirectory = DirectoryHelper.GetDirectory("Updates", true);

					if (updateDirectory != null)
					{
						string filename = Path.Combine(updateDirectory.FullName, c_updateExeFilename);

						// File.Move fails when the target exists, so an older installer is deleted
						// first.
						if (File.Exists(filename))
							File.Delete(filename);

						File.Move(Path.Combine(((IUpdateLocation)_updateLocation).TempDirectory, ((IUpdateLocation)_updateLocation).UpdatePackageFilename), filename);

						// A negative delay forces the directory to be read again so the moved
						// file's version is picked up at once.
						RefreshUpdateStatus(TimeSpan.FromSeconds(-1));

						if (_updateVersion != null)
							_versionGate.SaveLastInstalledUpdateVersion(_updateVersion);

						// Subscribers may receive a null version if the file's version could not
						// be read.
						OnUpdateDownloaded(_updateVersion);
					}
				}
				catch
				{ }
			}

			// Reached whether the move succeeded, failed or was skipped because the package was
			// not ready.
			SettingsStore.Instance.SetLastCheck(DateTime.Now);
			RestartUpdateCheckTimer();
		}

		#region IUpdateService Members

		public bool SubscribeToUpdateEvents(string subscriberId)
		{
			lock (this)
			{
				try
				{
					// Outside a WCF operation there is no current context, and the resulting
					// exception becomes a false result.
					IUpdateServiceEventsSubscriber subscriber = OperationContext.Current.GetCallbackChannel<IUpdateServiceEventsSubscriber>();

					_subscribersDict[subscriberId] = subscriber;

					return true;
				}
				catch
				{
					return false;
				}
			}
		}

		public void UnsubscribeFromUpdateEvents(string subscriberId)
		{
			lock (this)
			{
				_subscribersDict.Remove(subscriberId);
			}
		}

		public bool GetIsUpdateAvailable()
		{
			lock (this)
			{
				RefreshUpdateStatus(null);
				return this._isUpdateAvailable;
			}
		}

		public Version GetUpdateVersion()
		{
			lock (this)
			{
				RefreshUpdateStatus(null);
				return this._updateVersion;
			}
		}

		public string GetLastUpdateCheckTime()
		{
			lock (this)
			{
				return SettingsStore.Instance.GetLastUpdateCheckTimeText();
			}
		}

		public void InstallUpdate()
		{
			lock (this)
			{
				// A call while an installation is under way does nothing, so the installer is not
				// launched twice.
				if (_installThread != null && _installThread.IsAlive)
					return;

				// A zero delay forces a fresh read unless the last one finished in the same
				// instant.
				RefreshUpdateStatus(TimeSpan.Zero);

				if (_isUpdateAvailable == false)
				{
					// Reason 1: no update; the thread below uses 2 when the installer is missing
					// and 3 when it cannot be started.
					OnInstallUpdateFailed(1);
					return;
				}

				_installThread = new Thread(InstallUpdateThreadProcedure);
				_installThread.Start();
			}
		}

		private void InstallUpdateThreadProcedure()
		{
			// The manager is stopped before anything else; the termination request and a
			// five-second wait come before the installer is launched.
			_updateManager.Abort();

			OnInstallUpdateStarting();

			LifetimeService2.Instance.RequestTermination(StringResources.ReadString(4406), null);

			Thread.Sleep(TimeSpan.FromSeconds(5));

			DirectoryInfo updateDirectory = DirectoryHelper.GetDirectory("Updates", true);

			string updateExe;
			if ((updateDirectory != null) &&
				File.Exists(updateExe = Path.Combine(updateDirectory.FullName, c_updateExeFilename)))
			{
				// The installer gets "/install"; a negative process id counts as a failed launch.
				long processId = ProcessHelper.CreateProcessAsUser(updateExe, "/install", null, StringResources.ReadString(5530), SessionWatcherService.Instance.ActiveSessionId, 10);

				if (processId >= 0)
					return;

				OnInstallUpdateFailed(3);
				return;
			}

			OnInstallUpdateFailed(2);
		}

		private void OnLastCheckChanged(DateTime? checkTimestamp, string checkTime)
		{
			// Runs on the thread pool so the settings store's event does not wait on this lock or
			// on client callbacks.
			ThreadPool.QueueUserWorkItem(state => OnLastUpdateCheckTimeChanged(checkTime));
		}

		private void OnLastUpdateCheckTimeChanged(string checkTime)
		{
			lock (this)
			{
				// The keys are copied so failing subscribers can be removed from the dictionary
				// during the loop.
				List<string> subscriberIds = new List<string>(_subscribersDict.Keys);

				for (int i = 0; i < subscriberIds.Count; i++)
				{
					try
					{
						_subscribersDict[subscriberIds[i]].OnLastUpdateCheckTimeChanged(checkTime);
					}
					catch
					{
						_subscribersDict.Remove(subscriberIds[i]);
					}
				}
			}
		}

		private void OnUpdateDownloaded(Version version)
		{
			lock (this)
			{
				// Same copy-and-prune loop as the check-time notification: a subscriber whose
				// callback throws is dropped.
				List<string> subscriberIds = new List<string>(_subscribersDict.Keys);

				for (int i = 0; i < subscriberIds.Count; i++)
				{
					try
					{
						_subscribersDict[subscriberIds[i]].OnUpdateDownloaded(version);
					}
					catch
					{
						_subscribersDict.Remove(subscriberIds[i]);
					}
				}
			}
		}

		private void OnInstallUpdateStarting()
		{
			lock (this)
			{
				// Same copy-and-prune loop, signalling that the service is about to stop for
				// installation.
				List<string> subscriberIds = new List<string>(_subscribersDict.Keys);

				for (int i = 0; i < subscriberIds.Count; i++)
				{
					try
					{
						_subscribersDict[subscriberIds[i]].OnInstallUpdateStarting();
					}
					catch
					{
						_subscribersDict.Remove(subscriberIds[i]);
					}
				}
			}
		}

		private void OnInstallUpdateFailed(int reason)
		{
			lock (this)
			{
				// Same copy-and-prune loop, passing the numeric failure reason to each subscriber.
				List<string> subscriberIds = new List<string>(_subscribersDict.Keys);

				for (int i = 0; i < subscriberIds.Count; i++)
				{
					try
					{
						_subscribersDict[subscriberIds[i]].OnInstallUpdateFailed(reason);
					}
					catch
					{
						_subscribersDict.Remove(subscriberIds[i]);
					}
				}
			}
		}

		#endregion
	}
}
