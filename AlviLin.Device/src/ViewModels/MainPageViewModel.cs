/*
 * Drives the app's main menu page: it tracks sync progress text, the update banner, the Debi
 * button, the selected menu item and the active job display view, and applies server device
 * profiles to local settings. Other parts of the app reach it through MessagingCenter messages,
 * which OnNavigatedTo subscribes and UnsubscribeMessaging releases. Selecting the Jobs menu, or
 * sending None, picks a profile from CacheManager, applies its AppSettings, and rebuilds
 * DisplayViews on the main thread. The SelectedView setter stores the chosen view's group and sort
 * in settings. DoNavigate routes every menu command, and a static flag lets only one run at a
 * time.
 */
using AlviLin.DataDomain.Common.Models;
using AlviLin.DataDomain.Common.Models.Spatial;
using AlviLin.Device.Foundation;
using AlviLin.Device.Interfaces;
using AlviLin.Device.Interfaces.Logging;
using AlviLin.Device.Models;
using Newtonsoft.Json;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Telerik.XamarinForms.Common;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace AlviLin.Device.ViewModels
{
    public class MainPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Static, so the flag is shared by every instance and tells SubscribeToServices whether
        /// the handlers are already registered.
        /// </summary>
        protected static bool Subscribed = false;
        /// <summary>
        /// The single instance whose handlers are currently registered; a newer instance takes this
        /// over in SubscribeToServices.
        /// </summary>
        private static MainPageViewModel _subscriber;

        private readonly ISyncService _syncService;
        private readonly ILocationUpdater _locationService;
        private readonly IAlviLinSettings _settings;
        private readonly IDeviceInfoService _deviceService;

        /// <summary>
        /// Static gate shared across instances, so a second DoNavigate call made while one is still
        /// running skips its navigation.
        /// </summary>
        private static bool _isNavigating = false;
        /// <summary>
        /// Static copy of the last sync text, so a new instance's constructor can show it straight
        /// away.
        /// </summary>
        private static string _lastSyncMessage;
        private string _syncMessage = null;
        private string _syncStatus = null;
        private bool _isSyncing = false;
        private bool _showDebi = false;
        private bool _hasUpdates = false;
        /// <summary>
        /// -1 means no menu item has been selected yet.
        /// </summary>
        private int _selectedMenu = -1;
        private DisplayView _selectedView;
        private string _userImageSource;
        private string _portalName;

        public ObservableCollection<DisplayView> DisplayViews { get; set; } = new ObservableCollection<DisplayView>();


        /// <summary>
        /// Default banner text shown through UpdatesMessage while HasUpdates is true.
        /// </summary>
        private string _updateMessage = "You have updates. Get them now.";

        public MainPageViewModel(INavigationService navigationService, IAuthenticationService authenticationService,
            IPageDialogService pageDialogService, IAlviLinLoggingService logger, IDeviceInfoService device,
                     ISyncService syncService, ILocationService locationService, IAlviLinSettings settings, INotification notifier) : base(navigationService, authenticationService, pageDialogService, logger, notifier)
        {
            _deviceService = device;
            // Version falls back to an empty string when no device service is supplied.
            this.Version = _deviceService?.GetVersion() ?? "";
            _syncService = syncService;
            _settings = settings;
            // Keeps the updater returned by the location service; DoNavigate later reads the last
            // known position from it for Debi requests.
            _locationService = locationService.GetLocationService();
            _syncService.StartMessageListener();

            // Restores the sync text left by any earlier instance, since _lastSyncMessage outlives
            // instances.
            SyncMessage = _lastSyncMessage;

            // Sets the Debi button's initial visibility from the stored EnableDebi setting.
            OnShowHideDebi(this);
        }

        /// <summary>
        /// Method to subscribe to message services
        /// </summary>
        private void SubscribeToServices()
        {
            // Registers when nothing is registered or another instance holds the handlers;
            // repeated OnNavigatedTo calls on the current subscriber do nothing.
            if (!Subscribed || _subscriber != this)
            {
                // Subscriptions are held against this instance, so only the instance that set
                // Subscribed receives these messages. The page model of an earlier start of the app
                // (its process lives on) hands them over to this one.
                _subscriber?.UnsubscribeMessaging();
                _subscriber = this;
                MessagingCenter.Subscribe<ISyncService>(this, "SyncStarted", ShowSyncModal);
                MessagingCenter.Subscribe<ISyncService>(this, "SyncCompleted", HideSyncModal);

                MessagingCenter.Subscribe<object, string>(this, "UpdateSyncStatus", UpdateSyncStatus);

                MessagingCenter.Subscribe<object>(this, "LoginFailed", OnLoginFailed);
                MessagingCenter.Subscribe<object>(this, "ShowHideDebi", OnShowHideDebi);
                MessagingCenter.Subscribe<object, bool>(this, "ShowUpdateMessage", ShowUpdateMessage);
                MessagingCenter.Subscribe<object, NavigationIndexes>(this, "SelectMenuIndex", OnSelectMenuIndex);
                MessagingCenter.Subscribe<object>(this, "UserChanged", OnUserChanged);

                Subscribed = true;
            }
        }
        /// <summary>
        /// Copies user picture and portal from settings into the bound properties; a null picture
        /// shows the generic image and the portal name is shown upper-cased.
        /// </summary>
        private void OnUserChanged(object obj)
        {
            UserImageSource = _settings.UserImageUrl;
            PortalName = _settings.Portal;
        }

        /// <summary>
        /// Rebuilds DisplayViews from a profile and then selects one. With no profile it uses three
        /// built-in views. When the profile's Views JSON is empty, no views are added, and the null
        /// selection is ignored by the SelectedView setter, so the previous view stays selected.
        /// </summary>
        private void RefreshDisplayViews(DeviceProfile profile = null)
        {
            DisplayViews.Clear();
            var viewNames = new List<string>();

            if (profile == null)
            {
                // Built-in default view with no name, grouping or sort.
                DisplayViews.Add(new DisplayView { IsDefault = true });
                DisplayViews.Add(new DisplayView { Name = "Group By Status", Description = "View that is grouped by Current Status", GroupBy = "Current Status", SortBy = "Number" });
                DisplayViews.Add(new DisplayView { Name = "Workstream View", Description = "View that is grouped by Workstream", GroupBy = "Workstream", SortBy = "Number" });
            }
            else if (!string.IsNullOrEmpty(profile.Views))
            {
                try
                {
                    // Expects a JSON array of string maps; every key read below must exist,
                    // because the Dictionary indexer throws on a missing key.
                    var views = JsonConvert.DeserializeObject<ICollection<Dictionary<string, string>>>(profile.Views);
                    if (views != null && views.Any())
                    {
                        foreach (var setting in views)
                        {
                            // Only the text "true", in any case, marks a default; "TRUE" counts,
                            // while "1" or "yes" do not.
                            var isDefault = (setting["is_default"] ?? "").Equals("true", StringComparison.OrdinalIgnoreCase);
                            DisplayViews.Add(new DisplayView
                            {
                                IsDefault = isDefault,
                                Name = setting["name"],
                                Description = setting["description"],
                                GroupBy = setting["group_by"],
                                SortBy = setting["sort_by"],
                                GroupBySortOrder = setting["group_by_sort_order"],
                                SortByOrder = setting["sort_by_order"]
                            });
                            // Collects names so the selection below can tell whether any named
                            // views were loaded.
                            viewNames.Add(setting["name"]);
                        }
                    }
                    else
                    {
                        // An empty array yields one blank view, which the single-view rule below
                        // makes the default.
                        DisplayViews.Add(new DisplayView());
                    }
                }
                catch (Exception ex)
                {
                    this.Logger.TrackError(ex);
                    // A parse error or missing key lands here; views added before the failure
                    // stay, and one blank view is appended.
                    DisplayViews.Add(new DisplayView());
                }
            }

            // We don't have a default view, so set IsDefault for the only view we have...
            if (DisplayViews.Count == 1)
            {
                DisplayViews[0].IsDefault = true;
            }

            // Taken when no view is stored, or when no named views were loaded (built-in list,
            // empty array, or a parse failure).
            if (string.IsNullOrEmpty(_settings.CurrentView) || viewNames.Count == 0)
            {
                // if our user hasn't selected a display view, or there are no named views, then set it to default...
                SelectedView = DisplayViews.FirstOrDefault(a => a.IsDefault) ?? DisplayViews.FirstOrDefault();
            }
            else
            {
                // A view without a Name simply does not match here.
                var currentView = DisplayViews.FirstOrDefault(a => string.Equals(a.Name, _settings.CurrentView, StringComparison.OrdinalIgnoreCase));
                if (currentView != null)
                {
                    SelectedView = currentView;
                }
                else
                {
                    // Safe to index here because this branch needs at least one loaded name, so
                    // DisplayViews is not empty.
                    SelectedView = DisplayViews.FirstOrDefault(a => a.IsDefault) ?? DisplayViews[0];
                }
            }
        }

        /// <summary>
        /// Handles menu selection messages; None refreshes the view without changing the selected
        /// index, and only None or Jobs reloads profiles and display views.
        /// </summary>
        private void OnSelectMenuIndex(object arg1, NavigationIndexes menuIndex)
        {
            if (menuIndex != NavigationIndexes.None)
                this.SelectedMenuIndex = (int)menuIndex;

            if ((menuIndex == NavigationIndexes.None) || (menuIndex == NavigationIndexes.Jobs))
            {
                DeviceProfile profile = null;

                if (string.IsNullOrEmpty(_settings.CurrentProfile))
                {
                    // With no stored profile, the first cached profile marked as default in its
                    // Advanced settings becomes current and is stored as its numeric id.
                    var dp = this.GetDefaultProfile();
                    if (dp.HasValue)
                        _settings.CurrentProfile = $"{dp}";
                }


                // Only reachable with None while Settings is already selected, because a Jobs
                // message has just set the index to Jobs.
                if (this.SelectedMenuIndex == (int)NavigationIndexes.Settings)
                {
                    MessagingCenter.Send<object>(this, "DeviceProfilesUpdated");
                }

                var profiles = CacheManager.GetOrSetProfiles(null).ToList();

                if (!string.IsNullOrEmpty(_settings.CurrentProfile))
                {
                    // A stored value that fails to parse leaves profileId at 0, so only a profile
                    // with Id 0 would match; otherwise the first cached profile is used below.
                    long.TryParse(_settings.CurrentProfile, out long profileId);

                    profile = profiles.FirstOrDefault(a => a.Id == profileId);
                }

                if (profile == null && profiles.Count > 0)
                    profile = profiles[0];

                // Profile settings are not applied while the Settings page is showing.
                if (this.SelectedMenuIndex != (int)NavigationIndexes.Settings)
                {
                    ApplyProfile(profile);
                }

                // The display view collection is changed on the main thread, since it is
                // observable and bound to the UI.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    this.RefreshDisplayViews(profile);

                    // For Jobs the setter raises DisplayViewUpdated itself when the view name
                    // changes; this sends it for a None refresh made while Jobs is showing.
                    if ((menuIndex == NavigationIndexes.None) && (this.SelectedMenuIndex == (int)NavigationIndexes.Jobs))
                        MessagingCenter.Send<object>(this, "DisplayViewUpdated");
                });
            }
        }

        private void ShowUpdateMessage(object obj, bool hasUpdates)
        {
            this.HasUpdates = hasUpdates;
        }

        private void OnShowHideDebi(object obj)
        {
            this.ShowHideDebi = _settings.EnableDebi;
        }

        /// <summary>
        /// Waits briefly and then returns to the main thread before showing the login page through
        /// DoNavigate.
        /// </summary>
        private async void OnLoginFailed(object sender)
        {
            await Task.Delay(10);

            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                // just show the login...
                this.DoNavigate("LoginPage");
            });
        }

        /// <summary>
        /// Maps sync service status text to the bound properties; a null message changes nothing.
        /// "Started" marks a sync in progress. "Failed", "Success" or text starting "Sync Failed"
        /// ends it. Any other non-OFFLINE text is shown as progress.
        /// </summary>
        private void UpdateSyncStatus(object sender, string message)
        {
            if (message != null)
            {
                // Caps text at 150 characters; a 200-character message becomes its first 147
                // characters plus "...".
                if (message.Length > 150)
                    message = message.Substring(0, 147) + "...";

                // OFFLINE text goes to SyncStatus and blanks SyncMessage; the final else below
                // skips it, so IsSyncing is left unchanged.
                if (message.StartsWith("OFFLINE"))
                {
                    this.SyncStatus = message;
                    this.SyncMessage = "";
                }

                if (message.Equals("Started"))
                {
                    this.IsSyncing = true;
                    this.SyncMessage = $"Sync In Progress...";
                }
                else
                if ((message.Equals("Failed")) || (message.Equals("Success")) || (message.StartsWith("Sync Failed")))
                {
                    if (message.StartsWith("Sync Failed"))
                    {
                        this.SyncMessage = message;
                    }
                    else
                    {
                        // Completion text is stamped with the device's local time in the full
                        // date/time pattern.
                        this.SyncMessage = (message.Equals("Failed")) ?
                            $"Sync Failed on {DateTime.Now:f}" :
                            $"Successful Sync on {DateTime.Now:f}";
                    }
                    if (message.Equals("Success"))
                    {
                        // Only a successful sync clears the pending-updates banner.
                        this.HasUpdates = false;
                    }
                    this.IsSyncing = false;
                    this.SyncStatus = "";
                }
                else
                {
                    if (!message.StartsWith("OFFLINE"))
                    {
                        this.SyncMessage = message;
                        this.IsSyncing = true;
                    }
                }

                // Saved for the next instance's constructor.
                _lastSyncMessage = this.SyncMessage;
            }
        }

        /// <summary>
        /// Asks the user a yes/no question and waits for them to dismiss it
        /// </summary>
        /// <param name="message">The message to display</param>
        /// <returns>The user's answer</returns>
        public async Task<bool> Confirm(string message)
        {
            // True when the user taps "Yes", false for "Cancel".
            return await this.PageDialogService.DisplayAlertAsync($"Confirmation", message, "Yes", "Cancel");
        }

        /// <summary>
        /// Runs on garbage collection and removes this instance's handlers; UnsubscribeMessaging
        /// also clears the shared Subscribed flag.
        /// </summary>
        ~MainPageViewModel()
        {
            this.UnsubscribeMessaging();
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Subscribing here rather than in the constructor means handlers are attached once the
            // page is shown.
            SubscribeToServices();
        }

        /// <summary>
        /// Removes every handler added in SubscribeToServices, with the same sender and argument
        /// types, and marks the shared flag as not subscribed.
        /// </summary>
        private void UnsubscribeMessaging()
        {
            MessagingCenter.Unsubscribe<ISyncService>(this, "SyncStarted");
            MessagingCenter.Unsubscribe<ISyncService>(this, "SyncCompleted");
            MessagingCenter.Unsubscribe<object>(this, "LoginFailed");
            MessagingCenter.Unsubscribe<object>(this, "ShowHideDebi");
            MessagingCenter.Unsubscribe<object, bool>(this, "ShowUpdateMessage");
            MessagingCenter.Unsubscribe<object, NavigationIndexes>(this, "SelectMenuIndex");
            MessagingCenter.Unsubscribe<object>(this, "UserChanged");
            MessagingCenter.Unsubscribe<object, string>(this, "UpdateSyncStatus");

            MainPageViewModel.Subscribed = false;
        }

        /// <summary>
        /// A finished sync refreshes the user details and then returns to the jobs list.
        /// </summary>
        private void HideSyncModal(object sender)
        {
            this.OnUserChanged(this);
            this.DoNavigate("JobsListPage");
        }

        private void ShowSyncModal(object sender)
        {
            this.DoNavigate("SyncModalPage");
        }

        /// <summary>
        /// Routes a menu command: "debi" requests the next job near the device, "Synchronise"
        /// starts a manual sync, and any other path is navigated under "Navigation/". The menu
        /// closes and the page is busy during the call.
        /// </summary>
        public async override void DoNavigate(string path)
        {
            // Requires the app's MainPage to be a MasterDetailPage; otherwise the cast throws.
            var masterDetailRootPage = (MasterDetailPage)Application.Current.MainPage;
            masterDetailRootPage.IsPresented = false;
            masterDetailRootPage.IsBusy = true;


            // A short pause after closing the menu, before any navigation starts.
            await Task.Delay(50);

            // A call made while another is in progress skips the work but still reaches the IsBusy
            // reset at the end.
            if (!_isNavigating)
            {
                _isNavigating = true;

                try
                {
                    if (path.Equals("debi", StringComparison.OrdinalIgnoreCase))
                    {
                        if (this.AuthenticationService.CurrentUser != null)
                        {
                            this.Notifier.ToastMessage($"Hey thanks! You’ll get your next best job shortly...");
                            // Hides the Debi button while the request runs; the finally block
                            // shows it again if settings still enable it.
                            this.ShowHideDebi = false;
                            try
                            {
                                // get current location and request closest job...
                                var currentLocation = _locationService.GetLastKnownLocation();
                                // Sends the current user and the last known latitude and
                                // longitude; any failure while reading the location or sending the
                                // request is shown as a toast and logged.
                                await this._syncService.RequestJob(this.AuthenticationService.CurrentUser, new GeoPoint
                                {
                                    Latitude = currentLocation.Latitude,
                                    Longitude = currentLocation.Longitude,
                                });
                            }
                            catch (Exception ex)
                            {
                                this.Notifier.ToastMessage($"Debi cannot complete your request.\nReason: {ex.Message}", true);
                                this.Logger.Error($"DEBI Failed. Reason: {ex}");
                            }
                            finally
                            {
                                this.ShowHideDebi = _settings.EnableDebi;
                            }
                        }
                        else
                        {
                            this.Notifier.ToastMessage($"Log in first to perform the request...", true);
                        }
                    }
                    else if (path.Equals("Synchronise", StringComparison.OrdinalIgnoreCase))
                    {
                        // A manual sync is refused with a toast while the sync service reports it
                        // is running.
                        if (!_syncService.GetRunStatus())
                        {
                            await _syncService.StartManualSync();
                        }
                        else
                            this.Notifier.ToastMessage($"Unable to start manual synchronisation. Background process is still running.");
                    }
                    else
                    {
                        base.DoNavigate($"Navigation/{path}");
                    }
                }
                finally
                {
                    // Released in finally, so an exception cannot leave the navigation gate
                    // closed.
                    _isNavigating = false;
                }
            }

            masterDetailRootPage.IsBusy = false;
        }

        /// <summary>
        /// Returns to the root page before navigating, so the new page is reached from the root.
        /// </summary>
        private async Task GotoPage(string path)
        {
            await this.GoBackToRootPage();

            base.DoNavigate($"Navigation/{path}");
        }

        /// <summary>
        /// Stops the sync service's listener as well as this instance's MessagingCenter handlers.
        /// </summary>
        public override void ResetMessageCenterListener()
        {
            _syncService?.RemoveMessageListener();
            this.UnsubscribeMessaging();
        }

        public string SyncMessage
        {
            get => _syncMessage;
            set => this.SetProperty(ref _syncMessage, value);
        }

        public string SyncStatus
        {
            get => _syncStatus;
            set => this.SetProperty(ref _syncStatus, value);
        }

        public virtual bool IsSyncing
        {
            get => _isSyncing;
            set => this.SetProperty(ref _isSyncing, value);
        }

        public virtual bool ShowHideDebi
        {
            get => _showDebi;
            set => this.SetProperty(ref _showDebi, value);
        }

        public string UpdatesMessage
        {
            get => _updateMessage;
            set => this.SetProperty(ref _updateMessage, value);
        }

        public virtual bool HasUpdates
        {
            get => _hasUpdates;
            set => this.SetProperty(ref _hasUpdates, value);
        }

        public virtual int SelectedMenuIndex
        {
            get => _selectedMenu;
            set => this.SetProperty(ref _selectedMenu, value);
        }

        /// <summary>
        /// Null values are ignored. On a new view name, the view's group and sort, each as
        /// "field#Order", and its name are written to settings. Example: GroupBy "Workstream" with
        /// GroupBySortOrder "ASC" stores "Workstream#Ascending".
        /// </summary>
        public DisplayView SelectedView
        {
            get => _selectedView;
            set
            {
                if (value != null)
                {
                    // The view name stored before this change; each write below compares against
                    // it.
                    var previousName = _settings.CurrentView ?? "";
                    SetProperty(ref _selectedView, value);

                    // Only "asc", in any case, sorts ascending; null, empty or any other text
                    // sorts descending.
                    var order = string.Compare(value.GroupBySortOrder ?? "", "asc", StringComparison.OrdinalIgnoreCase) == 0 ?
                        SortOrder.Ascending : SortOrder.Descending;

                    // The stored grouping is kept when the same view is chosen again, unless none
                    // is stored yet. The name comparison is case-sensitive, so "workstream view"
                    // against "Workstream View" counts as a change.
                    if (!previousName.Equals(value.Name ?? "") || string.IsNullOrEmpty(_settings.JobGroup))
                        _settings.JobGroup = $"{value.GroupBy}#{order}";

                    order = (value.SortByOrder ?? "").Equals("asc", StringComparison.OrdinalIgnoreCase) ?
                        SortOrder.Ascending : SortOrder.Descending;

                    if (!previousName.Equals(value.Name ?? "") || string.IsNullOrEmpty(_settings.JobSort))
                        _settings.JobSort = $"{value.SortBy}#{order}";

                    // An unnamed view stores a null CurrentView, which the next
                    // RefreshDisplayViews treats as no selection.
                    if (!previousName.Equals(value.Name ?? "") || string.IsNullOrEmpty(_settings.CurrentView))
                        _settings.CurrentView = value.Name;

                    // Notifies the job list only for a real change of view while menu index 1 is
                    // selected.
                    if (!previousName.Equals(value.Name ?? "") && this.SelectedMenuIndex == 1)
                    {
                        MessagingCenter.Send<object>(this, "DisplayViewUpdated");
                    }
                }
            }
        }

        public virtual string UserImageSource
        {
            // Falls back to the bundled generic profile image when no URL has been set.
            get => _userImageSource ?? "profile_generic.png";
            set => this.SetProperty(ref _userImageSource, value);
        }

        public virtual string PortalName
        {
            // Shown upper-cased; null becomes an empty string.
            get => (_portalName ?? "").ToUpper();
            set => this.SetProperty(ref _portalName, value);
        }

        /// <summary>
        /// Copies a profile's AppSettings JSON into local settings and returns whether it
        /// succeeded. The JSON maps section names to key/value string maps, and only Sync, Camera
        /// and Advanced are read.
        /// </summary>
        private bool ApplyProfile(DeviceProfile profile)
        {
            try
            {
                if (profile == null)
                    return false;

                // our requirement is that we need this string to be deserializable back into a Dictionary otherwise we just use native settings...
                var settings = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(profile.AppSettings);
                // All three sections must exist; a missing section, invalid JSON or JSON "null"
                // throws here before any setting is written, so a bad profile changes nothing.
                var syncSettings = settings["Sync"];
                var advSettings = settings["Advanced"];
                var cameraSettings = settings["Camera"];

                // Sync
                if (syncSettings != null)
                {
                    //sync_interval
                    var syncInterval = syncSettings.GetIntValue("sync_interval", _settings.SyncInterval);
                    // Each value is written only when it differs from the stored one, so unchanged
                    // settings are not reassigned.
                    if (_settings.SyncInterval != syncInterval)
                    {
                        this._settings.SyncInterval = syncInterval;
                    }

                    //location_refresh_interval
                    var locationRefersh = syncSettings.GetIntValue("location_refresh_interval", _settings.LocationRefreshInterval);
                    if (_settings.LocationRefreshInterval != locationRefersh)
                    {
                        this._settings.LocationRefreshInterval = locationRefersh;
                    }
                }

                // Camera

                if (cameraSettings != null)
                {
                    //compress_quality
                    var compress = cameraSettings.GetCompressionValue();
                    if (_settings.CompressionQuality != compress)
                    {
                        this._settings.CompressionQuality = compress;
                    }

                    //photo_resize
                    var photoSize = cameraSettings.GetPhotoSizeValue();
                    if (_settings.PhotoSize != photoSize)
                    {
                        this._settings.PhotoSize = photoSize;
                    }

                    //save_to_album
                    var saveToAlbum = cameraSettings.GetBooleanValue("save_to_album", _settings.SaveToAlbum);
                    if (_settings.SaveToAlbum != saveToAlbum)
                    {
                        this._settings.SaveToAlbum = saveToAlbum;
                    }
                }

                // Advanced
                if (advSettings != null)
                {
                    //api_request_timeout
                    var timeOut = advSettings.GetIntValue("api_request_timeout", _settings.HttpTimeout);
                    if (this._settings.HttpTimeout != timeOut)
                    {
                        this._settings.HttpTimeout = timeOut;
                    }

                    //enable_trace
                    var enableTrace = advSettings.GetBooleanValue("enable_trace", _settings.EnableTrace);
                    if (this._settings.EnableTrace != enableTrace)
                    {
                        this._settings.EnableTrace = enableTrace;
                    }
                    //sync_on_wifi_lte_only
                    var useMobile = advSettings.GetBooleanValue("sync_on_wifi_lte_only", _settings.RequireFastMobileConnection);
                    if (this._settings.RequireFastMobileConnection != useMobile)
                    {
                        this._settings.RequireFastMobileConnection = useMobile;
                    }

                    //enable_batch_push_updates
                    var batchTask = advSettings.GetBooleanValue("enable_batch_push_updates", _settings.EnableBatchTaskSync);
                    if (this._settings.EnableBatchTaskSync != batchTask)
                    {
                        this._settings.EnableBatchTaskSync = batchTask;
                    }

                    //optimise_file_upload
                    var optimizeUpload = advSettings.GetBooleanValue("optimise_file_upload", _settings.OptimizeUpload);
                    if (this._settings.OptimizeUpload != optimizeUpload)
                    {
                        this._settings.OptimizeUpload = optimizeUpload;
                    }

                    //enable_db_updates_sql
                    var updateSql = advSettings.GetBooleanValue("enable_db_updates_sql", _settings.EnableSqlUpdates);
                    if (this._settings.EnableSqlUpdates != updateSql)
                    {
                        this._settings.EnableSqlUpdates = updateSql;
                    }

                    //sync_task_or_taskset_only
                    var syncTaskOnly = advSettings.GetBooleanValue("sync_task_or_taskset_only", _settings.SyncTaskOnly);
                    if (this._settings.SyncTaskOnly != syncTaskOnly)
                    {
                        this._settings.SyncTaskOnly = syncTaskOnly;
                    }

                    // activity
                    var activityPurge = advSettings.GetIntValue("purge_activity_older_than", _settings.PurgeActivityDays);
                    if (this._settings.PurgeActivityDays != activityPurge)
                    {
                        this._settings.PurgeActivityDays = activityPurge;
                    }

                    // inactive jobs
                    var inactivePurge = advSettings.GetIntValue("purge_jobs_older_than", _settings.PurgeInactiveJobsDays);
                    if (this._settings.PurgeInactiveJobsDays != inactivePurge)
                    {
                        this._settings.PurgeInactiveJobsDays = inactivePurge;
                    }

                    //enable_debi
                    var debi = advSettings.GetBooleanValue("enable_debi", _settings.EnableDebi);
                    if (this._settings.EnableDebi != debi)
                    {
                        this._settings.EnableDebi = debi;

                        // Refreshes the bound Debi flag at once when the profile toggles it.
                        this.OnShowHideDebi(this);
                    }
                }

                return true;
            }
            catch (Exception)
            {
                // Any failure is reported to the user with the profile's name, and false is
                // returned.
                this.Notifier.ToastMessage($"Unable to parse profile [{profile?.Name}] settings. Please check with your administrator.", true);
            }

            return false;
        }

        /// <summary>
        /// Profiles whose AppSettings deserialize to null are skipped. A profile with no Advanced
        /// section throws inside the try and is skipped too, and so is a profile with invalid
        /// JSON.
        /// </summary>
        private long? GetDefaultProfile()
        {
            // Scans profiles in cache order and returns the id of the first whose Advanced
            // "is_default" is "true" in any case, or null when none is.
            var profiles = CacheManager.GetOrSetProfiles(null).ToList();

            foreach (var profile in profiles)
            {
                Dictionary<string, Dictionary<string, string>> profileSettings = null;
                try
                {
                    profileSettings = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(profile.AppSettings);
                }
                catch (Exception ex)
                {
                    // A profile whose JSON fails to parse is logged and skipped; the scan goes on.
                    this.Logger.TrackError(ex);
                }

                if (profileSettings != null)
                {
                    try
                    {
                        var isDefault = (profileSettings["Advanced"].GetStringValue("is_default", "false") ?? "").Equals("true", StringComparison.OrdinalIgnoreCase);

                        if (isDefault)
                            return profile.Id;
                    }
                    catch
                    {

                    }
                }
            }
            return null;
        }
    }
}
