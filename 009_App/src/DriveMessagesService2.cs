using System;
using System.Collections.Generic;
using System.Threading;
using MelreDex.WCFServices.DriveMessagesService;
using System.ServiceModel;
using System.Diagnostics;
using WelvoLin;
using Common.WinInterop.Helpers;
using ActivationClient;

namespace App
{
    /// <summary>
    /// Implements the DriveMessages service for the IPC channel.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class DriveMessagesService2 : IDriveMessagesService
    {
        /// <summary>
        /// The subscribers.
        /// </summary>
        Dictionary<string, IDriveMessagesEventsSubscriber> subscribers = new Dictionary<string, IDriveMessagesEventsSubscriber>();

        /// <summary>
        /// The post processing list.
        /// </summary>
        List<PostProcessedFile> postProcessingList = new List<PostProcessedFile>();

        /// <summary>
        /// The helper process started in each session, by session id.
        /// </summary>
        Dictionary<int, Process> sessionProcesses = new Dictionary<int, Process>();

        /// <summary>
        /// The lock object for getting exclusive access.
        /// </summary>
        AutoResetEvent lockObject = new AutoResetEvent(true);

        /// <summary>
        /// The list of the names of the source files that have been reported as uploaded to the phone and that need to be
        /// launched after a short while.
        /// </summary>
        List<string> sourceFilesName = new List<string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="DriveMessagesService2"/> class.
        /// </summary>
        public DriveMessagesService2()
        {
            // Handlers are hooked in the constructor, so DeviceFileCache.Instance keeps this
            // service reachable, and each instance that is built subscribes once more.
            DeviceFileCache.Instance.OperationStatusChanged += new Common.Core.Action<string, string, object>(Instance_OnPostProcessingStarted);
            DeviceFileCache.Instance.OperationCompleted += new Common.Core.Action<string, string, object, bool>(Instance_OnPostProcessingFinished);
            // source file uploaded message
            DeviceFileCache.Instance.FileOperationMessage += new Common.Core.Action<string, string, AMDeviceFileOperationMessage, object>(Instance_OnFileOperationMessage);
        }

        /// <summary>
        /// For a File System event, creates a PostProcessedFile that describes the event.
        /// </summary>
        /// <param name="driveFileSystemPath">The drive file system path.</param>
        /// <param name="context">The context of the event.</param>
        private PostProcessedFile CreatePostProcessingEvent(string driveFileSystemPath, object context)
        {
            // Events are matched only by the hash of their context. A null context becomes 0, so
            // every null-context event shares one key, and a finish removes the first pending
            // entry with that key.
            return new PostProcessedFile()
            {
                DriveFileSystemPath = driveFileSystemPath,
                Context = context == null ? 0 : context.GetHashCode()
            };
        }

        /// <summary>
        /// Fired when the Drive file system service executes particular file operations.
        /// Following this message, we can launch the post-process executable in the user's
        /// session, handling in this way the WinForms related popups.
        /// </summary>
        /// <param name="applicationId">The application id.</param>
        /// <param name="driveFileSystemPath">The drive file system path.</param>
        /// <param name="context">The context of the event.</param>
        void Instance_OnPostProcessingStarted(string applicationId, string driveFileSystemPath, object context)
        {
            // we need exclusive access to both postProcessingList and sessionProcesses
            lockObject.WaitOne();

            // tracking the event
            PostProcessedFile postProcessingEvent = CreatePostProcessingEvent(driveFileSystemPath, context);
            // The event is tracked before the helper is launched, so GetPostProcessingFiles and
            // ReportSubscriberExiting already see it as pending while the launch thread runs.
            postProcessingList.Add(postProcessingEvent);

            // launch the post-process executable with specific arguments
            // this is a void call, we don't really care about the returned processes
            // we launch it in the user's detected session for this very reason
            LaunchBackupProcessWithForcedUserContext(() => NotifyEvents(postProcessingEvent), StringResources.ReadString(5413));
        }

        /// <summary>
        /// Fired when the Drive file system service has finished the post processing of a file.
        /// Stops tracking the event and notifies the subscribers.
        /// </summary>
        /// <param name="applicationId">The application id.</param>
        /// <param name="driveFileSystemPath">The drive file system path.</param>
        /// <param name="context">The context of the event.</param>
        /// <param name="success">True if the post processing succeeded.</param>
        void Instance_OnPostProcessingFinished(string applicationId, string driveFileSystemPath, object context, bool success)
        {
            // we need exclusive access to the postProcessingList
            lockObject.WaitOne();

            // Unlike the start handler, this handler acquires and releases the lock on the same
            // thread.
            try
            {
                PostProcessedFile postProcessingEvent = CreatePostProcessingEvent(driveFileSystemPath, context);
                // FindIndex returns -1 when nothing matches, so a finish with no recorded start
                // removes nothing but is still sent to subscribers.
                int index = postProcessingEvent.Context != null
                    ? postProcessingList.FindIndex(f => postProcessingEvent.Context.Equals(f.Context))
                    : -1;
                if (index >= 0)
                    postProcessingList.RemoveAt(index);

                // Subscribers are notified while lockObject is held. NotifyEvents also takes
                // lock(this), so both locks are held during the callbacks.
                NotifyEvents(postProcessingEvent, success);
            }
            finally
            {
                // This runs even if notifying throws. Otherwise the AutoResetEvent stays
                // unsignaled and every later WaitOne blocks.
                lockObject.Set();
            }
        }

        /// <summary>
        /// Handles the OnFileOperationMessage event of Instance control.
        /// </summary>
        /// <param name="serialNumber">The serial number of the device.</param>
        /// <param name="driveFileSystemPath">The drive file system path.</param>
        /// <param name="fileOperationMessage">The file operation message.</param>
        /// <param name="state">The state passed with the message.</param>
        void Instance_OnFileOperationMessage(string serialNumber, string driveFileSystemPath, AMDeviceFileOperationMessage fileOperationMessage, object state)
        {
            // Uploads only collect names. The launch waits for a drop message, so a batch of
            // uploads leads to one helper start.
            if (fileOperationMessage == AMDeviceFileOperationMessage.FakeFileCreated)
            {
                // Each path is wrapped in the same resource string on both sides before the names
                // are joined into one argument.
                lock (sourceFilesName)
                    sourceFilesName.Add(StringResources.ReadString(5442) + driveFileSystemPath + StringResources.ReadString(5442));
            }

            // This is a separate if, not an else, but one message value cannot match both codes.
            if (fileOperationMessage == AMDeviceFileOperationMessage.FakeFileDeleted)
            {
                // notify service that the application has to be launched into the user's session

                Thread tt = new Thread(() =>
                    {
                        // This sleeps for 3 seconds, so it runs off the event thread to avoid
                        // stalling the file cache.
                        LaunchEventsNotifierForUpdatingFiles();
                    });
                tt.IsBackground = true;
                tt.Start();
            }
        }

        /// <summary>
        /// Launches the backup process with(and keeps track of) the correct user context.
        /// When the service runs in Session 0, this pushes the backup process in the user's context.
        /// Even when the service doesn't run in Session 0, it was found out that the user's context
        /// might be different from the service's session => we need to have a mechanism to 
        /// keep track of the correct session, so that a single process is started per session.
        /// </summary>
        private void LaunchBackupProcessWithForcedUserContext(Common.Core.Action onComplete, string arguments = "/DriveMessages")
        {
            // The caller's lock is released only in this thread's finally. It is held across the
            // session lookup, the process creation and onComplete.
            Thread t = new Thread(() =>
                {
                    try
                    {
                        int currentUserloggedSessionId = SessionWatcherService.Instance.ActiveSessionId;
                        // A negative id means there is no active session. In that case nothing is
                        // launched, but onComplete still runs. A session that already has a
                        // tracked helper gets no second one.
                        if (currentUserloggedSessionId >= 0
                            && !sessionProcesses.ContainsKey(currentUserloggedSessionId))
                        {
                            // launch the client process in the user session
                            long processId = ProcessHelper.CreateProcessAsUser(PathResolver.GetFullPath(StringResources.ReadString(5448)),
                                                                 arguments,
                                                                 null, StringResources.ReadString(5530),
                                                                 currentUserloggedSessionId, 10u);
                            // A process id of 0 or more counts as created. GetProcessById can
                            // still throw if the process has already gone, and the catch below
                            // absorbs that.
                            if (processId >= 0)
                            {
                                try
                                {
                                    // add a trap in the list of the exiting process such that we make sure that
                                    // the background process(worker.exe) exits
                                    Process p = Process.GetProcessById((int)processId);
                                    // Exited must be hooked before EnableRaisingEvents is set, so
                                    // an exit right after the flag is turned on is not missed.
                                    p.Exited += new EventHandler(Process_Exited);
                                    p.EnableRaisingEvents = true;

                                    // this could happen - the user logged in just at this time when it was retrieved
                                    // that there is no session. Since the new client process is already attached to
                                    // this session of user's login(instead of having been attached to session 0)
                                    // we're fine in terms of handling files from the phone to the PC
                                    if (!p.HasExited)
                                        sessionProcesses.Add(p.SessionId, p);
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }

                        // execute final activity
                        if (onComplete != null)
                            onComplete();
                    }
                    finally
                    {
                        // unlock the section protected by this object
                        lockObject.Set();
                    }
                });
            // This is a background thread, so it does not keep the service process alive at
            // shutdown.
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>
        /// Waits until no more files are reported as uploaded, then launches the worker
        /// in the user's session with the list of the uploaded files.
        /// </summary>
        private void LaunchEventsNotifierForUpdatingFiles()
        {
            // wait to see that we don't get new messages(that might happen in a long-run upload
            // of many files)
            int filescount = sourceFilesName.Count;
            // The count is taken twice, 3 seconds apart. If a new upload arrives in between, this
            // run does nothing and relies on a later drop to launch. Example: 5 names, then 7,
            // means no launch.
            Thread.Sleep(3000);
            // The list is shared with the upload handler and with other drops' threads, so the
            // check, the join and the clear are done under its lock.
            lock (sourceFilesName)
            {
                int filescount2 = sourceFilesName.Count;
                // An empty list, for example a drop with no uploads before it, launches nothing. With
                // no active session (a negative id) nothing is launched either, and the names stay for
                // a later drop.
                if (filescount == filescount2 && sourceFilesName.Count > 0 && SessionWatcherService.Instance.ActiveSessionId >= 0)
                {
                    string argToPass = string.Join(StringResources.ReadString(5445), sourceFilesName.ToArray());
                    // The list is cleared right after the join, so the same names are not passed to a
                    // second helper.
                    sourceFilesName.Clear();

                    // Get the user session ID, in this manner we 
                    // make sure that the program is launched in the user interactive session
                    int currentUserloggedSessionId = SessionWatcherService.Instance.ActiveSessionId;
                    ProcessHelper.CreateProcessAsUser(PathResolver.GetFullPath(StringResources.ReadString(5448)),
                                                         StringResources.ReadString(5495) + argToPass,
                                                         null, StringResources.ReadString(5530),
                                                         currentUserloggedSessionId, 10u);
                }
            }
        }

        /// <summary>
        /// Handles the Exited event of Process object for the client process started in
        /// the user's session whenever a file operation message is received.
        /// Stops tracking the session of the exited process.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void Process_Exited(object sender, EventArgs e)
        {
            // we need an exclusive access here
            lockObject.WaitOne();

            // This takes lockObject on the thread that raises Exited. If ReportSubscriberExiting
            // is holding the lock while waiting for this process, it unhooks this handler first,
            // so this path does not run for that process.
            try
            {
                Process p = sender as Process;
                // Removal is by session, so after the helper exits, a new one can be started for
                // that session.
                if (p != null)
                {
                    // remove the info about the process that has exited...
                    sessionProcesses.Remove(p.SessionId);
                    p.Dispose();
                }
            }
            catch
            {
            }
            finally
            {
                // The lock is released even when the removal throws.
                lockObject.Set();
            }
        }

        #region IDriveMessagesService implementation

        /// <summary>
        /// Subscribes to Drive messages events.
        /// </summary>
        /// <returns>True if the operation had a successful run.</returns>
        public bool SubscribeToDriveMessagesEvents(string subscriberId)
        {
            bool res;
            IDriveMessagesEventsSubscriber subscriber;
            // Subscribers are protected by lock(this), not lockObject, so subscribing never waits
            // on a helper launch or exit.
            lock (this)
            {
                try
                {
                    // detect the call back channel
                    subscriber = OperationContext.Current.GetCallbackChannel<IDriveMessagesEventsSubscriber>();
                    // Using the indexer means a second subscription with the same id replaces the
                    // earlier callback channel instead of throwing.
                    subscribers[subscriberId] = subscriber;
                    res = true;
                }
                catch (Exception)
                {
                    // The call fails outside a WCF operation, for example when
                    // OperationContext.Current is null. That is reported as false, not thrown.
                    res = false;
                }
            }
            return res;
        }

        /// <summary>
        /// Called from the client if it's opting out from registering to Drive messages,
        /// e.g having subscribed by mistake
        /// </summary>
        public void UnsubscribeFromDriveMessagesEvents(string subscriberId)
        {
            lock (this)
            {
                // Removing an unknown id is a no-op.
                subscribers.Remove(subscriberId);
            }
        }
   
        /// <summary>
        /// Gets the post processing files.
        /// </summary>
        /// <returns>List of Post Processing files.</returns>
        public PostProcessedFile[] GetPostProcessingFiles()
        {
            // get exclusive access
            lockObject.WaitOne();

            try
            {
                // A copy is returned, so callers cannot change or enumerate the live list outside
                // the lock.
                return postProcessingList.ToArray();
            }
            finally
            {
                // release lock
                lockObject.Set();
            }
        }

        /// <summary>
        /// Reports a subscriber exiting, such that no more resources are
        /// spent with for keeping the local client alive inside the user's session,
        /// after all files have been processed.
        /// </summary>
        /// <param name="processId">The process id.</param>
        /// <returns>True if no post processing is pending.</returns>
        public bool ReportSubscriberExiting(int processId)
        {
            // get exclusive access
            lockObject.WaitOne();

            // If no post processing is pending and the process id is the tracked one,
            // remove it from the references. When 
            // it'll actually exit we dont want to get a trap and restart it.
            bool ret = (postProcessingList.Count <= 0);
            // If post-processing is still pending, the lock is released at once and the caller is
            // told to stay alive by getting false.
            if (ret)
            {
                // A process that is no longer running has nothing to wait for; the lock is released.
                Process p;
                try
                {
                    p = Process.GetProcessById(processId);
                }
                catch (ArgumentException)
                {
                    lockObject.Set();
                    return ret;
                }
                Process temp;
                // The helper counts as tracked only when the entry for its session is this same
                // process. A helper from an older session does not match.
                if (sessionProcesses.TryGetValue(p.SessionId, out temp) && temp.Id == processId)
                {
                    // do not longer monitor this exit event => this is the correct process
                    // being exited , not a process that was previously started and exited under
                    // a different user session (happens when a user is logging in
                    // while the client is launched in its session(not so often) and
                    // the client's started in "session 0" at the same time.
                    temp.EnableRaisingEvents = false;
                    // The handler is unhooked before the wait, so Process_Exited, which needs this
                    // lock, does not run when this process exits.
                    temp.Exited -= new EventHandler(Process_Exited);
                    // start a thread that waits for the client to exit and that
                    // releases the section protected by this object afterwards
                    new Thread(() =>
                        {
                            // The lock stays held until the helper has actually exited. New start
                            // events block until then, so none is handed to a process that is
                            // shutting down.
                            temp.WaitForExit();
                            // release the section protected by this object
                            lockObject.Set();
                        }) { IsBackground = true }.Start();
                    // clear user info collection
                    sessionProcesses.Remove(temp.SessionId);
                }
                else
                {
                    // if the subscriber exiting is not currently trapped - make sure that we're done
                    // with protecting the section by this object
                    lockObject.Set();
                }
            }
            else
            {
                // release the section protected by this object
                lockObject.Set();
            }

            // ret is computed under the lock, but it may be returned before the lock is released
            // by the waiting thread.
            return ret;
        }

        #endregion

        /// <summary>
        /// Notifies events to the concerned, subscribed clients.
        /// </summary>
        /// <param name="postprocessingEvent">The event.</param>
        void NotifyEvents(PostProcessedFile postprocessingEvent)
        {
            // we need exclusive access
            lock (this)
            {
                // tunefix: use a local copy of subscriber ids - in case subscribers are added
                // while the events are notified
                List<string> sid = new List<string>(subscribers.Keys);

                // notify all concerned subscribers
                for (int i = 0; i < sid.Count; ++i)
                {
                    try
                    {
                        // The key is always present here: removal happens only under lock(this),
                        // which this method holds.
                        subscribers[sid[i]].OnPostProcessingStarted(postprocessingEvent);
                    }
                    catch
                    {
                        // A subscriber whose callback throws, such as a closed channel, is dropped
                        // for good and must subscribe again.
                        subscribers.Remove(sid[i]);
                    }
                }
            }
        }

        /// <summary>
        /// This mirrors the one-argument overload. The same removal rule applies to failed
        /// callbacks.
        /// </summary>
        void NotifyEvents(PostProcessedFile postprocessingEvent, bool success)
        {
            // we need exclusive access
            lock (this)
            {
                // tunefix: use a local copy of subscriber ids - in case subscribers are added
                // while the events are notified
                List<string> sid = new List<string>(subscribers.Keys);

                // notify all concerned subscribers
                for (int i = 0; i < sid.Count; ++i)
                {
                    try
                    {
                        // Subscribers that stop receiving finish events follow the same drop rule
                        // as start events.
                        subscribers[sid[i]].OnPostProcessingFinished(postprocessingEvent, success);
                    }
                    catch
                    {
                        subscribers.Remove(sid[i]);
                    }
                }
            }
        }
    }
}
