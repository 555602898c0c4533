/*
 * Backs the settings screen: its properties read and write app preferences through the injected
 * settings store, and a chosen device profile can overwrite many of them and lock editing.
 * RefreshProfile runs on each navigation to the page and on each DeviceProfilesUpdated message,
 * re-applying the stored profile or unlocking editing. SelectProfiles switches profiles through an
 * action sheet, and ApplyProfile maps the profile's JSON sections onto the same properties, so
 * their checks and notifications still apply. Other methods copy the database to the download
 * folder, email it or the app log as compressed attachments, and push then delete old activity
 * records.
 */
using AlviLin.Device.Foundation;
using AlviLin.Device.Interfaces;
using AlviLin.Device.Interfaces.DataStores;
using AlviLin.Device.Interfaces.Logging;
using AlviLin.Device.Stores;
using AlviLin.Device.Views;
using AlviLin.DataDomain.Common.Models;
using Plugin.Settings.Abstractions;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Essentials;

namespace AlviLin.Device.ViewModels
{
    /// <summary>
    /// View model for the settings page; every preference property reads and writes straight
    /// through to IAlviLinSettings, so a change is stored as soon as the setter runs.
    /// </summary>
    public class SettingsPageViewModel : ViewModelBase
    {
        protected readonly IAlviLinSettings Settings;
        protected readonly IPlatformFilePath Platform;
        protected readonly AFileService FileService;

        protected readonly IUserActivityDataStore UserActivityDataStore;
        /// <summary>
        /// Starts true so the fields are editable until RefreshProfile finds an applied profile.
        /// </summary>
        private bool _isEditEnabled = true;
        protected readonly ISyncDataStore SyncDataStore;

        public string Portal
        {
            get => Settings.Portal;
            set
            {
                if (Settings.Portal != value)
                {
                    Settings.Portal = value;
                    RaisePropertyChanged("Portal");
                }
            }
        }

        public string UserName
        {
            get => Settings.UserName;
            set
            {
                if (Settings.UserName != value)
                {
                    Settings.UserName = value;
                    RaisePropertyChanged("UserName");
                }
            }
        }

        public string Password
        {
            get => Settings.Password;
            set
            {
                if (Settings.Password != value)
                {
                    Settings.Password = value;
                    RaisePropertyChanged("Password");
                }
            }
        }

        public bool LocationPermissions
        {
            get => Settings.LocationPermissions;
            set
            {
                if (Settings.LocationPermissions != value)
                {
                    Settings.LocationPermissions = value;
                    RaisePropertyChanged("LocationPermissions");
                }
            }
        }

        public string ApiProtocol
        {
            get => Settings.ApiProtocol;
            set
            {
                if (Settings.ApiProtocol != value)
                {
                    Settings.ApiProtocol = value;
                    RaisePropertyChanged("ApiProtocol");
                }
            }
        }

        public bool WorkOffline
        {
            get => Settings.WorkOffline;
            set
            {
                if (Settings.WorkOffline != value)
                {
                    Settings.WorkOffline = value;
                    RaisePropertyChanged("WorkOffline");
                }
            }
        }

        public bool EnableTrace
        {
            get => Settings.EnableTrace;
            set
            {
                if (Settings.EnableTrace != value)
                {
                    Settings.EnableTrace = value;
                    RaisePropertyChanged("EnableTrace");
                }
            }
        }

        public int SyncInterval
        {
            get => Settings.SyncInterval;
            set
            {
                // Formatting an int and parsing it back always succeeds, so the real filter is the
                // non-negative check below: a negative value is dropped without storing it or
                // raising a notification. Unlike the string and bool properties, equal values are
                // stored again and still notify.
                if (int.TryParse($"{value}", out var interval))
                {
                    if (interval >= 0)
                    {
                        Settings.SyncInterval = interval;
                        RaisePropertyChanged("SyncInterval");
                    }
                }
            }
        }

        public int LocationRefreshInterval
        {
            get => Settings.LocationRefreshInterval;
            set
            {
                // Same rule as SyncInterval: negative values are ignored and zero or more is
                // stored.
                if (int.TryParse($"{value}", out var interval))
                {
                    if (interval >= 0)
                    {
                        Settings.LocationRefreshInterval = interval;
                        RaisePropertyChanged("LocationRefreshInterval");
                    }
                }
            }
        }

        public bool EnableDebi
        {
            get => Settings.EnableDebi;
            set
            {
                if (Settings.EnableDebi != value)
                {
                    Settings.EnableDebi = value;
                    RaisePropertyChanged("EnableDebi");
                    // Sent only after a real change, so listeners that show or hide the related UI
                    // react once per toggle.
                    MessagingCenter.Send<object>(this,"ShowHideDebi");
                }
            }
        }

        public string DebiEndpoint
        {
            get => Settings.DebiEndpoint;
            set
            {
                if (Settings.DebiEndpoint != value)
                {
                    Settings.DebiEndpoint = value;
                    RaisePropertyChanged("DebiEndpoint");
                }
            }
        }
        public string FakeGps
        {
            get => Settings.FakeGps;
            set
            {
                if (Settings.FakeGps != value)
                {
                    Settings.FakeGps = value;
                    RaisePropertyChanged("FakeGps");
                }
            }
        }

        public bool DoSyncActiveWorkflow
        {
            get => Settings.DoSyncActiveWorkflow;
            set
            {
                if (Settings.DoSyncActiveWorkflow != value)
                {
                    Settings.DoSyncActiveWorkflow = value;
                    RaisePropertyChanged("DoSyncActiveWorkflow");
                }
            }
        }

        public int HttpTimeout
        {
            get => Settings.HttpTimeout;
            set
            {
                // Same non-negative filter as the other interval properties, e.g. -5 leaves the
                // stored timeout as it was.
                if (int.TryParse($"{value}", out var interval))
                {
                    if (interval >= 0)
                    {
                        Settings.HttpTimeout = interval;
                        RaisePropertyChanged("HttpTimeout");
                    }
                }
            }
        }

        public bool EnableBatchTaskSync
        {
            get => Settings.EnableBatchTaskSync;
            set
            {
                // These setters have no equality check, so every assignment writes the store and
                // raises a notification even when the value is unchanged.
                Settings.EnableBatchTaskSync = value;
                RaisePropertyChanged("EnableBatchTaskSync");
            }
        }
        public bool RequireFastMobileConnection
        {
            get => Settings.RequireFastMobileConnection;
            set
            {
                Settings.RequireFastMobileConnection = value;
                RaisePropertyChanged("RequireFastMobileConnection");
            }
        }
        public bool OptimizeUpload
        {
            get => Settings.OptimizeUpload;
            set
            {
                Settings.OptimizeUpload = value;
                RaisePropertyChanged("OptimizeUpload");
            }
        }

        public bool EnableSqlUpdates
        {
            get => Settings.EnableSqlUpdates;
            set
            {
                Settings.EnableSqlUpdates = value;
                RaisePropertyChanged("EnableSqlUpdates");
            }
        }

        public int CompressionQuality
        {
            // Only values below 3 pass through; a stored 3 or more reads back as 1. Negative
            // values are not caught, since only the upper bound is checked.
            get => Settings.CompressionQuality < 3 ? Settings.CompressionQuality : 1;
            set
            {
                // The same clamp on write: setting 5 stores 1, setting 2 stores 2.
                Settings.CompressionQuality = value < 3 ? value : 1;
                RaisePropertyChanged("CompressionQuality");
            }
        }

        public int PhotoSize
        {
            get => Settings.PhotoSize;
            set
            {
                Settings.PhotoSize = value;
                RaisePropertyChanged("PhotoSize");
            }
        }

        public bool SaveToAlbum
        {
            get => Settings.SaveToAlbum;
            set
            {
                Settings.SaveToAlbum = value;
                RaisePropertyChanged("SaveToAlbum");
            }
        }

        public bool SyncTaskOnly
        {
            get => Settings.SyncTaskOnly;
            set
            {
                Settings.SyncTaskOnly = value;
                RaisePropertyChanged("SyncTaskOnly");
            }
        }

        public int PurgeActivityDays
        {
            get => Settings.PurgeActivityDays;
            set
            {
                Settings.PurgeActivityDays = value;
                RaisePropertyChanged("PurgeActivityDays");
            }
        }

        public bool IsEditEnabled
        {
            get => _isEditEnabled;
            set
            {
                // True means no profile is applied; RefreshProfile and SelectProfiles set it false
                // while a profile controls the settings.
                _isEditEnabled = value;
                RaisePropertyChanged("IsEditEnabled");
            }
        }

        private DeviceProfile _currentProfile;
        public DeviceProfile CurrentProfile
        {
            get => _currentProfile;
            set
            {
                _currentProfile = value;
                RaisePropertyChanged("CurrentProfile");
            }
        }

        public int PurgeInactiveJobsDays
        {
            get => Settings.PurgeInactiveJobsDays;
            set
            {
                if (Settings.PurgeInactiveJobsDays != value)
                {
                    Settings.PurgeInactiveJobsDays = value;
                    RaisePropertyChanged("PurgeInactiveJobsDays");
                }
            }
        }


        public SettingsPageViewModel(INavigationService navigationService,
            IAuthenticationService authenticationService,
            IPlatformFilePath platformFilePath, 
            INotification notification, 
            AFileService fileService,
            ISyncDataStore syncDataStore,
            IPageDialogService pageDialogService, 
            IAlviLinSettings settings,
            IAlviLinLoggingService logger,
            IUserActivityDataStore userActivityDataStore)
            : base(navigationService, authenticationService, pageDialogService, logger, notification)
        {
            Settings = settings;
            Platform = platformFilePath;
            SetTitle("Settings");
            FileService = fileService;
            UserActivityDataStore = userActivityDataStore;
            SyncDataStore = syncDataStore;
            // The subscription is made once here and removed in OnNavigatedFrom or the finalizer.
            MessagingCenter.Subscribe<object>(this, "DeviceProfilesUpdated", RefreshProfile);
        }

        public void RefreshProfile(object sender)
        {
            // An empty profile id means the user owns the settings, so editing is enabled and
            // nothing more is done.
            IsEditEnabled = string.IsNullOrEmpty(Settings.CurrentProfile);
            if (!IsEditEnabled)
            {
                var cProfiles = CacheManager.GetOrSetProfiles().ToList();
                // An id that fails to parse leaves pId at 0, so the lookup only matches a profile
                // whose Id is 0. For example, a stored "42" with a cached profile of Id 42
                // re-applies that profile and keeps editing locked.
                long.TryParse(Settings.CurrentProfile, out var pId);
                CurrentProfile = cProfiles.FirstOrDefault(a => a.Id == pId);

                if (CurrentProfile != null)
                {
                    ApplyProfile(CurrentProfile);
                }
                else
                {
                    // The stored id names no cached profile, so the settings are unlocked rather
                    // than left read-only with nothing applied.
                    IsEditEnabled = true;
                }
            }
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Runs on every visit, so profile changes made while the page was away are applied
            // before the page is shown.
            RefreshProfile(this);
            MessagingCenter.Send<object, NavigationIndexes>(this, "SelectMenuIndex", NavigationIndexes.Settings);
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            MessagingCenter.Unsubscribe<object>(this, "DeviceProfilesUpdated");
        }

        ~SettingsPageViewModel()
        {
            MessagingCenter.Unsubscribe<object>(this, "DeviceProfilesUpdated");
        }
        
        public async void BackupDatabase()
        {
            try
            {
                // Without a portal the destination name could not be built, so nothing is copied
                // and no toast is shown.
                if (string.IsNullOrEmpty(Settings.Portal)) return;
                Notifier.ToastMessage("Copying Database.", true);
                var dbName = "alvilin";
                var sourceFile = Platform.GetDbPath();
                // The file lands in the download folder as alvilin_<portal>.db, the same name
                // EmailDbBackup looks for.
                var destFile = $"{Platform.GetDownloadFolderPath()}{System.IO.Path.DirectorySeparatorChar}{dbName}_{Settings.Portal}.db";
                // A null database path is passed as an empty string, so the copy fails inside the
                // try and is reported by the catch below. The true argument allows an earlier
                // backup with the same name to be replaced.
                Platform.CopyFile(sourceFile ?? "", destFile, true);
                Notifier.ToastMessage("Done Copying Database.", true);
                await Task.Delay(50);
            }
            catch (Exception e)
            {
                // As an async void method it has no caller to receive exceptions, so all failures
                // are logged and toasted here.
                Logger.Error($@"Backup Database Failed: {e.Message}");
                Notifier.ToastMessage($@"Unable to Copy Database. Reason: {e.Message}");
            }
        }

        public async void EmailDbBackup()
        {
            try
            {
                var message = new EmailMessage
                {
                    Subject = "AlviLin Device DB Backup (" + Settings.UserName?.ToUpper() + ")",
                    Body = $@"Sent on {DateTime.Now:f} from {Settings.Portal} portal."
                };

                // Expects the file written by BackupDatabase for the current portal; if it was
                // never made, the error from compressing or attaching it is caught below.
                var fileName = $"alvilin_{Settings.Portal}.db";

                var file = new System.IO.FileInfo(System.IO.Path.Combine(Platform.GetDownloadFolderPath(), fileName));
                var zippedFile = AFileService.CompressFile(file);

                message.Attachments.Add(new EmailAttachment(zippedFile));
                await Email.ComposeAsync(message);
            }
            catch (Exception e)
            {
                Logger.Error($@"Email DB Backup Failed: {e.Message}");
                Notifier.ToastMessage($@"Email DB Backup Failed. Reason: {e.Message}");
            }
        }
        public async void EmailAppLogs()
        {
            try
            {
                var message = new EmailMessage
                {
                    Subject = "AlviLin Device Logs - (" + Settings.UserName?.ToUpper() + ")",
                    Body = $@"Sent on {DateTime.Now:f} from {Settings.Portal} portal."
                };

                var fileName = "alvilinDevice.logs";
                var sourceFile = System.IO.Path.Combine(Platform.GetDownloadFolderPath(), fileName);

                // The live log file is copied to a .bak file first and only the copy is compressed
                // and attached; each call overwrites the previous copy.
                System.IO.File.Copy(sourceFile, sourceFile + ".bak", true);
                var zippedFile = AFileService.CompressFile(new System.IO.FileInfo(sourceFile + ".bak"));
                message.Attachments.Add(new EmailAttachment(zippedFile));
                await Email.ComposeAsync(message);
            }
            catch (Exception e)
            {
                Logger.Error($@"Email App Logs Failed: {e.Message}");
                Notifier.ToastMessage($@"Email App Logs Failed. Reason: {e.Message}");
            }
        }
        
        /// <summary>
        /// Pushes and then deletes the stored activities older than numberOfDays.
        /// </summary>
        public async Task PushActivityLogs(long numberOfDays)
        {
            try
            {
                IsBusy = true;
                // The cutoff is measured against UtcNow, so TimeStamp values are compared as UTC.
                // With numberOfDays 30, only records more than 30 days old are selected; with 0,
                // every record older than the current moment is.
                var activities = (await UserActivityDataStore.GetAllActivities()).Where(a => a.TimeStamp < DateTime.UtcNow.AddDays(-numberOfDays)).ToList();
                if (activities.Any())
                {
                    // Local records are deleted only after the push reports success, so a failed
                    // push leaves them for the next attempt.
                    var isSent = await SyncDataStore.PushUserActivityLogs(activities);
                    if (isSent)
                    {
                        await UserActivityDataStore.DeleteActivities(activities);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error($@"PushActivityLogs Failed: {e}");
            }
            finally
            {
                // Runs on success, early exit and failure alike, so the busy indicator cannot stay
                // on.
                IsBusy = false;
            }
        }

        public async void SelectProfiles()
        {
            var cProfiles = CacheManager.GetOrSetProfiles().ToList();
            var noProfiles = false;

            if (cProfiles.Count > 0)
            {
                long.TryParse(Settings.CurrentProfile, out var pId);

                var profileOptions = new List<string>();
                // The profile already applied is left out of the choices; if that was the only
                // cached profile, the list is empty and the toast below is shown.
                cProfiles.ForEach(a =>
                {
                    if (pId != a.Id)
                    {
                        profileOptions.Add(a.Name);
                    }
                });
                noProfiles = profileOptions.Count == 0;

                if (!noProfiles)
                {
                    var answer =
                        await PageDialogService.DisplayActionSheetAsync("PROFILES", "Cancel", null,
                            profileOptions.ToArray());

                    // A dismissed sheet returns null or "Cancel", and in either case nothing
                    // changes.
                    if (!string.IsNullOrEmpty(answer) && answer != "Cancel")
                    {
                        var selectedProfile =
                            cProfiles.FirstOrDefault(a => a.Name.Equals(answer, StringComparison.OrdinalIgnoreCase));
                        if (selectedProfile != null)
                        {
                            // The profile is recorded as current only if every section parsed; a
                            // failed apply keeps the previous profile id, though settings written
                            // before the error remain.
                            if (ApplyProfile(selectedProfile))
                            {
                                Settings.CurrentProfile = $@"{selectedProfile.Id}";
                                // Clearing the saved view means the views are chosen afresh under
                                // the new profile.
                                Settings.CurrentView = null;
                                // CurrentProfile has just been set to a non-empty id, so this
                                // always locks editing.
                                IsEditEnabled = string.IsNullOrEmpty(Settings.CurrentProfile);
                                CurrentProfile = selectedProfile;
                                MessagingCenter.Send<object, NavigationIndexes>(this, "SelectMenuIndex",
                                    NavigationIndexes.RefreshProfile);
                            }
                        }
                    }
                }
            }
            else
            {
                noProfiles = true;
            }

            if (noProfiles)
            {
                Notifier.ToastMessage("There are no available profiles to select.");
            }
        }

        private bool ApplyProfile(DeviceProfile profile)
        {
            try
            {
                // The profile stores its settings as JSON in the form section name to key to value
                // string, e.g. "Sync" holding "sync_interval".
                var settings = Newtonsoft.Json.JsonConvert
                    .DeserializeObject<Dictionary<string, Dictionary<string, string>>>(profile.AppSettings);

                // The dictionary indexer throws when a section is missing, so a profile lacking
                // "Sync", "Advanced" or "Camera" is rejected through the catch below. The null
                // checks that follow only cover a section present with a null value.
                var sync = settings["Sync"];
                var advanced = settings["Advanced"];
                var camera = settings["Camera"];

                if (sync != null)
                {
                    //SyncInterval
                    var syncInterval = AlviLinSettings.GetIntValue(sync, "sync_interval", SyncInterval);
                    // Writing only on a difference avoids redundant notifications, and because the
                    // write goes through the property, a negative interval from the profile is
                    // still ignored.
                    if (SyncInterval != syncInterval)
                    {
                        SyncInterval = syncInterval;
                    }

                    var locationRefreshInterval = AlviLinSettings.GetIntValue(sync, "location_refresh_interval", LocationRefreshInterval);
                    if (LocationRefreshInterval != locationRefreshInterval)
                    {
                        LocationRefreshInterval = locationRefreshInterval;
                    }
                }

                if (camera != null)
                {
                    //CompressionQuality
                    var compressionQuality = AlviLinSettings.GetCompressionValue(camera);
                    if (CompressionQuality != compressionQuality)
                    {
                        // Goes through the property, so a profile value of 3 or more is stored as
                        // 1.
                        CompressionQuality = compressionQuality;
                    }

                    //PhotoSize
                    var photoSize = AlviLinSettings.GetPhotoSizeValue(camera);
                    if (PhotoSize != photoSize)
                    {
                        PhotoSize = photoSize;
                    }
                    //SaveToAlbum
                    var saveToAlbum = AlviLinSettings.GetBooleanValue(camera, "save_to_album", SaveToAlbum);
                    if (SaveToAlbum != saveToAlbum)
                    {
                        SaveToAlbum = saveToAlbum;
                    }
                }

                if (advanced != null)
                {
                    //HttpTimeout
                    var httpTimeout4Api = AlviLinSettings.GetIntValue(advanced, "api_request_timeout", HttpTimeout);

                    //EnableTrace
                    var enableTrace = AlviLinSettings.GetBooleanValue(advanced, "enable_trace", EnableTrace);

                    //RequireFastMobileConnection
                    var requireFastMobileConnection = AlviLinSettings.GetBooleanValue(advanced, "sync_on_wifi_lte_only",
                        RequireFastMobileConnection);

                    //EnableBatchTaskSync
                    var enableBatchTaskSync =
                        AlviLinSettings.GetBooleanValue(advanced, "enable_batch_push_updates", EnableBatchTaskSync);


                    //OptimizeUpload
                    var optimizeUpload = AlviLinSettings.GetBooleanValue(advanced, "optimise_file_upload", OptimizeUpload);

                    //EnableSqlUpdates
                    var enableSqlUpdates = AlviLinSettings.GetBooleanValue(advanced, "enable_db_updates_sql", EnableSqlUpdates);

                    //SyncTaskOnly
                    var syncTaskOnly = AlviLinSettings.GetBooleanValue(advanced, "sync_task_or_taskset_only", SyncTaskOnly);


                    //PurgeActivityDays
                    var purgeActivityDays = AlviLinSettings.GetIntValue(advanced, "purge_activity_older_than", PurgeActivityDays);


                    //EnableDebi
                    var enableDebi = AlviLinSettings.GetBooleanValue(advanced, "enable_debi", EnableDebi);

                    // All advanced values are read before any is written, so if reading any of
                    // them throws, none of the advanced settings change. The sync and camera
                    // sections will already have been applied by then.
                    var purgeInactiveJobsDays = AlviLinSettings.GetIntValue(advanced, "purge_jobs_older_than", PurgeInactiveJobsDays);

                    if (HttpTimeout != httpTimeout4Api)
                    {
                        HttpTimeout = httpTimeout4Api;
                    }

                    if (EnableTrace != enableTrace)
                    {
                        EnableTrace = enableTrace;
                    }

                    if (RequireFastMobileConnection != requireFastMobileConnection)
                    {
                        RequireFastMobileConnection = requireFastMobileConnection;
                    }

                    if (EnableBatchTaskSync != enableBatchTaskSync)
                    {
                        EnableBatchTaskSync = enableBatchTaskSync;
                    }
                                                                      
                    
                    if (OptimizeUpload != optimizeUpload)
                    {
                        OptimizeUpload = optimizeUpload;
                    }

                    if (EnableSqlUpdates != enableSqlUpdates)
                    {
                        EnableSqlUpdates = enableSqlUpdates;
                    }

                    if (SyncTaskOnly != syncTaskOnly)
                    {
                        SyncTaskOnly = syncTaskOnly;
                    }

                    if (PurgeActivityDays != purgeActivityDays)
                    {
                        PurgeActivityDays = purgeActivityDays;
                    }

                    if (EnableDebi != enableDebi)
                    {
                        // A real change here also sends the ShowHideDebi message through the
                        // property setter.
                        EnableDebi = enableDebi;
                    }

                    if (PurgeInactiveJobsDays != purgeInactiveJobsDays)
                    {
                        PurgeInactiveJobsDays = purgeInactiveJobsDays;
                    }
                }

                // Success is reported whenever no exception occurred, even if some sections were
                // null and skipped.
                return true;

            }
            catch (Exception)
            {
                // Any failure, from invalid JSON to a missing section, ends here and the method
                // returns false.
                Notifier.ToastMessage($@"Unable to parse profile [{profile.Name}] settings. Please check with your administrator.", 
                    true);
            }
            return false;
        }

    }
}
