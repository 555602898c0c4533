/*
 * Runs the device's two-way data synchronisation. Each run pushes locally queued task changes,
 * attachments, job history events and user activity logs, then pulls configuration, workflows and
 * job updates, and finishes with job housekeeping and telemetry. A run starts from a LoginSuccess
 * message or a manual request (DoSyncAfterLogin, StartManualSync), or on non-Android platforms
 * from a repeating 20-second Xamarin.Forms timer that fires once a static Stopwatch passes the
 * configured interval. PushOfflineChanges is the entry point that takes a static run flag through
 * GetRunStatus, so one run proceeds at a time; it retries the push-and-pull chain on exceptions
 * and releases the flag in its finally block. Progress reaches the UI through MessagingCenter
 * messages and toasts, and the current user is re-read from the authentication service at each
 * stage.
 */
using AlviLin.DataDomain.Common.Models;
using AlviLin.DataDomain.Common.Models.Identity;
using AlviLin.DataDomain.Common.Models.Spatial;
using AlviLin.DataDomain.DeviceDb.Models;
using AlviLin.Device.Foundation;
using AlviLin.Device.Interfaces;
using AlviLin.Device.Interfaces.DataStores;
using AlviLin.Device.Interfaces.Logging;
using AlviLin.Device.Models;
using AlviLin.Device.Stores;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace AlviLin.Device.Services
{
    /// <summary>
    /// One instance holds every data store a sync run touches. The run flag, job-update flag,
    /// platform flag, background-started flag and background stopwatch are static, so their state
    /// is shared by every instance in the process.
    /// </summary>
    public class SyncService : ISyncService, IPushDataHandler<JobDownload>, IPushDataHandler<JobUpload>
    {
        protected readonly IAlviLinUserDataStore AlviLinUserDataStore;
        protected readonly IConfigurationDataStore ConfigurationDataStore;
        protected readonly IJobBackgroundSyncDataStore JobDataStore;
        protected readonly IWorkflowDataStore WorkflowDataStore;
        protected readonly INLogger Logger;
        protected readonly IJobItemDataStore JobItemDataStore;
        protected readonly Foundation.IAlviLinSettings Settings;
        protected readonly IDeviceInfoService DeviceService;
        protected readonly ISyncDataStore SyncDataStore;
        protected readonly IAuthenticationService Authentication;
        protected readonly Device.Interfaces.AFileService FileService;
        protected readonly IPlatformFilePath Platform;
        protected readonly INotification Notifier;
        protected readonly IHousekeeper HouseKeeper;
        protected readonly IUserActivityDataStore UserActivityDataStore;
        /// <summary>
        /// Read and written only through GetRunStatus; it is true while a PushOfflineChanges run
        /// sits between acquiring and releasing it.
        /// </summary>
        private static bool _syncRunning = false;
        /// <summary>
        /// Set once the repeating timer is registered, so later calls to StartBackgroundSyncProcess
        /// don't register a second one; nothing in this class clears it again.
        /// </summary>
        private static bool _backgroundProcessStarted = false;

        /// <summary>
        /// Overwritten from Authentication.CurrentUser at the start of PushOfflineChanges and of
        /// each push or pull stage, so a value set by a caller lasts only until the next run.
        /// </summary>
        public AlviLinUser CurrentUser { get; set; }
        /// <summary>
        /// Measures time since the last background run finished, or since background syncing
        /// started. The timer callback compares its elapsed minutes with _defaultTimespan, and
        /// PushOfflineChanges stops it while a run is in progress.
        /// </summary>
        private static readonly Stopwatch StopWatch = new Stopwatch();

        //set the timer to 20 seconds
        private int _timerIntervalInSeconds = 20;

        /// <summary>
        /// Minutes between background runs. The initial 2 is replaced by Settings.SyncInterval when
        /// the stopwatch first starts, and a value of 0 makes the timer callback reload the
        /// setting.
        /// </summary>
        private int _defaultTimespan = 2;
        /// <summary>
        /// Guards the read-and-set of _syncRunning in GetRunStatus, so testing and taking the flag
        /// happen as one step.
        /// </summary>
        private readonly object _syncLock = new object();
        /// <summary>
        /// Guards _jobUpdated inside CheckJobUpdates.
        /// </summary>
        private readonly object _syncJobUpdateLock = new object();
        /// <summary>
        /// Set when StartBackgroundSyncProcess runs on Android. From then on the timer path is
        /// skipped, and PushOfflineChanges leaves StopWatch stopped after each run.
        /// </summary>
        private static bool _isAndroid = false;
        /// <summary>
        /// Records that a job pull brought job changes. PullJobUpdates only ever sets it to true;
        /// clearing it is left to callers of CheckJobUpdates.
        /// </summary>
        private static bool _jobUpdated = false;

        /// <summary>
        /// Per-run counters shared by PushChanges, PullJobUpdates and Finalize. The values are
        /// strings because Finalize copies them straight into the telemetry dictionary.
        /// </summary>
        public Dictionary<string, string> Statistics { get; set; } = new Dictionary<string, string>();

        public SyncService(IJobBackgroundSyncDataStore jobDataStore, IConfigurationDataStore configurationDataStore,
            IAlviLinUserDataStore alviLinUserDataStore, IWorkflowDataStore workflowDataStore,
            Interfaces.Logging.IAlviLinLoggingService logger, IJobItemDataStore jobItemDataStore,
             Interfaces.DataStores.ISyncDataStore syncDataStore, Foundation.IAlviLinSettings settings, Interfaces.IDeviceInfoService deviceService,
             IAuthenticationService authentication, INotification notifier, IPlatformFilePath platform, AFileService fileService,
             IHousekeeper houseKeeper, IUserActivityDataStore userActivityDataStore)
        {
            JobDataStore = jobDataStore;
            ConfigurationDataStore = configurationDataStore;
            AlviLinUserDataStore = alviLinUserDataStore;
            WorkflowDataStore = workflowDataStore;
            // GetType() gives the runtime type, so a derived service logs under its own name.
            Logger = logger.GetLogger(GetType());
            JobItemDataStore = jobItemDataStore;
            Settings = settings;
            DeviceService = deviceService;
            SyncDataStore = syncDataStore;
            Authentication = authentication;
            FileService = fileService;
            Platform = platform;
            Notifier = notifier;
            HouseKeeper = houseKeeper;
            UserActivityDataStore = userActivityDataStore;

            //since this service class service is always available upon starting up then 
            //this constructor will be the first that will be initialised. 
            //The idea here is to set the device profile list before anything 
            //else happens because this will dictate the permission system behaviour. 
            configurationDataStore.RefreshDeviceProfiles();
        }

        /// <summary>
        /// Counts retries in the latest PushOfflineChanges run. It is 0 when the first attempt gets
        /// through and at most SyncRetryCount - 1, because it is decremented again before the final
        /// rethrow; Finalize reports it as RetryCount.
        /// </summary>
        public int RetryCounter { get; set; }

        public void ResetHttpClient()
        {
            // Each store is reached through ?., so a store that wasn't supplied is skipped; only
            // these five stores have their HTTP clients reset.
            AlviLinUserDataStore?.ResetHttpClient();
            ConfigurationDataStore?.ResetHttpClient();
            WorkflowDataStore?.ResetHttpClient();
            JobDataStore?.ResetHttpClient();
            JobItemDataStore?.ResetHttpClient();
        }

        /// <summary>
        /// Destructor. See https://stackoverflow.com/questions/3798412/difference-between-dispose-and-destructor-in-c-sharp
        /// </summary>
        ~SyncService()
        {
            // Removes the LoginSuccess subscription that StartMessageListener adds, using this
            // instance as the subscriber key.
            MessagingCenter.Unsubscribe<ViewModelBase, AlviLinUser>(this, "LoginSuccess");
        }

        /// <summary>
        /// Initialise synchronisation after login is done.
        /// </summary>
        /// <param name="s">Message sender</param>
        /// <param name="user">AlviLin Authenticated user</param>
        public async void DoSyncAfterLogin(object s, AlviLinUser user)
        {
            // In offline mode the sync is skipped. The UI gets the offline status and
            // SyncCompleted so waiting screens can continue, and CurrentUser is left unchanged.
            if (Settings.WorkOffline)
            {
                //set UI to offline version
                MessagingCenter.Send<object, string>(this, "UpdateSyncStatus", "OFFLINE MODE");
                // SyncCompleted is sent under the ISyncService type, so only subscribers
                // registered for that sender type receive it.
                MessagingCenter.Send(this as ISyncService, "SyncCompleted");
                return;
            }

            CurrentUser = user;

            // Every check below exits by throwing, so each failure path ends in the catch block's
            // error log and "Manual Synchronization Failed" toast.
            try
            {
                //check connection
                if (!DeviceService.IsOnline(Settings.RequireFastMobileConnection))
                {
                    // LoginFailed is sent before the throw, because the exception itself is only
                    // logged and toasted and never reaches the UI.
                    MessagingCenter.Send<object>(this, "LoginFailed");
                    throw new Exception("Device is Offline.");
                }

                //validate user and token
                var validUser = await Authentication.ChallengeToken();
                // A false result from the token challenge is treated as an expired session and
                // ends this login-triggered sync.
                if (!validUser)
                {
                    MessagingCenter.Send<object>(this, "LoginFailed");
                    throw new Exception("Session already expired.");
                }

                // GetRunStatus() with no argument only reads the flag. If a run is already going,
                // a user who is still authenticated gets SyncCompleted so the UI can move on while
                // that run continues; otherwise LoginFailed is sent.
                if (GetRunStatus())
                {
                    if (Authentication.CurrentUser != null)
                    {
                        MessagingCenter.Send(this as ISyncService, "SyncCompleted");
                    }
                    else
                    {
                        MessagingCenter.Send<object>(this, "LoginFailed");
                    }
                    throw new Exception("Process is already running");
                }

                // Passing true makes PushOfflineChanges send SyncStarted and SyncCompleted and
                // show toasts. PushOfflineChanges takes the run flag itself, so if another run
                // starts between the check above and this call, this call only updates the user's
                // location.
                await PushOfflineChanges(true);
            }
            catch (Exception e)
            {
                Logger.Error($"DoSyncAfterLogin Failed {e}", true);
                Notifier.ToastMessage($"Manual Synchronization Failed: {e.Message}", true);
            }
            finally
            {
                // A collection is forced after every login-triggered attempt, whether the sync
                // succeeded, was skipped or failed.
                GC.Collect();
            }
        }

        /// <summary>
        /// Returns a sample of a metric message for logging only.
        /// </summary>
        /// <param name="duration"></param>
        /// <param name="sentBytes"></param>
        /// <param name="recBytes"></param>
        /// <param name="userName"></param>
        /// <returns></returns>
        private string GetSnapShortMsg(double duration, long sentBytes, long recBytes, string userName)
        {
            // Formats one telemetry line. Byte counts are divided by 1024 and shown with up to two
            // decimals, so 1536 sent bytes become "Sent: 1.5 KB". userName is upper-cased without
            // a null check, and every caller here wraps this call in a try/catch that ignores
            // failures.
            var info = DeviceService.GetDeviceInfo();
            var deviceName = info.DeviceName;
            var batteryLevel = info.BatteryChargePercentage;

            return $"User:{userName.ToUpper()}, Device:{deviceName}, Battery:{batteryLevel}%, " +
                $"{DateTime.UtcNow}, {duration} secs, Sent: {sentBytes / 1024f:0.##} KB, Rcvd: {recBytes / 1024f:0.##} KB";
        }

        public async Task SyncUsersAsync()
        {
            // Delegates user synchronisation to the user store; PushOfflineChanges doesn't call
            // it.
            await AlviLinUserDataStore.SyncUsersAsync();
        }

        /// <summary>
        /// Removes the login message listener
        /// </summary>
        public void RemoveMessageListener()
        {
            // Undoes StartMessageListener; after this, LoginSuccess messages no longer start
            // DoSyncAfterLogin on this instance.
            MessagingCenter.Unsubscribe<ViewModelBase, AlviLinUser>(this, "LoginSuccess");
        }

        /// <summary>
        /// Starts the login message listener
        /// </summary>
        public void StartMessageListener()
        {
            // Only messages whose sender is a ViewModelBase and whose payload is an AlviLinUser
            // reach DoSyncAfterLogin. It is an async void handler, so the sender doesn't wait for
            // the sync to finish.
            MessagingCenter.Subscribe<ViewModelBase, AlviLinUser>(this, "LoginSuccess", DoSyncAfterLogin);
        }

        /// <summary>
        /// Reports offline mode to the UI and releases anything waiting on SyncCompleted. It
        /// doesn't change Settings.WorkOffline, which DoSyncAfterLogin and StartManualSync read.
        /// </summary>
        public void WorkOffline()
        {
            //set UI to offline version
            MessagingCenter.Send<object, string>(this, "UpdateSyncStatus", "OFFLINE MODE");
            Notifier.ToastMessage("You are working OFFLINE. Please login again to enable ONLINE mode.");
            MessagingCenter.Send(this as ISyncService, "SyncCompleted");
        }

        public async Task<bool> RequestJob(AlviLinUser user, GeoPoint location)
        {
            // Pass-through to the job store; it doesn't check the run flag, so it can run while a
            // sync is in progress.
            return await JobDataStore.RequestJob(user, location);
        }

        public bool GetRunStatus(bool? stopOrStart = null)
        {
            // Acts as a try-acquire. GetRunStatus(true) returns true only when it switches the
            // flag from false to true, and returns false if a run already holds it.
            // GetRunStatus(false) clears the flag and returns false, and GetRunStatus() only reads
            // it. For example, if two callers both pass true, the first gets true and the second
            // false until the first passes false.
            lock (_syncLock)
            {
                //False means stop, True means start; starting while a run is going returns false
                if (stopOrStart == true && _syncRunning)
                {
                    return false;
                }

                if (stopOrStart != null)
                {
                    _syncRunning = (bool)stopOrStart;
                }

                return _syncRunning;
            }
        }

        public bool CheckJobUpdates(bool? turnOn = null)
        {
            // With turnOn null this only reads the flag; true or false overwrites it and returns
            // the new value.
            lock (_syncJobUpdateLock)
            {
                //false = nothing new, true = has updates
                if (turnOn != null)
                {
                    _jobUpdated = (bool)turnOn;
                }

                return _jobUpdated;
            }
        }

        public async Task StartManualSync()
        {
            // Records that the stored credentials were just checked, so the second
            // OnlineAuthentication call below is skipped.
            var validated = false;

            //Change mOde to Online
            if (DeviceService.IsOnline() && Settings.WorkOffline)
            {
                // Leaving offline mode needs a fresh online login with the saved portal, user name
                // and password. If that fails, WorkOffline stays true and the branch below sends
                // LoginFailed.
                var offlineLogin = await Authentication.OnlineAuthentication(Settings.Portal, Settings.UserName, Settings.Password);

                if (offlineLogin)
                {
                    CurrentUser = Authentication.CurrentUser;
                    //toggle to online mode 
                    Settings.WorkOffline = false;
                    Notifier.ToastMessage("You are now working in ONLINE mode.");
                    validated = true;
                }
            }

            // A manual sync needs an authenticated user and online mode; otherwise the UI only
            // gets LoginFailed.
            if (Authentication.CurrentUser != null && !Settings.WorkOffline)
            {
                //manual sync
                try
                {
                    // When validated is true, || short-circuits and no second authentication
                    // request is made.
                    if (validated || await Authentication.OnlineAuthentication(Settings.Portal, Settings.UserName, Settings.Password))
                    {
                        // DoSyncAfterLogin is async void, so this invocation completes once that
                        // method reaches its first await. Errors raised by the sync itself are
                        // handled inside DoSyncAfterLogin, not by the catch below.
                        await Xamarin.Forms.Device.InvokeOnMainThreadAsync(() =>
                        {
                            DoSyncAfterLogin(this, Authentication.CurrentUser);
                        });
                    }
                    else
                    {
                        MessagingCenter.Send<object>(this, "LoginFailed");
                    }
                }
                catch (Exception e)
                {
                    //start up sync failed
                    Notifier.ToastMessage($"Unable to start synchronisation. Reason : {e}");
                    MessagingCenter.Send<object>(this, "LoginFailed");
                }
            }
            else
            {
                MessagingCenter.Send<object>(this, "LoginFailed");
            }
        }

        /// <summary>
        /// This method uses Device timer to triggger the push and pull of data.
        /// </summary>
        public void StartBackgroundSyncProcess(AlviLinUser currentUser)
        {
            // On Android this method only records the user and stops StopWatch. The timer below is
            // never registered there, and _isAndroid stays set for every later call.
            if (Xamarin.Forms.Device.RuntimePlatform == "Android")
            {
                CurrentUser = Authentication.CurrentUser;
                _isAndroid = true;
                StopWatch.Stop();
            }

            if (!_isAndroid)
            {
                // On other platforms a null user stops background syncing. The stopwatch is reset
                // and stopped, so an already registered timer callback skips every tick until a
                // user is passed in again.
                if (currentUser == null)
                {
                    StopWatch.Reset();
                    StopWatch.Stop();
                    return;
                }

                CurrentUser = currentUser;

                // The interval is read from settings only when the stopwatch starts. A changed
                // SyncInterval takes effect at the next start, or when _defaultTimespan is 0.
                if (!StopWatch.IsRunning)
                {
                    _defaultTimespan = Settings.SyncInterval;
                    StopWatch.Start();
                }

                // The Xamarin.Forms timer repeats as long as its callback returns true, which this
                // one always does, so the static flag keeps it to one registration per process.
                if (!_backgroundProcessStarted)
                {
                    Xamarin.Forms.Device.StartTimer(new TimeSpan(0, 0, _timerIntervalInSeconds), () =>
                    {
                        // The timer fires every 20 seconds, but a push runs only once the
                        // StopWatch has reached _defaultTimespan minutes.
                        if (StopWatch.IsRunning && _defaultTimespan > 0)
                        {
                            // Worked example: with SyncInterval 2, ticks every 20 seconds find 2
                            // minutes elapsed around the sixth tick, which starts a push. That
                            // push stops StopWatch as soon as it takes the run flag, so later
                            // ticks skip until the run restarts it.
                            if (StopWatch.Elapsed.TotalMinutes >= _defaultTimespan)
                            {
                                // The push runs on a separate long-running task and isn't awaited,
                                // so the timer callback returns at once. Because the lambda is
                                // async, the task StartNew returns completes at the lambda's first
                                // await, not when the push ends.
                                Task.Factory.StartNew(async () =>
                                {
                                    //Check for update on Jobs if manualSync is not running
                                    //this can be scheduled from the config
                                    await PushOfflineChanges();
                                }, TaskCreationOptions.LongRunning);
                            }
                        }
                        else if (StopWatch.IsRunning && _defaultTimespan == 0)
                        {
                            //reset actual value
                            _defaultTimespan = Settings.SyncInterval;
                            // A zero interval reloads SyncInterval and restarts the count. A
                            // negative interval matches neither branch, so no background run
                            // starts.
                            StopWatch.Restart();
                        }
                        return true;
                    });

                    _backgroundProcessStarted = true;
                    Notifier.ToastMessage("Background service has been started.");
                }
            }
        }

        /// <summary>
        /// These four getters pass straight through to the sync store.
        /// </summary>
        public async Task<ICollection<Guid>> GetProcessedJobHistory()
        {
            return await SyncDataStore.GetProcessedJobHistory();
        }

        public async Task<ICollection<Guid>> GetProcessedQueues()
        {
            return await SyncDataStore.GetProcessedQueues();
        }

        public async Task<ICollection<TempOfflineModel>> GetProcessedNotes()
        {
            return await SyncDataStore.GetProcessedNotes();
        }

        public async Task<ICollection<TempOfflineModel>> GetProcessedTaskItems()
        {
            return await SyncDataStore.GetProcessedTaskItems();
        }

        public async Task PushOfflineChanges(bool manuallyTriggered = false)
        {
            //if sync is running then and state is forced false then stop
            //else auto false it and allow sync run
            if (GetRunStatus(true))
            {
                // Stopping StopWatch pauses the background countdown for the length of this run,
                // so timer ticks don't start further runs meanwhile.
                StopWatch.Stop();

                if (manuallyTriggered)
                {
                    MessagingCenter.Send(this as ISyncService, "SyncStarted");
                }
                else
                {
                    // Background runs leave only a debug log entry here; the UI learns of them
                    // through the status messages below.
                    LogMessage($"Background sync run after {_defaultTimespan} minutes", false);
                }

                var isUnAuthorized = false;
                // The app's transmit and receive byte counters are captured here; Finalize reads
                // them again to get the traffic for the whole run.
                var appUid = DeviceService.AppUid();
                var mStartTx = DeviceService.GetUidTxBytes(appUid);
                var mStartRx = DeviceService.GetUidRxBytes(appUid);

                var mainTimer = Stopwatch.StartNew();
                var syncSuccessful = false;

                CurrentUser = Authentication.CurrentUser;

                try
                {
                    CheckConnection();

                    //Update Status
                    MessagingCenter.Send<object, string>(this, "UpdateSyncStatus", "Started");

                    // Each pass runs the push, the configuration pull and the job pull in that
                    // order. A false result ends the chain and leaves the loop without a retry;
                    // only an exception leads to another pass. A retry repeats the whole chain,
                    // including push stages that already finished, with fresh reads of the local
                    // queues.
                    RetryCounter = 0;
                    while (RetryCounter < Settings.SyncRetryCount)
                    {
                        try
                        {
                            //Update Status
                            MessagingCenter.Send<object, string>(this, "UpdateSyncStatus", "Pushing Offline Changes");

                            //Push changes to Cloud
                            syncSuccessful = await PushChanges(manuallyTriggered);

                            if (syncSuccessful)
                            {
                                //set job message pane visibility to false just incase.
                                MessagingCenter.Send<object, bool>(this, "ShowUpdateMessage", false);

                                //Update Status
                                MessagingCenter.Send<object, string>(this, "UpdateSyncStatus", "Updating Configuration");

                                //Pull Configs
                                syncSuccessful = await PullConfigurations(manuallyTriggered);

                                if (syncSuccessful)
                                {
                                    //Update Status
                                    MessagingCenter.Send<object, string>(this, "UpdateSyncStatus", "Updating Jobs");

                                    //Pull Items
                                    syncSuccessful = await PullJobUpdates(manuallyTriggered);
                                }
                            }
                            break;
                        }
                        catch (Exception)
                        {
                            // Worked example with SyncRetryCount 3: the first two failures raise
                            // the counter to 1 and 2, each followed by a 100 ms pause and another
                            // pass. The third failure makes it 3, which equals the limit, so it is
                            // set back to 2 and the exception goes to the outer catch. With a
                            // SyncRetryCount of 0 or less the loop never runs and syncSuccessful
                            // stays false.
                            if (++RetryCounter != Settings.SyncRetryCount)
                            {
                                //Update Status
                                MessagingCenter.Send<object, string>(this, "UpdateSyncStatus", $"Sync Error Encountered - {DateTime.Now:T}. Retrying: {RetryCounter}");
                                await Task.Delay(100);
                            }
                            else
                            {
                                RetryCounter--;
                                throw;
                            }
                        }
                    }

                    if (syncSuccessful)
                    {
                        //tell UI that it has succeeded
                        MessagingCenter.Send<object, string>(this, "UpdateSyncStatus", "Success");

                        if (manuallyTriggered)
                        {
                            Notifier.ToastMessage("Synchronization has been completed.", true);
                        }
                    }

                    // CurrentUser is null here when the push stage found no authenticated user. In
                    // that case PushChanges returns false instead of throwing, so the session is
                    // treated as gone and the UI is sent back to login.
                    if (CurrentUser == null)
                    {
                        //clear cached auth token
                        Authentication.CurrentUser = null;
                        StopWatch.Stop();

                        //tell UI that it has failed
                        MessagingCenter.Send<object, string>(this, "UpdateSyncStatus", "Failed");
                        MessagingCenter.Send<object>(this, "LoginFailed");
                    }
                    else if (manuallyTriggered)
                    {
                        MessagingCenter.Send(this as ISyncService, "SyncCompleted");
                    }
                }
                catch (Exception e)
                {
                    // The same message is logged as an error for every failed run, but shown as a
                    // toast only for manual runs.
                    var msg = $"Sync Failed:\n{e.Message}";
                    LogMessage(msg, true);
                    if (manuallyTriggered)
                    {
                        Notifier.ToastMessage(msg, false);
                    }

                    // PushChanges throws a message beginning with "401" when the token challenge
                    // fails. That prefix marks the failure as an authorisation one and triggers
                    // the logout handling after the finally block.
                    isUnAuthorized = e.Message.StartsWith("401");

                    MessagingCenter.Send<object, string>(this, "UpdateSyncStatus", "Failed");
                    syncSuccessful = false;
                }
                finally
                {
                    // Finalize runs before the run flag is released, so its housekeeping and stats
                    // don't overlap another PushOfflineChanges run.
                    await Finalize(mainTimer, appUid, mStartTx, mStartRx, syncSuccessful, manuallyTriggered);

                    mainTimer.Stop();
                    // StopWatch restarts from zero, so on non-Android platforms the next
                    // background run is measured from the end of this run rather than its start.
                    if (!_isAndroid)
                    {
                        StopWatch.Restart();
                    }
                    // Releasing the flag in finally lets later runs start even after an exception
                    // anywhere above.
                    GetRunStatus(false); //set isRunning to false
                }

                // Uses Authentication.CurrentUser as it stands after the run, so a logout by
                // PushChanges or by other code during the run also ends here with LoginFailed.
                if (isUnAuthorized || Authentication.CurrentUser == null)
                {
                    //clear cached auth token
                    Authentication.CurrentUser = null;
                    StopWatch.Stop();

                    MessagingCenter.Send<object>(this, "LoginFailed");
                }
                else if (manuallyTriggered)
                {
                    MessagingCenter.Send(this as ISyncService, "SyncCompleted");
                }
            }

            //Update User's location every timer interval
            await AlviLinUserDataStore.UpdateLocation(CurrentUser);
        }

        private void CheckConnection()
        {
            // Called before each network stage, so a connection lost partway through a run throws;
            // PushOfflineChanges counts that as a failed attempt and retries.
            if (!DeviceService.IsOnline(Settings.RequireFastMobileConnection))
            {
                throw new Exception("Device is OFFLINE or Connection Lost.");
            }
        }

        private void LogMessage(string msg, bool isError = false)
        {
            // Errors go to the error log and everything else to debug level.
            if (isError)
            {
                Logger.Error(msg);
            }
            else
            {
                Logger.Debug(msg);
            }
        }

        public async Task<ICollection<UserActivityLog>> GetUserActivityLogs()
        {
            // Returns the stored activity records as one set. PushChanges and
            // DeleteAllActivityLogs both push and delete that whole set at once.
            return await UserActivityDataStore.GetAllActivities();
        }

        public async Task<bool> RemoveUserActivityLogs(ICollection<UserActivityLog> logs)
        {
            // Failures are logged and reported as false rather than thrown, so a failed local
            // delete doesn't abort the push stage that calls this.
            try
            {
                await UserActivityDataStore.DeleteActivities(logs);
                return true;
            }
            catch (Exception e)
            {
                Logger.Error($"{e}");
            }

            return false;
        }

        /// <summary>
        /// Removes all activities
        /// </summary>
        /// <returns></returns>
        public async Task DeleteAllActivityLogs(bool purgeOnly = false)
        {
            var userActivities = await GetUserActivityLogs();

            // Nothing happens when there are no records.
            if (userActivities.Any())
            {
                // purgeOnly deletes the local records without sending them. Otherwise they are
                // deleted only when PushUserActivityLogs reports success, so a failed push keeps
                // them for a later attempt.
                if (purgeOnly || (!purgeOnly && await SyncDataStore.PushUserActivityLogs(userActivities)))
                {
                    await RemoveUserActivityLogs(userActivities);
                }
            }
        }

        public async Task<bool> PushChanges(bool manuallyTriggered)
        {
            // Statistics is cleared and seeded with zeros at the start of every push, so Finalize
            // can read both keys even when this run pushes or pulls no jobs.
            Statistics.Clear();

            Statistics.Add("JobsPushed", "0");
            Statistics.Add("JobsReceived", "0");

            var mainTimer = Stopwatch.StartNew();

            try
            {
                CurrentUser = Authentication.CurrentUser;
                // The connection is checked before the user test, so an offline device throws even
                // when nobody is logged in.
                CheckConnection();

                // With no authenticated user nothing is pushed and false is returned, which
                // PushOfflineChanges treats as an ended session.
                if (CurrentUser != null)
                {
                    var appUid = DeviceService.AppUid();
                    var mStartTx = DeviceService.GetUidTxBytes(appUid);
                    var mStartRx = DeviceService.GetUidRxBytes(appUid);

                    // ChallengeToken(true) validates the session before anything is sent. When it
                    // fails and no token remains, both user references are cleared. In every
                    // failure case the exception below carries the "401" prefix that
                    // PushOfflineChanges looks for.
                    var validateServerAuthentication = await Authentication.ChallengeToken(true);
                    if (!validateServerAuthentication)
                    {
                        if (string.IsNullOrEmpty(Authentication.Token))
                        {
                            CurrentUser = null;
                            Authentication.CurrentUser = null;
                        }

                        //forced manual logout
                        throw new Exception("401 : Invalid session or connection state. \nPlease check your connection and try again.");
                    }

                    // The queues, history and activity logs are read once up front. Each stage
                    // below sends its own part, and a stage that throws stops every stage after
                    // it.
                    var jobHistoryEvents = await SyncDataStore.GetJobHistory();
                    var allQueues = await SyncDataStore.GetSyncQueue(CurrentUser.Id);
                    // The setting only chooses the name used in log and tracking entries; the push
                    // call below is PushTaskChangesByBulk either way.
                    var method = Settings.EnableBatchTaskSync ? "PushTaskChangesByBulk" : "PushTaskChanges";
                    var userActivities = await GetUserActivityLogs();
                    var timer = Stopwatch.StartNew();

                    //Process Modified Tasks from local sqlite.db
                    try
                    {
                        var processed = new List<SyncSetting>();
                        // Queue entries are selected by an exact, case-sensitive match on Name;
                        // this stage runs before the attachment and history stages.
                        var modifiedTasks = allQueues
                            .Where(a => a.Name.Equals("TASK.MODIFIED")).ToList();

                        if (modifiedTasks.Any())
                        {
                            CheckConnection();
                            // processed is handed to the store and its Count is logged afterwards;
                            // the returned number becomes the JobsPushed statistic.
                            var processRecords = await SyncDataStore.PushTaskChangesByBulk(modifiedTasks, processed);
                            Statistics["JobsPushed"] = $"{processRecords}";

                            timer.Stop();
                            Logger.Debug($"{method} Timing {timer.Elapsed.TotalSeconds} secs >> Processed = {processed.Count}");
                            Logger.TrackEvent($"{method} (Success)", CurrentUser.UserName);
                            modifiedTasks.Clear();
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Error($"{method} Failed : {e}");
                        Logger.TrackError(e, new Dictionary<string, string>()
                        {
                            {"Method", method},
                            { "User", CurrentUser.UserName}
                        });
                        Logger.TrackEvent($"{method} (Failed)", CurrentUser.UserName);
                        // Rethrowing skips the remaining stages and lets PushOfflineChanges retry
                        // the whole chain.
                        throw;
                    }
                    finally
                    {
                        timer.Stop();
                    }

                    //Process Modified Task attachments from local sqlite.db
                    try
                    {
                        timer.Restart();

                        // In this block modifiedTasks is the list handed to the store, whose Count
                        // is logged, while processed holds the TASK.ATTACHMENT.MODIFIED queue
                        // entries.
                        var modifiedTasks = new List<SyncSetting>();

                        var processed = allQueues.Where(a => a.Name.Equals("TASK.ATTACHMENT.MODIFIED")).ToList();
                        if (processed.Any())
                        {
                            CheckConnection();
                            await SyncDataStore.PushTaskAttachments(processed, modifiedTasks);
                            timer.Stop();
                            Logger.Debug($"PushTaskAttachments Timing {timer.Elapsed.TotalSeconds} secs >> Processed = {modifiedTasks.Count}");
                            Logger.TrackEvent("PushTaskAttachments (Success)", CurrentUser.UserName);
                            processed.Clear();
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Error($"PushTaskAttachments Failed : {e}");
                        Logger.TrackError(e, new Dictionary<string, string>()
                        {
                            {"Method", "PushTaskAttachments"},
                            { "User", CurrentUser.UserName}
                        });
                        Logger.TrackEvent("PushTaskAttachments (Failed)", CurrentUser.UserName);
                        throw;
                    }
                    finally
                    {
                        timer.Stop();
                    }

                    //Send Job History Events to Cloud
                    try
                    {
                        timer.Restart();
                        // An empty history list skips both the connection check and the network
                        // call. The Timing value is logged while the timer is still running.
                        if (jobHistoryEvents.Any())
                        {
                            CheckConnection();
                            await SyncDataStore.PushHistoryEvents(jobHistoryEvents);
                            Logger.Debug($"PushHistoryEvents Timing {timer.Elapsed.TotalSeconds} secs >> Processed = {jobHistoryEvents.Count}");
                            Logger.TrackEvent("PushHistoryEvents (Success)", CurrentUser.UserName);
                            jobHistoryEvents.Clear();
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Error($"PushHistoryEvents Failed : {e}");
                        Logger.TrackError(e, new Dictionary<string, string>()
                        {
                            {"Method", "PushHistoryEvents"},
                            { "User", CurrentUser.UserName}
                        });
                        Logger.TrackEvent("PushHistoryEvents (Failed)", CurrentUser.UserName);
                        throw;
                    }
                    finally
                    {
                        timer.Stop();
                    }

                    //Process User Activity logs
                    try
                    {
                        timer.Restart();
                        if (userActivities.Any())
                        {
                            // The count is taken before Clear empties the collection, so the log
                            // line reports how many records were handled.
                            var cnt = userActivities.Count;
                            CheckConnection();
                            // Local records are deleted only after the push returns true. A false
                            // result keeps them for the next run without failing this stage.
                            if (await SyncDataStore.PushUserActivityLogs(userActivities))
                            {
                                await RemoveUserActivityLogs(userActivities);
                            }

                            userActivities.Clear();

                            Logger.Debug($"PushUserActivityLogs Timing {timer.Elapsed.TotalSeconds} secs >> Processed = {cnt}");
                            Logger.TrackEvent("PushUserActivityLogs (Success)", CurrentUser.UserName);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Error($"PushUserActivityLogs Failed : {e}");
                        Logger.TrackError(e, new Dictionary<string, string>()
                        {
                            {"Method", "PushUserActivityLogs"},
                            { "User", CurrentUser.UserName}
                        });
                        Logger.TrackEvent("PushUserActivityLogs (Failed)", CurrentUser.UserName);
                        throw;
                    }
                    finally
                    {
                        timer.Stop();
                    }

                    // mainTimer covers the whole push, from the statistics reset to this point.
                    mainTimer.Stop();

                    try
                    {
                        // Byte totals are differences of the app's cumulative counters taken at
                        // the start of this method. Any failure while measuring or tracking is
                        // ignored, so telemetry can't fail the sync.
                        var mEndTx = DeviceService.GetUidTxBytes(appUid);
                        var mEndRx = DeviceService.GetUidRxBytes(appUid);

                        var totalSentBytes = mEndTx - mStartTx;
                        var totalRecBytes = mEndRx - mStartRx;

                        Logger.TrackEvent("PushChanges Sync Stats", CurrentUser.UserName, GetSnapShortMsg(mainTimer.Elapsed.TotalSeconds, totalSentBytes, totalRecBytes, CurrentUser.UserName));
                    }
                    catch
                    {
                        //nothing much
                    }

                    return true;
                }
            }
            finally
            {
                mainTimer.Stop();
            }

            // Reached only when no authenticated user was found.
            return false;
        }

        public async Task<bool> PullConfigurations(bool manuallyTriggered)
        {
            // StartNew already starts the timer, so the Start call before the first SyncAll has no
            // effect.
            var mainTimer = Stopwatch.StartNew();
            CurrentUser = Authentication.CurrentUser;

            try
            {
                if (CurrentUser != null)
                {
                    var appUid = DeviceService.AppUid();
                    var mStartTx = DeviceService.GetUidTxBytes(appUid);
                    var mStartRx = DeviceService.GetUidRxBytes(appUid);

                    CheckConnection();

                    mainTimer.Start();
                    // Configuration is synced before workflows. A false from either makes this
                    // method return false, which ends the chain in PushOfflineChanges without a
                    // retry.
                    var configSynced = await ConfigurationDataStore.SyncAll(manuallyTriggered);

                    try
                    {
                        mainTimer.Stop();

                        var mEndTx = DeviceService.GetUidTxBytes(appUid);
                        var mEndRx = DeviceService.GetUidRxBytes(appUid);

                        var totalSentBytes = mEndTx - mStartTx;
                        var totalRecBytes = mEndRx - mStartRx;

                        Logger.TrackEvent("ConfigurationDataStore.SyncAll() Sync Stats", CurrentUser.UserName, GetSnapShortMsg(mainTimer.Elapsed.TotalSeconds, totalSentBytes, totalRecBytes, CurrentUser.UserName));
                    }
                    catch
                    {
                        //nothing much
                    }

                    CheckConnection();

                    //while we're here.. ok lets pull inser config as well
                    mainTimer.Start();
                    // Start resumes the stopwatch without resetting it, and the byte baselines are
                    // the ones taken at the start of the method, so the workflow stats include the
                    // configuration sync's time and traffic as well.
                    var workflowSynced = await WorkflowDataStore.SyncAll(manuallyTriggered);
                    mainTimer.Stop();

                    try
                    {
                        var mEndTx = DeviceService.GetUidTxBytes(appUid);
                        var mEndRx = DeviceService.GetUidRxBytes(appUid);

                        var totalSentBytes = mEndTx - mStartTx;
                        var totalRecBytes = mEndRx - mStartRx;

                        Logger.TrackEvent("WorkflowDataStore.SyncAll() Sync Stats", CurrentUser.UserName, GetSnapShortMsg(mainTimer.Elapsed.TotalSeconds, totalSentBytes, totalRecBytes, CurrentUser.UserName));
                    }
                    catch
                    {
                        //nothing much
                    }

                    // Both results are already computed, so & gives the same value as &&; the
                    // method returns true only when both syncs succeeded.
                    return configSynced & workflowSynced;
                }
            }
            catch (Exception e)
            {
                // The error is tracked with the method name and user, then rethrown so the retry
                // loop in PushOfflineChanges sees it.
                Logger.TrackError(e, new Dictionary<string, string>()
                {
                    {"Method", "PullConfigurations"},
                    { "User", CurrentUser?.UserName}
                });
                throw;
            }
            finally // Do cleanup in case of exception
            {
                mainTimer.Stop();
            }

            return false;
        }

        public async Task<bool> PullJobUpdates(bool manuallyTriggered)
        {
            var mainTimer = Stopwatch.StartNew();
            CurrentUser = Authentication.CurrentUser;

            try
            {
                if (CurrentUser != null)
                {
                    var appUid = DeviceService.AppUid();
                    var mStartTx = DeviceService.GetUidTxBytes(appUid);
                    var mStartRx = DeviceService.GetUidRxBytes(appUid);

                    mainTimer.Start();
                    CheckConnection();

                    // The counters and update flags below are read only when SyncAll returns true.
                    if (await JobDataStore.SyncAll(CurrentUser, manuallyTriggered))
                    {
                        // AffectedJobs becomes the JobsReceived value that Finalize reports.
                        Statistics["JobsReceived"] = $"{JobDataStore.AffectedJobs}";

                        if (JobDataStore.JobHasUpdates || JobDataStore.JobLocationHasUpdates)
                        {
                            // Only job changes, not location-only changes, raise the shared
                            // job-update flag. Both flags on the store are then cleared, so the
                            // next pull reports only newer changes.
                            if (JobDataStore.JobHasUpdates)
                                CheckJobUpdates(true); //No point in turning this off as we are still processing this changes if any

                            //RESET UPDATE FLAGS
                            JobDataStore.JobHasUpdates = false;
                            JobDataStore.JobLocationHasUpdates = false;

                            // Background runs execute on a worker task, so their JobListUpdated
                            // message is posted to the main thread; a manual run sends it from
                            // whatever thread it is on.
                            if (!manuallyTriggered)
                            {
                                //Notify Update on Job list and hide update message if it's running
                                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => { MessagingCenter.Send<object>(this, "JobListUpdated"); });
                            }
                            else
                            {
                                MessagingCenter.Send<object>(this, "JobListUpdated");
                            }
                        }
                    }

                    // FinalizeSync runs whether or not SyncAll returned true. The method still
                    // returns true afterwards, so a false SyncAll doesn't stop PushOfflineChanges
                    // from reporting success.
                    JobDataStore.FinalizeSync(manuallyTriggered);
                    mainTimer.Stop();

                    try
                    {
                        var mEndTx = DeviceService.GetUidTxBytes(appUid);
                        var mEndRx = DeviceService.GetUidRxBytes(appUid);

                        var totalSentBytes = mEndTx - mStartTx;
                        var totalRecBytes = mEndRx - mStartRx;

                        Logger.TrackEvent("JobDataStore.SyncAll() Sync Stats", CurrentUser.UserName, GetSnapShortMsg(mainTimer.Elapsed.TotalSeconds, totalSentBytes, totalRecBytes, CurrentUser.UserName));
                    }
                    catch
                    {
                        //nothing much
                    }

                    return true;
                }
            }
            catch (Exception e)
            {
                // The error is tracked with the method name and user, then rethrown so the retry
                // loop in PushOfflineChanges sees it.
                Logger.TrackError(e, new Dictionary<string, string>()
                {
                    {"Method", "PullJobUpdates"},
                    { "User", CurrentUser?.UserName}
                });
                throw;
            }
            finally // Do cleanup in case of exception
            {
                mainTimer.Stop();
            }

            return false;
        }

        public async Task Finalize(Stopwatch mainTimer, int appUid, long sentBytes, long recBytes, bool isCompleted, bool manuallyTriggered = false)
        {
            // Housekeeping runs only after a completed run with a user, and is skipped while the
            // housekeeper reports it is already running.
            if (isCompleted && CurrentUser != null)
            {
                //Only trigger housekeeping if it's not running.
                if (!HouseKeeper.IsRunning())
                {
                    //Trim all grand completed jobs per user
                    //Remove all jobs that are not included within our
                    //24hrs construct per user. This is to give way to adding new jobs all the time.
                    try
                    {
                        if (manuallyTriggered)
                        {
                            // Clearing the stored purge date means it can't match today's date
                            // string below, so a manual sync housekeeps even if a purge already
                            // ran today.
                            Settings.LastPurgeJobDate = "";
                            MessagingCenter.Send<object, string>(this, "UpdateSyncMessage", "Housekeeping inactive jobs...");
                        }

                        // The key is today's local date at midnight in round-trip format.
                        // Housekeeping is skipped when it equals LastPurgeJobDate, which this
                        // method clears on manual runs but never sets.
                        var utcDateString = DateTime.Now.Date.ToString("o");
                        if (utcDateString != Settings.LastPurgeJobDate)
                        {
                            var count = await HouseKeeper.StartHouseKeeping(utcDateString);
                            // Only a count above -1 is tracked and logged.
                            if (count > -1)
                            {
                                var msg = $"User:{CurrentUser?.UserName}, JobCount:{count}, ManualTrigger:{manuallyTriggered}";
                                Logger.TrackEvent("Purge Jobs", CurrentUser.UserName, msg);
                                Logger.Debug("PurgeJobs >> " + msg);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Housekeeping errors are logged and tracked but not rethrown, so they
                        // don't change the outcome of the run.
                        Logger.Error($"Purge Jobs Failed : {e}");
                        Logger.TrackError(e, new Dictionary<string, string>()
                        {
                            {"Method", "PurgeJobs"},
                            { "User", CurrentUser?.UserName}
                        });
                    }
                }
            }

            try
            {
                mainTimer.Stop();

                // Without an authenticated user name, no run stats are sent.
                if (string.IsNullOrEmpty(Authentication.CurrentUser?.UserName))
                    return;

                var mEndTx = DeviceService.GetUidTxBytes(appUid);
                var mEndRx = DeviceService.GetUidRxBytes(appUid);

                // Sent and received bytes for the whole run are the counter values now minus those
                // captured at the start of PushOfflineChanges.
                var totalSentBytes = mEndTx - sentBytes;
                var totalRecBytes = mEndRx - recBytes;
                var info = DeviceService.GetDeviceInfo();

                // Statistics holds the values from the latest PushChanges call. Any exception
                // while building or sending this dictionary falls into the empty catch, so the
                // stats are dropped without affecting the sync.
                var result = new Dictionary<string, string>()
                {
                    { "User", CurrentUser?.UserName.ToUpper() ?? "" },
                    { "Device", info.DeviceName ?? "" },
                    { "TimeStamp", $"{DateTime.UtcNow}" },
                    { "Duration", $"{mainTimer.Elapsed.TotalSeconds}" },
                    { "JobsPushed", Statistics["JobsPushed"] ?? "" },
                    { "JobsReceived", Statistics["JobsReceived"] ?? "" },
                    { "TotalBytesSent", $"{totalSentBytes}" },
                    { "TotalBytesReceived", $"{totalRecBytes}" },
                    { "Completed", $"{isCompleted}" },
                    { "ManualTrigger", $"{manuallyTriggered}" },
                    { "Battery", $"{info.BatteryChargePercentage}%" },
                    { "RetryCount", $"{RetryCounter}" }
                };

                Logger.TrackEvent("Push and Pull Changes Stats", result);

                // With tracing enabled, the same dictionary is serialised to JSON, logged at debug
                // level and, for manual runs, shown as a toast.
                if (Settings.EnableTrace)
                {
                    var msg = Newtonsoft.Json.JsonConvert.SerializeObject(result);
                    LogMessage("Push and Pull Changes Stats ::: " + msg);

                    if (manuallyTriggered)
                    {
                        Notifier.ToastMessage(msg, true);
                    }
                }
            }
            catch
            {
                //nothing much
            }
        }
    }
}
