/*
 * Keeps the program's saved settings behind one process-wide instance, built on first use of the
 * type. Each public getter and setter locks that instance, gets the settings object from
 * AppSettings.Load and reads or changes one value. When the load gives null, getters return a
 * fixed fallback and setters return false. A setter that changes a value sets a save-queued flag,
 * and most setters also raise a change event while still holding the lock. A one-shot timer,
 * re-armed after every run, writes the settings when that flag is set, and SaveSettings writes at
 * once.
 */
using ActivationClient;
using Common.Core.Logging;
using Common.Core.Serialization;
using Common.WinInterop.Helpers;
using Common.WinInterop.Logging;
using Common.WinInterop.ManagedProgram;
using System;
using System.ServiceProcess;
using System.Threading;

namespace App
{
	public class SettingsStore
	{
		#region events
		/// <summary>
		/// Each event starts with an empty handler, so the On methods can invoke it with no null
		/// check. Handlers run synchronously inside the setter's lock, so a slow handler holds up
		/// every other settings call.
		/// </summary>
		public event Action<bool> ShowAutoPlayChanged = delegate { };
		void OnShowAutoPlayChanged(bool value) { ShowAutoPlayChanged(value); }
		public event Action<bool> ShowTrayAppChanged = delegate { };
		void OnShowTrayAppChanged(bool value) { ShowTrayAppChanged(value); }
		public event Action<int> ProgramRunNumberChanged = delegate { };
		void OnProgramRunNumberChanged(int value) { ProgramRunNumberChanged(value); }
		public event Action<bool> DebugLoggingChanged = delegate { };
		void OnDebugLoggingChanged(bool value) { DebugLoggingChanged(value); }
		public event Action<bool> ShowWelcomeScreenChanged = delegate { };
		void OnShowWelcomeScreenChanged(bool value) { ShowWelcomeScreenChanged(value); }

		/// <summary>
		/// The string argument is the per-name key passed to the setter, so listeners can tell
		/// which entry changed.
		/// </summary>
		public event Common.Core.Action<string, bool> ReadWriteAttentionShownChanged = delegate { };
		void OnReadWriteAttentionShownChanged(string name, bool value) { ReadWriteAttentionShownChanged(name, value); }

		public event Common.Core.Action<string, bool> DrmAttentionShownChanged = delegate { };
		void OnDrmAttentionShownChanged(string name, bool value) { DrmAttentionShownChanged(name, value); }

		public event Common.Core.Action<string, bool> WiFiMessageShownChanged = delegate { };
		void OnWiFiMessageShownChanged(string name, bool value) { WiFiMessageShownChanged(name, value); }

		/// <summary>
		/// Raised with the new time and the LastUpdateCheckTimeText read after that time is stored.
		/// </summary>
		public event Common.Core.Action<DateTime?, string> LastCheckChanged = delegate { };
		void OnLastCheckChanged(DateTime? value, string source) { LastCheckChanged(value, source); }

		public event Action<System.Version> LatestVersionChanged = delegate { };
		void OnLatestVersionChanged(System.Version value) { LatestVersionChanged(value); }

		public event Action<string> ServerAddressChanged = delegate { };
		void OnServerAddressChanged(string value) { ServerAddressChanged(value); }

		#endregion

		#region timer
		/// <summary>
		/// Created with an infinite period and re-armed at the end of each callback, so callbacks
		/// cannot overlap even when a save is slow.
		/// </summary>
		System.Threading.Timer saveTimer;
		#endregion

		#region creation
		/// <summary>
		/// Runs once, from the static initializer. The saver built from a resource string is passed
		/// to AppSettings.Load, and when that gives null a default settings object is created and
		/// saved straight away.
		/// </summary>
		SettingsStore()
		{
			var data = AppSettings.Load(SettingsLoader.GetSaver(StringResources.ReadString(615)));
			if (data is null)
			{
				data = new AppSettings();

				data.Save();
			}

			// Extended logging reaches the logger only here, at startup: the threshold drops to
			// Debug when the flag is on and the current logger writes to a text file.
			// SetDebugLogging later only stores the flag and raises DebugLoggingChanged.
			if (data.EnableExtendedLogs)
				if (Common.WinInterop.ManagedProgram.ProgramBase.Current.CurrentLogger is LoggerToTextFile textLogger)
					textLogger.LoggerTreshold = Common.Core.Logging.LogMessageLevel.Debug;

			// The first save check comes two minutes (120000 ms) after construction.
			// Timeout.Infinite as the period makes the timer fire once until OnSaveTimer re-arms
			// it.
			saveTimer = new System.Threading.Timer(OnSaveTimer, null, (int)TimeSpan.FromMinutes(2).TotalMilliseconds, System.Threading.Timeout.Infinite);
		}
		/// <summary>
		/// Set when the type is first used, so the constructor's load and save happen on the first
		/// access to Instance.
		/// </summary>
		static SettingsStore instance = new SettingsStore();
		#endregion
		public static SettingsStore Instance => instance;

		/// <summary>
		/// The flag is 1 after a change and 0 otherwise. Setters set it under the lock, but
		/// SaveIfQueued clears it without the lock, so both sides use Interlocked.Exchange.
		/// </summary>
		int saveQueued = 0;
		void QueueSave()
		{
			Interlocked.Exchange(ref saveQueued, 1);
		}

		/// <summary>
		/// When the load fails this returns ulong.MaxValue, the largest value the type holds,
		/// rather than 0.
		/// </summary>
		public ulong GetUsage()
		{
			lock (this)
			{
				if (AppSettings.Load() is { } data)
					return data.TransferredBytes;
				else
					return ulong.MaxValue;
			}
		}
		/// <summary>
		/// Adds to the stored byte total and queues a save but raises no event. False means the
		/// settings could not be loaded and nothing was counted.
		/// </summary>
		public bool AddUsage(ulong amount)
		{
			lock (this)
			{
				if (AppSettings.Load() is { } data)
				{
					data.TransferredBytes += amount;
					this.QueueSave();
					return true;
				}
				else
					return false;
			}
		}
		/// <summary>
		/// A failed load reports true for this and the other display flags.
		/// </summary>
		public bool GetShowAutoPlay()
		{
			lock (this)
			{
				if (AppSettings.Load() is { } data)
					return data.ShowAutoPlay;
				else
					return true;
			}
		}
		/// <summary>
		/// Only a real change queues a save and raises the event. Setting the same value again does
		/// nothing and still returns true.
		/// </summary>
		public bool SetShowAutoPlay(bool value)
		{
			lock (this)
			{
				if (AppSettings.Load() is { } data)
				{
					if (data.ShowAutoPlay != value)
					{
						data.ShowAutoPlay = value;
						this.QueueSave();
						OnShowAutoPlayChanged(value);
					}
					return true;
				}
				else
					return false;
			}
		}

		public bool GetShowTrayApp()
		{
			lock (this)
			{
				if (AppSettings.Load() is { } data)
					return data.ShowTrayApp;
				else
					return true;
			}
		}
		public bool SetShowTrayApp(bool value)
		{
			lock (this)
			{
				if (AppSettings.Load() is { } data)
				{
					if (data.ShowTrayApp != value)
					{
						data.ShowTrayApp = value;
						this.QueueSave();
						OnShowTrayAppChanged(value);
					}
					return true;
				}
				else
					return false;
			}
		}

		/// <summary>
		/// A failed load gives 0 here, not the true that the flag getters fall back to.
		/// </summary>
		public int GetProgramRunNumber(string name)
		{
			lock (this)
			{
				if (AppSettings.Load() is { } data)
					return data.ProgramRunNumbers.ValueByName(name);
				else
					return 0;
			}
		}
		/// <summary>
		/// The flag object from FindOrCreateByName is changed in place, and a save is queued only
		/// when its Flag differs from value.
		/// </summary>
		public bool SetProgramRunNumber(string name, int value)
		{
			lock (this)
			{
				if (AppSettings.Load() is { } data)
				{
					var flag = data.ProgramRunNumbers.FindOrCreateByName(name);
					if (flag.Flag != value)
					{
						flag.Flag = value;
						this.QueueSave();
						// Only the value is reported, not the run number's name, so listeners
						// cannot tell which run number changed.
						OnProgramRunNumberChanged(value);
					}
					return true;
				}
				else
					return false;
			}
		}

		public bool GetShowWelcomeScreen()
		{
			lock (this)
			{
				if (AppSettings.Load() is { } data)
					return data.ShowWelcomeScreen;
				else
					return true;
			}
		}
		public bool SetShowWelcomeScreen(bool value)
		{
			lock (this)
			{
				if (AppSettings.Load() is { } data)
				{
					if (data.ShowWelcomeScreen != value)
					{
						data.ShowWelcomeScreen = value;
						this.QueueSave();
						OnShowWelcomeScreenChanged(value);
					}
					return true;
				}
				else
					return false;
			}
		}

		/// <summary>
		/// A failed load reports debug logging as on, though nothing here touches the logger
		/// threshold.
		/// </summary>
		public bool GetDebugLogging()
		{
			lock (this)
			{
				if (AppSettings.Load() is { } data)
					return data.EnableExtendedLogs;
				else
					return true;
			}
		}
		public bool SetDebugLogging(bool value)
		{
			lock (this)
			{
				if (AppSettings.Load() is { } data)
				{
					if (data.EnableExtendedLogs != value)
					{
						data.EnableExtendedLogs = value;
						this.QueueSave();
						OnDebugLoggingChanged(value);
					}
					return true;
				}
				else
					return false;
			}
		}

		/// <summary>
		/// Returns the stored Distributor value, or an empty string rather than null when the load
		/// fails.
		/// </summary>
		public string GetProfileName()
		{
			lock (this)
			{
				if (AppSettings.Load() is { } data)
					return data.Distributor;
				else
					return string.Empty;
			}
		}

		public bool GetMountTutorialTracksShown(string name)
		{
			lock (this)
			{
				if (AppSettings.Load() is { } data)
					return data.MountTutorialTracksShown.ValueByName(name);
				else
					return true;
			}
		}
		public bool SetMountTutorialTracksShown(string name, bool value)
		{
			lock (this)
			{
				if (AppSettings.Load() is { } data)
				{
					var flag = data.MountTutorialTracksShown.FindOrCreateByName(name);
					if (flag.Flag != value)
					{
						flag.Flag = value;
						// The mount tutorial flags raise no change event. Listeners learn of
						// these only by reading them again.
						this.QueueSave();
					}
					return true;
				}
				else
					return false;
			}
		}

		public bool GetMountTutorialBooksShown(string name)
		{
			lock (this)
			{
				if (AppSettings.Load() is { } data)
					return data.MountTutorialBooksShown.ValueByName(name);
				else
					return true;
			}
		}
		public bool SetMountTutorialBooksShown(string name, bool value)
		{
			lock (this)
			{
				if (AppSettings.Load() is { } data)
				{
					var flag = data.MountTutorialBooksShown.FindOrCreateByName(name);
					if (flag.Flag != value)
					{
						flag.Flag = value;
						this.QueueSave();
					}
					return true;
				}
				else
					return false;
			}
		}

		public bool GetMountTutorialUsbShown(string name)
		{
			lock (this)
			{
				if (AppSettings.Load() is { } data)
					return data.MountTutorialUsbShown.ValueByName(name);
				else
					return true;
			}
		}
		public bool SetMountTutorialUsbShown(string name, bool value)
		{
			lock (this)
			{
				if (AppSettings.Load() is { } data)
				{
					var flag = data.MountTutorialUsbShown.FindOrCreateByName(name);
					if (flag.Flag != value)
					{
						flag.Flag = value;
						this.QueueSave();
					}
					return true;
				}
				else
					return false;
			}
		}

		/// <summary>
		/// Unlike the mount tutorial flags, this flag and the two that follow raise an event that
		/// carries the name.
		/// </summary>
		public bool GetReadWriteAttentionShown(string name)
		{
			lock (this)
			{
				if (AppSettings.Load() is { } data)
					return data.ReadWriteAttentionShown.ValueByName(name);
				else
					return true;
			}
		}
		public bool SetReadWriteAttentionShown(string name, bool value)
		{
			lock (this)
			{
				if (AppSettings.Load() is { } data)
				{
					var flag = data.ReadWriteAttentionShown.FindOrCreateByName(name);
					if (flag.Flag != value)
					{
						flag.Flag = value;
						this.QueueSave();
						this.OnReadWriteAttentionShownChanged(name, value);
					}
					return true;
				}
				else
					return false;
			}
		}

		public bool GetDrmAttentionShown(string name)
		{
			lock (this)
			{
				if (AppSettings.Load() is { } data)
					return data.DrmAttentionShown.ValueByName(name);
				else
					return true;
			}
		}
		public bool SetDrmAttentionShown(string name, bool value)
		{
			lock (this)
			{
				if (AppSettings.Load() is { } data)
				{
					var flag = data.DrmAttentionShown.FindOrCreateByName(name);
					if (flag.Flag != value)
					{
						flag.Flag = value;
						this.QueueSave();
						this.OnDrmAttentionShownChanged(name, value);
					}
					return true;
				}
				else
					return false;
			}
		}

		public bool GetWiFiMessageShown(string name)
		{
			lock (this)
			{
				if (AppSettings.Load() is { } data)
					return data.WiFiMessageShown.ValueByName(name);
				else
					return true;
			}
		}
		public bool SetWiFiMessageShown(string name, bool value)
		{
			lock (this)
			{
				if (AppSettings.Load() is { } data)
				{
					var flag = data.WiFiMessageShown.FindOrCreateByName(name);
					if (flag.Flag != value)
					{
						flag.Flag = value;
						this.QueueSave();
						this.OnWiFiMessageShownChanged(name, value);
					}
					return true;
				}
				else
					return false;
			}
		}

		/// <summary>
		/// Null means either that no check is stored or that the load failed, and callers cannot
		/// tell these apart.
		/// </summary>
		public DateTime? GetLastCheck()
		{
			lock (this)
			{
				if (AppSettings.Load() is { } data)
					return data.LastUpdateCheck;
				else
					return null;
			}
		}

		public string GetLastUpdateCheckTimeText()
		{
			lock (this)
			{
				if (AppSettings.Load() is { } data)
					return data.LastUpdateCheckTimeText;
				else
					return null;
			}
		}
		public bool SetLastCheck(DateTime? value)
		{
			lock (this)
			{
				if (AppSettings.Load() is { } data)
				{
					// For DateTime? the first test already handles nulls: it is true when exactly
					// one side is null or both hold different times, and the rest of the condition
					// is true in each of those cases. Example: stored null and new 10:00 gives
					// true, while stored 10:00 and new 10:00 gives false.
					if ((data.LastUpdateCheck != value) && ((data.LastUpdateCheck is null) || (value is null) || ((data.LastUpdateCheck ?? default) != (value ?? default))))
					{
						data.LastUpdateCheck = value;
						this.QueueSave();
						this.OnLastCheckChanged(value, data.LastUpdateCheckTimeText);
					}
					return true;
				}
				else
					return false;
			}
		}

		public System.Version GetLatestVersion()
		{
			lock (this)
			{
				if (AppSettings.Load() is { } data)
					return data.ProgramVersionValue;
				else
					return null;
			}
		}
		/// <summary>
		/// Entry and exit are logged outside the lock, and the exit message has the result
		/// appended. The result stays false only when the load fails.
		/// </summary>
		public bool SetLatestVersion(System.Version value)
		{
			Common.Core.Logging.Logger.Log(StringResources.ReadString(1), Common.Core.Logging.LogMessageLevel.Info);
			bool result = false;
			lock (this)
			{
				if (AppSettings.Load() is { } data)
				{
					Common.Core.Logging.Logger.Log(StringResources.ReadString(90), Common.Core.Logging.LogMessageLevel.Debug);
					// Version's != compares components, so an equal version held in another object
					// is not a change. A null against a version counts as a change.
					if (data.ProgramVersionValue != value)
					{
						data.ProgramVersionValue = value;
						this.QueueSave();
						this.OnLatestVersionChanged(value);
					}
					result = true;
				}
			}
			Common.Core.Logging.Logger.Log(StringResources.ReadString(199) + result, Common.Core.Logging.LogMessageLevel.Info);
			return result;
		}

		/// <summary>
		/// Returns the stored LastActivationNumber, or null when the load fails.
		/// </summary>
		public string GetServerAddress()
		{
			lock (this)
			{
				if (AppSettings.Load() is { } data)
					return data.LastActivationNumber;
				else
					return null;
			}
		}
		public bool SetServerAddress(string value)
		{
			lock (this)
			{
				if (AppSettings.Load() is { } data)
				{
					if (data.LastActivationNumber != value)
					{
						data.LastActivationNumber = value;
						this.QueueSave();
						this.OnServerAddressChanged(value);
					}
					return true;
				}
				else
					return false;
			}
		}

		/// <summary>
		/// Compares the stored version with the installed one from the registry, and the registry
		/// is read while the lock is held. Example: stored 4.2.0 against the default 4.0.0 gives
		/// true. Unset components compare below 0, so a stored 4.2.0 is also newer than an
		/// installed 4.2. A null stored version gives false.
		/// </summary>
		public bool IsNewerVersionAvailable()
		{
			lock (this)
			{
				if (AppSettings.Load() is { } data)
				{
					var latest = data.ProgramVersionValue;
					if (latest > GetInstalledVersion())
						return true;
					else
						return false;
				}
				else
					return false;
			}
		}

		/// <summary>
		/// Writes at once, queued or not, and leaves the save-queued flag as it is, so a later
		/// timer tick writes again if a save was queued. Returns false when the load fails or
		/// data.Save reports failure.
		/// </summary>
		public bool SaveSettings()
		{
			Common.Core.Logging.Logger.Log(StringResources.ReadString(312), Common.Core.Logging.LogMessageLevel.Info);
			bool result = false;
			lock (this)
			{
				if (AppSettings.Load() is { } data)
				{
					Common.Core.Logging.Logger.Log(StringResources.ReadString(375), Common.Core.Logging.LogMessageLevel.Debug);
					result = data.Save();
				}
			}
			Common.Core.Logging.Logger.Log(StringResources.ReadString(458) + result, Common.Core.Logging.LogMessageLevel.Info);
			return result;
		}
		/// <summary>
		/// The flag is cleared before the save, so a setter that queues during the save sets it
		/// again and is written on the next tick. A failed save queues itself again and is retried
		/// on each two-minute tick. Returns true when nothing was queued.
		/// </summary>
		public bool SaveIfQueued()
		{
			if (Interlocked.Exchange(ref saveQueued, 0) == 0)
				return true;
			bool saved = this.SaveSettings();
			if (!saved)
				this.QueueSave();
			return saved;
		}
		/// <summary>
		/// The timer is re-armed only after the save returns, so the next tick comes two minutes
		/// after the save ends.
		/// </summary>
		void OnSaveTimer(object state)
		{
			this.SaveIfQueued();
			saveTimer.Change((int)TimeSpan.FromMinutes(2).TotalMilliseconds, System.Threading.Timeout.Infinite);
		}

		Version installedVersion = null;
		Version GetInstalledVersion()
		{
			// Cached after the first successful read, so a later registry change is not seen until
			// restart. Any failure to open the key, read the value or parse it returns the default
			// 4.0.0 without caching it, so the next call reads the registry again. The key is
			// opened read-only, which a user without write rights to it may do too.
			if (installedVersion is not null)
				return installedVersion;
			// This default is returned whenever the registry value cannot be read or parsed.
			Version version = new(4, 0, 0);
			try
			{
				using var k = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(StringResources.ReadString(545), false);
				// If SafeGetValue gives null, ToString throws and the catch returns the default.
				// new Version also throws on text with a single component or non-numeric parts,
				// with the same result.
				var s = RegistryHelper.SafeGetValue(k, StringResources.ReadString(584)).ToString();
				version = new Version(s);
				installedVersion = version;
			}
			catch { }
			return version;
		}
	}
}
