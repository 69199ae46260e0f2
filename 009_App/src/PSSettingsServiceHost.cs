/*
 * Serves the settings held in SettingsStore to WCF clients through one shared service instance
 * whose calls may run at once, and pushes two setting changes back to subscribed clients. The
 * constructor hooks the store's ShowAutoPlay and ShowTrayApp change events and the session
 * watcher's logon event, and starts the tray app in the active session if that setting is on. Each
 * event is handed to the thread pool through a small notifier object, which then either calls
 * every subscribed client or starts the tray app process for a session. Subscribers live in one
 * dictionary guarded by lock(this), and a client whose callback throws is dropped.
 */
namespace App
{
  using System;
  using System.Collections.Generic;
  using System.ServiceModel;
  using System.Threading;
  using Common.Core.Logging;
  using MelreDex.WCFServices.PSSettingsService;
  using Common.WinInterop.ManagedProgram;

  [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
  public class PSSettingsServiceHost : IPSSettingsService
  {
    /// <summary>
    /// Keyed by the id the client supplies, with one callback channel per id; all reads and writes
    /// happen under lock(this).
    /// </summary>
    private System.Collections.Generic.Dictionary<string, MelreDex.WCFServices.PSSettingsService.IPSSettingsServiceChangesSubscriber> subscribers = new System.Collections.Generic.Dictionary<string, MelreDex.WCFServices.PSSettingsService.IPSSettingsServiceChangesSubscriber>();
    public PSSettingsServiceHost()
    {
      Common.WinInterop.ManagedProgram.ProgramBase.Current.Log(StringResources.ReadString(6185), Common.Core.Logging.LogMessageLevel.Service);
      SettingsStore.Instance.ShowAutoPlayChanged += new System.Action<bool>(OnShowAutoPlayChanged);
      SettingsStore.Instance.ShowTrayAppChanged += new System.Action<bool>(OnShowTrayAppChanged);
      // Covers a session that was already logged on when the service was built, since the logon
      // handler attached below fires only for later logons.
      if (SettingsStore.Instance.GetShowTrayApp())
        StartTrayApp(SessionWatcherService.Instance.ActiveSessionId);
      SessionWatcherService.Instance.SessionLogon += new System.Action<int>(OnSessionLogon);
      Common.WinInterop.ManagedProgram.ProgramBase.Current.Log(StringResources.ReadString(6260), Common.Core.Logging.LogMessageLevel.Service);
    }

    /// <summary>
    /// Runs on a pool thread; when disabled, nothing is started or stopped here and clients are
    /// only notified.
    /// </summary>
    private void ApplyShowTrayApp(bool enabled)
    {
      if (enabled)
        StartTrayApp(SessionWatcherService.Instance.ActiveSessionId);
      NotifyShowTrayAppChanged(enabled);
    }

    public bool SubscribeToPSSettingsChanges(string subscriberId)
    {
      lock (this)
      {
        try
        {
          // OperationContext.Current is null outside a service call, so the resulting exception
          // ends in the catch and the method returns false.
          MelreDex.WCFServices.PSSettingsService.IPSSettingsServiceChangesSubscriber ipssettingsServiceChangesSubscriber = OperationContext.Current.GetCallbackChannel<MelreDex.WCFServices.PSSettingsService.IPSSettingsServiceChangesSubscriber>();
          // The indexer replaces an earlier channel under the same id instead of throwing as Add
          // would.
          subscribers[subscriberId] = ipssettingsServiceChangesSubscriber;
          return true;
        }
        catch
        {
          return false;
        }
      }
    }

    public void UnsubscribeFromPSSettingsChanges(string subscriberId)
    {
      lock (this)
      {
        // Removing an unknown id does nothing.
        subscribers.Remove(subscriberId);
      }
    }

    /// <summary>
    /// Each getter and setter reads or writes the store setting of the same name.
    /// </summary>
    public bool GetShowAutoPlay()
    {
      return SettingsStore.Instance.GetShowAutoPlay();
    }

    public void SetShowAutoPlay(bool value)
    {
      // Change events are raised by the store, not here; a client gets OnShowAutoPlayChanged only
      // if the store raises ShowAutoPlayChanged.
      SettingsStore.Instance.SetShowAutoPlay(value);
    }

    public bool GetShowTrayApp()
    {
      return SettingsStore.Instance.GetShowTrayApp();
    }

    public void SetShowTrayApp(bool value)
    {
      SettingsStore.Instance.SetShowTrayApp(value);
    }

    public int GetProgramRunNumber(string name)
    {
      return SettingsStore.Instance.GetProgramRunNumber(name);
    }

    public void SetProgramRunNumber(string name, int value)
    {
      SettingsStore.Instance.SetProgramRunNumber(name, value);
    }

    /// <summary>
    /// From here on, several operation names differ from the store members they call, such as
    /// extended logs mapping to DebugLogging; the called member is what is read or written.
    /// </summary>
    public bool GetEnableExtendedLogs()
    {
      return SettingsStore.Instance.GetDebugLogging();
    }

    public void SetEnableExtendedLogs(bool value)
    {
      SettingsStore.Instance.SetDebugLogging(value);
    }

    public string GetDistributor()
    {
      return SettingsStore.Instance.GetProfileName();
    }

    public string GetLastActivationNumber()
    {
      return SettingsStore.Instance.GetServerAddress();
    }

    public bool GetShowWelcomeScreen()
    {
      return SettingsStore.Instance.GetShowWelcomeScreen();
    }

    public void SetShowWelcomeScreen(bool value)
    {
      SettingsStore.Instance.SetShowWelcomeScreen(value);
    }

    public bool GetIsShownMountTutorialTracks(string name)
    {
      return SettingsStore.Instance.GetMountTutorialTracksShown(name);
    }

    public void SetIsShownMountTutorialTracks(string name, bool value)
    {
      SettingsStore.Instance.SetMountTutorialTracksShown(name, value);
    }

    public bool GetIsShownMountTutorialBooks(string name)
    {
      return SettingsStore.Instance.GetMountTutorialBooksShown(name);
    }

    public void SetIsShownMountTutorialBooks(string name, bool value)
    {
      SettingsStore.Instance.SetMountTutorialBooksShown(name, value);
    }

    public bool GetIsShownMountTutorialUSB(string name)
    {
      return SettingsStore.Instance.GetMountTutorialUsbShown(name);
    }

    public void SetIsShownMountTutorialUSB(string name, bool value)
    {
      SettingsStore.Instance.SetMountTutorialUsbShown(name, value);
    }

    public bool GetShowReadWriteAttention(string name)
    {
      return SettingsStore.Instance.GetReadWriteAttentionShown(name);
    }

    public void SetShowReadWriteAttention(string name, bool value)
    {
      SettingsStore.Instance.SetReadWriteAttentionShown(name, value);
    }

    public bool GetShowDRMAttention(string name)
    {
      return SettingsStore.Instance.GetDrmAttentionShown(name);
    }

    public void SetShowDRMAttention(string name, bool value)
    {
      SettingsStore.Instance.SetDrmAttentionShown(name, value);
    }

    public bool GetShowWiFiMessage(string name)
    {
      return SettingsStore.Instance.GetWiFiMessageShown(name);
    }

    public void SetShowWiFiMessage(string name, bool value)
    {
      SettingsStore.Instance.SetWiFiMessageShown(name, value);
    }

    private void NotifyShowAutoPlayChanged(bool value)
    {
      lock (this)
      {
        // The keys are copied first so entries can be removed inside the loop without breaking a
        // live enumeration of the dictionary.
        List<string> stringList = new System.Collections.Generic.List<string>(subscribers.Keys);
        int index = 0;
        while (index < stringList.Count)
        {
          try
          {
            // Callbacks run while the lock is held, so a slow client delays subscribing,
            // unsubscribing and the other notification until it returns.
            subscribers[stringList[index]].OnShowAutoPlayChanged(value);
          }
          catch
          {
            // A client whose callback throws is removed for good and must subscribe again; the
            // loop goes on with the remaining ids.
            subscribers.Remove(stringList[index]);
          }
          ++index;
        }
      }
    }

    private void NotifyShowTrayAppChanged(bool value)
    {
      lock (this)
      {
        // Same copy-then-call pattern as NotifyShowAutoPlayChanged, for the tray app setting.
        List<string> stringList = new System.Collections.Generic.List<string>(subscribers.Keys);
        int index = 0;
        while (index < stringList.Count)
        {
          try
          {
            subscribers[stringList[index]].OnShowTrayAppChanged(value);
          }
          catch
          {
            subscribers.Remove(stringList[index]);
          }
          ++index;
        }
      }
    }

    public bool IsUpdated()
    {
      return SettingsStore.Instance.IsNewerVersionAvailable();
    }

    private void StartTrayApp(int sessionId)
    {
      Common.WinInterop.ManagedProgram.ProgramBase.Current.Log(StringResources.ReadString(5942) + sessionId, Common.Core.Logging.LogMessageLevel.Important);
      // Launches the resolved program path in the given session with empty arguments; a return
      // value of zero or more counts as started, and that result is only logged, never returned.
      bool started = Common.WinInterop.Helpers.ProcessHelper.CreateProcessAsUser(Common.WinInterop.Helpers.PathResolver.GetFullPath(StringResources.ReadString(5448)), "", null, StringResources.ReadString(5530), sessionId, 10U) >= 0L;
      Common.WinInterop.ManagedProgram.ProgramBase.Current.Log(StringResources.ReadString(6051) + sessionId + StringResources.ReadString(6162) + started, Common.Core.Logging.LogMessageLevel.Service);
    }

    private void OnShowAutoPlayChanged(bool enabled)
    {
      // Queuing the work lets the thread that raised the store event return without waiting on
      // client callbacks or the subscriber lock.
      PSSettingsServiceHost.AutoPlayNotifier autoPlayNotifier = new PSSettingsServiceHost.AutoPlayNotifier();
      autoPlayNotifier.enabled = enabled;
      autoPlayNotifier.owner = this;
      ThreadPool.QueueUserWorkItem(autoPlayNotifier.Run);
    }

    private void OnShowTrayAppChanged(bool enabled)
    {
      PSSettingsServiceHost.TrayAppNotifier trayAppNotifier = new PSSettingsServiceHost.TrayAppNotifier();
      trayAppNotifier.enabled = enabled;
      trayAppNotifier.owner = this;
      ThreadPool.QueueUserWorkItem(trayAppNotifier.Run);
    }

    /// <summary>
    /// Each logon is queued separately, so several logons may start tray apps on different pool
    /// threads at once.
    /// </summary>
    private void OnSessionLogon(int sessionId)
    {
      PSSettingsServiceHost.LogonNotifier logonNotifier = new PSSettingsServiceHost.LogonNotifier();
      logonNotifier.sessionId = sessionId;
      logonNotifier.owner = this;
      ThreadPool.QueueUserWorkItem(logonNotifier.Run);
    }

    /// <summary>
    /// Carries the new value and the owning host into a queued work item; the state argument of Run
    /// is not used.
    /// </summary>
    private sealed class AutoPlayNotifier
    {
      public bool enabled;
      public PSSettingsServiceHost owner;

      public void Run(object state) => this.owner.NotifyShowAutoPlayChanged(this.enabled);
    }

    private sealed class TrayAppNotifier
    {
      public bool enabled;
      public PSSettingsServiceHost owner;

      public void Run(object state) => this.owner.ApplyShowTrayApp(this.enabled);
    }

    /// <summary>
    /// Carries the session id of the logon to start the tray app in.
    /// </summary>
    private sealed class LogonNotifier
    {
      public int sessionId;
      public PSSettingsServiceHost owner;

      public void Run(object state)
      {
        // The setting is read when the work item runs, not at logon, so turning it off in between
        // means nothing is started.
        if (!SettingsStore.Instance.GetShowTrayApp())
          return;
        this.owner.StartTrayApp(this.sessionId);
      }
    }
  }
}
