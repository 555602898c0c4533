/*
 * Runs one background sync pass each time an intent reaches this IntentService, with its services
 * resolved from the Prism container when the service is constructed. OnHandleIntent blocks the
 * worker thread on StartSync, which does nothing unless the sync interval is positive and the sync
 * service's run flag can be claimed. Inside a claimed run it may first switch from offline to
 * online mode by authenticating. If the user is logged in, it then pushes local changes, pulls
 * configurations and pulls job updates, retrying the chain on exceptions up to the configured
 * retry count. In a claimed run, the finally block hands the timing and the app's traffic counters
 * to SyncService.Finalize before releasing the run flag, and the user's location is updated
 * afterwards. Progress and failures reach the UI as broadcasts carrying a "message" extra.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Util;
using Prism;
using AlviLin.Device.Foundation;
using AlviLin.Device.Interfaces;
using AlviLin.Device.Interfaces.DataStores;
using AlviLin.Device.Interfaces.Logging;

namespace AlviLin.Device.Droid.Services
{
    [Service]
    public class SyncIntentService : IntentService
    {
        /// <summary>
        /// Action name stamped on every broadcast from Notify; a receiver only gets these messages
        /// if its intent filter uses this same value.
        /// </summary>
        public static string SyncIntentServiceAction = "SyncIntentServiceAction";

        /// <summary>
        /// Gets or sets the sync service.
        /// </summary>
        /// <value>The sync service.</value>
        protected ISyncService SyncService { get; set; }

        /// <summary>
        /// Gets or sets the settings.
        /// </summary>
        /// <value>The settings.</value>
        protected IAlviLinSettings Settings { get; set; }

        /// <summary>
        /// Gets or sets the logging service.
        /// </summary>
        /// <value>The logging service.</value>
        protected IAlviLinLoggingService LoggingService { get; set; }

        /// <summary>
        /// The device service
        /// </summary>
        protected IDeviceInfoService DeviceService;

        /// <summary>
        /// The authenticatiuon service
        /// </summary>
        protected IAuthenticationService Authentication;

        /// <summary>
        /// The user data store
        /// </summary>
        protected IAlviLinUserDataStore UserDataStore;

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncIntentService"/> class.
        /// </summary>
        public SyncIntentService()
        {
            // Each service is resolved from the running Prism application's container when Android
            // creates the service; the as casts yield null if a registration resolves to another
            // type.
            SyncService = PrismApplicationBase.Current.Container.Resolve(typeof(ISyncService)) as ISyncService;
            Settings = PrismApplicationBase.Current.Container.Resolve(typeof(IAlviLinSettings)) as IAlviLinSettings;
            LoggingService = PrismApplicationBase.Current.Container.Resolve(typeof(IAlviLinLoggingService)) as IAlviLinLoggingService;
            DeviceService = PrismApplicationBase.Current.Container.Resolve(typeof(IDeviceInfoService)) as IDeviceInfoService;
            Authentication = PrismApplicationBase.Current.Container.Resolve(typeof(IAuthenticationService)) as IAuthenticationService;
            UserDataStore = PrismApplicationBase.Current.Container.Resolve(typeof(IAlviLinUserDataStore)) as IAlviLinUserDataStore;
        }

        /// <summary>
        /// When the service is started.
        /// </summary>
        /// <param name="intent"></param>
        protected override void OnHandleIntent(Intent intent)
        {
            try
            {
                // IntentService calls this on its own worker thread, so blocking with GetResult
                // keeps the service alive until StartSync finishes; GetResult also rethrows the
                // original exception rather than wrapping it in an AggregateException.
                Task.Run(StartSync).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                // Logged with an empty property map; the intent itself carries no data that is
                // read here.
                LoggingService.GetLogger(GetType()).TrackError(ex, new Dictionary<string, string>());
            }
        }

        /// <summary>
        /// Do the work.
        /// </summary>
        private async void DoWork()
        {
            try
            {
                if (Settings.SyncInterval > 0)
                {
                    if (!SyncService.GetRunStatus())
                    {
                        #region Online Authentication

                        if ((DeviceService != null) && DeviceService.IsOnline(false) && Settings.WorkOffline)
                        {
                            if (await Authentication.OnlineAuthentication(Settings.Portal, Settings.UserName, Settings.Password))
                            {
                                SyncService.CurrentUser = Authentication.CurrentUser;
                                Settings.WorkOffline = false;
                                this.Notify($"You are now working in ONLINE mode.");
                            }
                        }

                        #endregion

                        #region Starting Sync

                        if ((SyncService != null) && (Authentication.IsLoggedIn() && !SyncService.GetRunStatus()))
                        {
                            SyncService.CurrentUser = Authentication.CurrentUser;
                            this.Notify($"Sync Started - {DateTime.Now:T} by {SyncService?.CurrentUser?.UserName}");

                            await SyncService.PushOfflineChanges(false);

                            this.Notify($"Sync Completed - {DateTime.Now:T} by {SyncService?.CurrentUser?.UserName}");
                        }

                        #endregion
                    }
                }
            }
            catch (Exception ex)
            {
                // Even if it errors, we don't want the timer to stop calling it.
                this.Notify($"Sync Failed - {DateTime.Now:T} by {SyncService?.CurrentUser?.UserName}");
                LoggingService.GetLogger(GetType()).TrackError(ex, new Dictionary<string, string>());
            }
            finally
            {
                System.GC.Collect();
            }
        }

        /// <summary>
        /// Start a sync.
        /// </summary>
        private async Task StartSync()
        {
            // A zero or negative interval turns off the whole pass, including the location update
            // at the end.
            if (Settings.SyncInterval > 0)
            {
                // A run starts only when no sync is running; the call with true then marks it
                // running, and the call with false in the finally block is its counterpart, so
                // every run that gets past this point reaches that release call.
                if (!SyncService.GetRunStatus() && SyncService.GetRunStatus(true))
                {
                    // The stopwatch and the starting sent and received byte counts for this app's
                    // UID are taken before any network work, because Finalize receives them along
                    // with the run's outcome.
                    var watch = System.Diagnostics.Stopwatch.StartNew();
                    int appUid = DeviceService.AppUid();
                    long uidTxBytes = DeviceService.GetUidTxBytes(appUid);
                    long uidRxBytes = DeviceService.GetUidRxBytes(appUid);
                    // Stays false unless a step of the chain runs; after the chain it holds the
                    // result of the last step that was reached.
                    bool shouldApply = false;

                    try
                    {
                        try
                        {
                            #region Online Authentication

                            // Switching online needs a reported connection and the offline
                            // setting; if authentication returns false, offline mode stays set and
                            // the pass goes on to the login check.
                            if ((DeviceService != null) && DeviceService.IsOnline(false) && Settings.WorkOffline)
                            {
                                if (await Authentication.OnlineAuthentication(Settings.Portal, Settings.UserName, Settings.Password))
                                {
                                    SyncService.CurrentUser = Authentication.CurrentUser;
                                    Settings.WorkOffline = false;
                                    this.Notify($"You are now working in ONLINE mode.");
                                }
                            }

                            #endregion

                            #region Starting Sync

                            // Whether any sync happens depends only on this check; a user who is
                            // not logged in gets the Login Failed message and no push or pull.
                            if (Authentication.IsLoggedIn())
                            {
                                SyncService.CurrentUser = Authentication.CurrentUser;
                                this.Notify($"Sync Started - {DateTime.Now:T} by {SyncService?.CurrentUser?.UserName}");

                                // Go until there are no more retries
                                for (SyncService.RetryCounter = 0; SyncService.RetryCounter < Settings.SyncRetryCount;)
                                {
                                    try
                                    {
                                        this.NotifyStatus("_Pushing offline changes");
                                        // Each step runs only when the one before it returned
                                        // true, and the assignment inside each condition records
                                        // that result; a false result is not an exception, so the
                                        // break below ends the loop without a retry.
                                        if (shouldApply = await SyncService.PushChanges(false))
                                        {
                                            this.NotifyStatus("_Getting config and workflow changes");
                                            if (shouldApply = await SyncService.PullConfigurations(false))
                                            {
                                                this.NotifyStatus("_Getting job changes");
                                                shouldApply = await SyncService.PullJobUpdates(false);
                                            }
                                        }

                                        // Completed without exception
                                        break;
                                    }
                                    catch (Exception ex)
                                    {
                                        // Increment the retry count
                                        SyncService.RetryCounter++;

                                        // With SyncRetryCount 3, failures raise the counter to 1
                                        // and 2 with a retry message and a 100 ms pause each time;
                                        // the third failure makes it 3, which is stepped back to 2
                                        // before the exception is rethrown to the outer catch.
                                        if (SyncService.RetryCounter == Settings.SyncRetryCount)
                                        {
                                            SyncService.RetryCounter--;

                                            // Report the error
                                            throw;
                                        }
                                        else
                                        {
                                            this.Notify($"Sync Error Encountered - {DateTime.Now:T}. Retrying: {SyncService.RetryCounter}");
                                        }

                                        // Attempt to prevent "database locked" timeout problems.
                                        await Task.Delay(100);
                                    }
                                }

                                this.Notify($"Sync Completed - {DateTime.Now:T} by {SyncService?.CurrentUser?.UserName}");
                            }
                            else
                            {
                                this.Notify($"Login Failed\n{DateTime.Now:f}");
                            }
                            #endregion
                        }
                        catch (Exception ex)
                        {
                            // Reached when the last retry rethrows or when authentication throws;
                            // a message starting with "401" is shown as a login failure, any other
                            // message as a failed sync.
                            LoggingService.GetLogger(GetType()).TrackError(ex, new Dictionary<string, string>());
                            // Let the user know that something bad happened
                            this.Notify(ex.Message.StartsWith("401") ? $"Login Failed - {DateTime.Now:f}" : $"Sync Failed - {DateTime.Now:T} by {SyncService?.CurrentUser?.UserName}");
                        }
                    }
                    finally
                    {
                        // Finalize is awaited before the flag is released, so a new pass cannot
                        // claim the run flag while the previous one is still finalizing.
                        await SyncService.Finalize(watch, appUid, uidTxBytes, uidRxBytes, shouldApply, false);

                        // Releases the flag claimed by the GetRunStatus(true) call at the start of
                        // the run.
                        SyncService.GetRunStatus(false);
                        watch.Stop();
                    }

                    try
                    {
                        // Runs after the flag is released, whether the sync succeeded, failed or
                        // was skipped for lack of a login; its own failures are only logged.
                        await UserDataStore.UpdateLocation(Authentication.CurrentUser);
                    }
                    catch (Exception ex)
                    {
                        // Something bad happened 
                        LoggingService.GetLogger(GetType()).TrackError(ex, new Dictionary<string, string>());
                    }
                }
            }
        }

        void Notify(string msg)
        {
            try
            {
                // No component is set on the intent, so delivery depends only on the action
                // matching a registered receiver's filter.
                Intent intent = new Intent();
                // Have to match IntentFilter.AddAction in the BroadcastReceiver
                intent.SetAction(SyncIntentServiceAction);
                // Receivers read the text from the "message" extra.
                intent.PutExtra("message", msg);
                // Sending can throw, so the catch keeps a failed notification from breaking the
                // sync that called it.
                SendBroadcast(intent);
            }
            catch (Exception ex)
            {
                // Something bad happened 
                LoggingService.GetLogger(GetType()).TrackError(ex, new Dictionary<string, string>());
            }
        }

        void NotifyStatus(string msg)
        {
        }
    }
}
