/*
 * Shows the signed-in user's jobs in a Telerik list, either on its own, beside a Google map of the
 * job locations, or with the map alone, and supports grouping, sorting, a text search and a
 * map-region filter. Navigating to the page loads jobs from the job data store and merges them
 * into JobGridDataSource as JobModel rows, then applies pending sync results. MessagingCenter
 * messages trigger reloads, job detail navigation and regrouping. ShowHideMarkers keeps the map in
 * step with the list: it reads the list's expanded groups and hides every other pin. IsBusy is the
 * shared guard: it blocks selection, the map toggle and repeated loads, and the load paths clear
 * it in finally blocks. Group and sort choices are stored in Settings as "name#order" strings,
 * which InitGrouping reads back.
 */
using AlviLin.DataDomain.Common.Models;
using AlviLin.DataDomain.Common.Models.JobModels;
using AlviLin.Device.Foundation.Controls;
using AlviLin.Device.Foundation.Converters;
using AlviLin.Device.Interfaces.Logging;
using AlviLin.Device.Models;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Telerik.XamarinForms.Common;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace AlviLin.Device.ViewModels
{
    /// <summary>
    /// JobListView, MainMap and ToolbarItems are public and never assigned in this class, so they
    /// stay null until set from outside; most methods that use the list or the map return early
    /// when they are null.
    /// </summary>
    public class JobsListPageViewModel : Foundation.ViewModelBase
    {
        /// <summary>
        /// ConvertToModels updates this collection in place, adding and removing rows rather than
        /// replacing it, so the list's binding stays attached across reloads.
        /// </summary>
        public ObservableCollection<JobModel> JobGridDataSource { get; set; } = new ObservableCollection<JobModel>();

        /// <summary>
        /// Holds the pins and answers region queries for the map filter. Several methods do nothing
        /// while it is null.
        /// </summary>
        public CustomMap MainMap;
        private JobModel _selectedItem;
        /// <summary>
        /// LoadAllJobs sets this to true while the grid loads and back to false afterwards, so the
        /// next time the map is shown its pins are rebuilt from the fresh rows. The map paths set
        /// it to true after ShowLocations succeeds.
        /// </summary>
        public bool IsLocationLoaded = false;
        private bool _isDisplayMap;

        private double _screenWidth;
        private double _columnWidth1;
        private string _splitViewsIcon;
        private string _showHideMapIcon;
        private string _showHideMapText;

        private bool _isDisplayJobs = true;
        private bool _isBtnMapEnabled;

        /// <summary>
        /// Image file names for the map toggle. ShowHideMapIcon and the first toolbar item switch
        /// between PinIcon and JobListIcon.
        /// </summary>
        public readonly string PinIcon = "pin24.png";
        public readonly string JobListIcon = "jobsList24.png";
        public readonly string JobLandscapeIcon = "jobsLandscape24.png";

        /// <summary>
        /// LoadAllJobs refills this collection. Its names are added to the group-by menu, and each
        /// one is grouped through GlobalAttributeKeyExtractor.
        /// </summary>
        public ICollection<GlobalAttribute> GlobalAttributes { get; set; } = new List<GlobalAttribute>();

        /// <summary>
        /// A write-only setter. A null value leaves the current map in place, and any value that is
        /// not a CustomMap sets MainMap to null through the "as" cast.
        /// </summary>
        public object MainMapObject
        {
            set
            {
                if (value != null)
                {
                    MainMap = value as CustomMap;
                }
            }
        }

        public Telerik.XamarinForms.DataControls.RadListView JobListView { get; set; }
        public IList<ToolbarItem> ToolbarItems { get; set; }
        public ICommand ShowHideMapCommand { get; set; }
        public ICommand GroupByCommand { get; set; }
        public ICommand SortByCommand { get; set; }
        public ICommand SplitViewsCommand { get; set; }
        public ICommand OnCollapseExpandCommand { get; set; }
        public Telerik.XamarinForms.DataControls.ListView.Commands.ListViewCommand GroupHeaderButtonTappedCommand { get; set; }

        private readonly object _tapLock = new object();
        /// <summary>
        /// The lock serialises concurrent taps. While IsBusy is true the assignment is dropped
        /// entirely, so the selection is not stored. A stored row with a non-empty Id starts
        /// navigation without awaiting it, and that navigation sets IsBusy, which blocks further
        /// taps until it finishes.
        /// </summary>
        public JobModel SelectedItem
        {
            get => _selectedItem;
            set
            {
                lock (_tapLock)
                {
                    if (!IsBusy)
                    {
                        SetProperty(ref _selectedItem, value);
                        // The selection is not cleared after opening, so choosing the same row
                        // again raises no change through SetProperty, although it still calls
                        // OpenJobDetails.
                        if (_selectedItem != null && !string.IsNullOrEmpty(SelectedItem.Id))
                        {
                            Logger.Trace("JobsGrid.SelectedItem " + _selectedItem?.Description);
                            OpenJobDetails(_selectedItem?.Id);
                        }
                    }
                }
            }
        }

        public ICommand GroupHeaderTappedCommand { get; set; }

        /// <summary>
        /// Setting this to true also runs SetupTitle, which only updates MapButtonEnabled.
        /// </summary>
        public virtual bool IsDisplayMap
        {
            get => _isDisplayMap;
            set
            {
                SetProperty(ref _isDisplayMap, value);
                if (_isDisplayMap)
                {
                    SetupTitle();
                }
            }
        }

        /// <summary>
        /// Each read returns a new descriptor that wraps ApplyFilter. RefreshGridFilter therefore
        /// adds a fresh instance every time it rebuilds FilterDescriptors.
        /// </summary>
        public FilterDescriptorBase JobDetailFilter
        {
            get
            {
                return new DelegateFilterDescriptor()
                {
                    Filter = ApplyFilter
                };
            }
        }

        /// <summary>
        /// Wraps ApplyMapRegionFilter in a new descriptor on each read, in the same way as
        /// JobDetailFilter.
        /// </summary>
        private DelegateFilterDescriptor MapRegionFilter
        {
            get
            {
                return new DelegateFilterDescriptor()
                {
                    Filter = ApplyMapRegionFilter
                };

            }
        }


        /// <summary>
        /// Every assignment of true, even when the value is already true, re-runs RefreshGridFilter
        /// with the stored FilterValue once the map has a region filter. This lets the list pick up
        /// a region chosen while the map alone was showing.
        /// </summary>
        public virtual bool IsDisplayJobs
        {
            get => _isDisplayJobs;
            set
            {
                SetProperty(ref _isDisplayJobs, value);
                if (value == true)
                {
                    SetupTitle();
                    if (MainMap?.FilterMarkers != null)
                    {
                        RefreshGridFilter(null, JobListView);
                    }
                }
            }
        }

        public virtual double ScreenWidth
        {
            get => _screenWidth;
            set => SetProperty(ref _screenWidth, value);
        }

        public virtual double ColumnWidth1
        {
            get => _columnWidth1;
            set => SetProperty(ref _columnWidth1, value);
        }

        /// <summary>
        /// A change to landscape opens the split view. Portrait always forces the list alone at
        /// full width, whether or not the orientation changed. For example, rotating from landscape
        /// to portrait sets IsDisplayJobs to true, IsDisplayMap to false and ColumnWidth1 to
        /// ScreenWidth.
        /// </summary>
        public void SetOrientation(bool isLandscape, Telerik.XamarinForms.DataControls.RadListView targetList)
        {
            if (IsLandscape != isLandscape)
            {
                IsLandscape = isLandscape;
                if (isLandscape)
                {
                    OnSplitViewsCommand(targetList);
                }
            }

            // This step runs on every portrait call, including repeated ones, so a map toggled on
            // in portrait is hidden again the next time this method is called.
            if (!isLandscape)
            {
                IsDisplayJobs = true;
                IsDisplayMap = false;
                ColumnWidth1 = ScreenWidth;
            }

            SetupTitle();
        }

        public virtual string SplitViewsIcon
        {
            get => _splitViewsIcon;
            set => SetProperty(ref _splitViewsIcon, value);
        }

        public string ShowHideMapIcon
        {
            get => _showHideMapIcon;
            set => SetProperty(ref _showHideMapIcon, value);
        }

        public virtual string ShowHideMapText
        {
            get => _showHideMapText;
            set => SetProperty(ref _showHideMapText, value);
        }

        /// <summary>
        /// SetupTitle sets this to the opposite of IsLandscape, so the show/hide map button is
        /// disabled in landscape, where the split view shows both panes.
        /// </summary>
        public bool MapButtonEnabled
        {
            get => _isBtnMapEnabled;
            set => SetProperty(ref _isBtnMapEnabled, value);
        }

        public Position CurrentPosition
        {
            get => _currentPosition;
            set => SetProperty(ref _currentPosition, value);
        }
        public ICollection<JobLocationModel> JobLocations
        {
            get => _jobLocations;
            set => SetProperty(ref _jobLocations, value);
        }

        public string JobDetailsHeader
        {
            get => _jobDetailHeader;
            set => SetProperty(ref _jobDetailHeader, value);
        }

        /// <summary>
        /// Flips every group using _isExpanded, which starts as true, so the first call collapses
        /// all groups. Pins are then re-synced, and because only expanded groups contribute job
        /// IDs, collapsing everything hides every pin. The cast throws if the parameter is not a
        /// RadListView.
        /// </summary>
        private void OnCollapseExpandGroup(object target)
        {

            var targetList = (Telerik.XamarinForms.DataControls.RadListView)target;
            var view = targetList.GetDataView();
            if (_isExpanded)
            {
                view.CollapseAll();
                _isExpanded = false;
            }
            else
            {
                view.ExpandAll();
                _isExpanded = true;
            }
            ShowHideMarkers(targetList);
        }

        public ObservableCollection<Telerik.XamarinForms.DataControls.ListView.GroupDescriptorBase> GroupDescriptors
        {
            get => _groupDescriptors;
            set => SetProperty(ref _groupDescriptors, value);
        }
        public ObservableCollection<Telerik.XamarinForms.DataControls.ListView.FilterDescriptorBase> FilterDescriptors
        {
            get => _filterDescriptors;
            set => SetProperty(ref _filterDescriptors, value);
        }
        public ObservableCollection<Telerik.XamarinForms.DataControls.ListView.SortDescriptorBase> SortDescriptors
        {
            get => _sortDescriptors;
            set => SetProperty(ref _sortDescriptors, value);
        }

        /// <summary>
        /// Turns internal property names into display labels; StartsWith("TargetDate") also covers
        /// "TargetDateDisplay". For example, "DurationDisplay" becomes "Duration", an attribute
        /// name is kept as it is, and null becomes "".
        /// </summary>
        public string GroupName
        {
            get => _groupName;
            set
            {
                if ((value ?? "").StartsWith("TargetDate"))
                {
                    value = "Target Date";
                }
                else if ((value ?? "").Equals("CurrentStatus"))
                {
                    value = "Current Status";
                }
                else if ((value ?? "").Equals("DurationDisplay"))
                {
                    value = "Duration";
                }
                SetProperty(ref _groupName, value ?? "");
            }
        }

        private ObservableCollection<Telerik.XamarinForms.DataControls.ListView.GroupDescriptorBase> _groupDescriptors;
        private ObservableCollection<Telerik.XamarinForms.DataControls.ListView.FilterDescriptorBase> _filterDescriptors;
        private ObservableCollection<Telerik.XamarinForms.DataControls.ListView.SortDescriptorBase> _sortDescriptors;
        private string _groupName;

        protected readonly Interfaces.DataStores.IJobDataStore JobDataStore;
        protected readonly Interfaces.DataStores.IJobItemDataStore JobItemDataStore;
        protected Interfaces.ILocationUpdater LocationService;
        protected Interfaces.ISyncService SyncService;
        protected Interfaces.DataStores.IConfigurationDataStore ConfigurationDataStore;
        protected readonly Foundation.IAlviLinSettings Settings;
        protected readonly Interfaces.AFileService FileService;
        protected readonly Interfaces.IPlatformFilePath Platform;
        /// <summary>
        /// The starting map position, used until UpdateCurrentLocation reads the last known
        /// location.
        /// </summary>
        private Position _currentPosition = new Position(40.7128, 74.006);
        private ICollection<JobLocationModel> _jobLocations = new List<JobLocationModel>();
        private string _jobDetailHeader = "Jobs";

        protected string GlobalAttributeKey;
        /// <summary>
        /// This flag is static, so a commit running in any instance of this view model blocks
        /// commits from every other instance.
        /// </summary>
        private static bool _isCommitingChanges = false;
        /// <summary>
        /// Records the last collapse-all or expand-all. Tapping a single group header does not
        /// change it.
        /// </summary>
        private bool _isExpanded = true;

        /// <summary>
        /// Beyond storing its dependencies, the constructor sets the static
        /// CustomMap.GoogleMapDirectionsApiUrl, which applies to every CustomMap, and builds the
        /// commands that the page binds to.
        /// </summary>
        public JobsListPageViewModel
        (
            INavigationService navigationService,
            Interfaces.IAuthenticationService authenticationService,
            IPageDialogService pageDialogService,
            Interfaces.DataStores.IJobDataStore jobDataStore,
            IAlviLinLoggingService logger,
            Interfaces.ISyncService syncService,
            Interfaces.ILocationService locationService,
            Interfaces.IPlatformFilePath platform,
            Interfaces.AFileService fileService,
            Foundation.IAlviLinSettings settings,
            Interfaces.DataStores.IConfigurationDataStore configurationDataStore,
            Interfaces.DataStores.IJobItemDataStore jobItemDataStore,
            Interfaces.INotification notifier) : base(navigationService, authenticationService, pageDialogService, logger, notifier)
        {
            SetTitle("My Jobs");
            JobDataStore = jobDataStore;
            // The location updater comes from the service's GetLocationService call rather than
            // from the injected object itself.
            LocationService = locationService.GetLocationService();
            SyncService = syncService;
            Settings = settings;
            CustomMap.GoogleMapDirectionsApiUrl = settings.GoogleMapDirectionsApiUrl;
            ConfigurationDataStore = configurationDataStore;
            FileService = fileService;
            Platform = platform;
            JobItemDataStore = jobItemDataStore;

            ShowHideMapCommand = new Command<object>(OnShowHideMapClicked);
            SplitViewsCommand = new Command<object>(OnSplitViewsCommand);
            GroupByCommand = new Command(OnGroupByClicked);
            SortByCommand = new Command(OnSortByClicked);
            OnCollapseExpandCommand = new Command<object>(OnCollapseExpandGroup);
            GroupHeaderTappedCommand = new Command<object>(OnGroupHeaderTapped);

            ShowHideMapIcon = PinIcon;
            MapButtonEnabled = true;
        }

        /// <summary>
        /// The apply and delete calls in CommitTemporaryChanges pass this status through.
        /// </summary>
        public override bool IsSyncRunning()
        {
            return SyncService.GetRunStatus();
        }

        /// <summary>
        /// Failures are logged and swallowed, so a failed update check never stops the job load
        /// that follows it.
        /// </summary>
        private async Task CheckSyncChanges()
        {
            try
            {
                var result = await JobDataStore.CheckJobUpdates(AuthenticationService.CurrentUser);
                Logger.TrackEvent("CheckJobUpdates", result);
            }
            catch (Exception ex)
            {
                Logger.Error($"{ex}");
            }
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Messages are subscribed only for a signed-in user, also on a second navigation while
            // a load is running, since OnNavigatedFrom dropped them.
            if (AuthenticationService.CurrentUser != null)
            {
                MessagingCenter.Subscribe<object, string>(this, "ViewJobDetails", OpenJobDetails);
                MessagingCenter.Subscribe<object>(this, "JobListUpdated", JobListUpdated);
                MessagingCenter.Subscribe<object>(this, "DisplayViewUpdated", OnDisplayViewUpdated);
            }

            // A second navigation while a load is running loads nothing. IsBusy also blocks job
            // selection and the map toggle.
            if (IsBusy)
            {
                return;
            }

            // IsBusy is cleared only in the continuation's finally block. The job-update work is
            // posted to the main thread, so that finally block can run before the posted work
            // does.
            IsBusy = true;
            base.OnNavigatedTo(parameters);

            // The continuation runs whether or not InitializePage succeeded; InitializePage logs
            // its own errors. It runs off the UI thread, so changes to the collections are posted
            // to the main thread.
            InitializePage(parameters).ContinueWith(_ =>
            {
                try
                {
                    var jobId = parameters.GetValue<string>("jobId");
                    var status = parameters.GetValue<string>("status");
                    var userId = parameters.GetValue<string>("userId");
                    if (jobId != null)
                    {
                        // The current descriptors are copied first. After a successful update they
                        // are cleared and added back, so the descriptor collections raise change
                        // notifications again with the same filters and sort order.
                        var oldFilters = FilterDescriptors.Select(a => a).ToList();
                        var oldSortOrder = SortDescriptors.Select(a => a).ToList();
                        Logger.Debug("JobDetailsUpdated(this) called");
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            if (JobDetailsUpdated(jobId, status, userId))
                            {
                                FilterDescriptors.Clear();
                                SortDescriptors.Clear();
                                if (oldSortOrder.Any())
                                {
                                    foreach (var item in oldSortOrder)
                                    {
                                        SortDescriptors.Add(item);
                                    }
                                }
                                if (oldFilters.Any())
                                {
                                    foreach (var item in oldFilters)
                                    {
                                        FilterDescriptors.Add(item);
                                    }
                                }
                                // While the map is showing, the text filter is rebuilt from the
                                // stored FilterValue, and the pins are re-synced after it.
                                if (IsDisplayMap)
                                {
                                    RefreshGridFilter(null, JobListView);
                                }
                            }
                        });
                        Logger.Debug("JobDetailsUpdated(this) done");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error($"JobDetailsUpdated Failed : {ex}");
                }
                finally
                {
                    IsBusy = false;
                }
            });

            // Without a signed-in user the app goes to the login page.
            if (AuthenticationService.CurrentUser != null)
            {
                MessagingCenter.Send<object, Foundation.NavigationIndexes>(this, "SelectMenuIndex", Foundation.NavigationIndexes.Jobs);
                MessagingCenter.Send<object>(this, "UserChanged");
            }
            else
            {
                DoNavigate("LoginPage");
            }
        }


        /// <summary>
        /// The first load, when the list is empty, clears the cache, checks for updates, loads
        /// every job and passes each job ID to AddOrRemoveAssignedJobId with false. A later
        /// navigation reloads only when sync is idle and the sync service reports job updates, and
        /// then resets that report with CheckJobUpdates(false). In both cases, pending sync results
        /// are committed when sync is idle.
        /// </summary>
        private async Task InitializePage(INavigationParameters parameters)
        {
            try
            {
                // The row count decides between a full first load and the lighter refresh path.
                if (JobGridDataSource.Count == 0)
                {
                    Foundation.CacheManager.ClearCache();
                    await CheckSyncChanges();
                    await LoadAllJobs();
                    foreach (var item in JobGridDataSource)
                    {
                        Foundation.CacheManager.AddOrRemoveAssignedJobId(item.Job.Id, false);
                    }
                }
                else
                {
                    // JobListUpdated is async void and is not awaited here, so the reset of the
                    // update report can run before the reload finishes.
                    if (!SyncService.GetRunStatus() && SyncService.CheckJobUpdates())
                    {
                        Logger.Debug("JobListUpdated(this) Called");
                        JobListUpdated(this);
                        SyncService.CheckJobUpdates(false);
                        Logger.Debug("JobListUpdated(this) Done");
                    }
                }
                // Committing is skipped while a sync runs, and the sync status is read again here
                // after the load.
                if (!SyncService.GetRunStatus())
                {
                    await CommitTemporaryChanges();
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"LoadAllJobs Failed : {ex}");
            }
        }

        /// <summary>
        /// Handler for "DisplayViewUpdated": reapplies the grouping and sorting stored in Settings.
        /// </summary>
        private void OnDisplayViewUpdated(object obj)
        {
            InitGrouping();
        }

        /// <summary>
        /// Guarded by the static flag: a call made while a commit is running only shows a toast.
        /// Otherwise it applies, in this order, processed task items, notes, history deletions and
        /// sync-queue deletions, skipping any that are empty. An exception propagates to the
        /// caller, and the finally block always resets the flag.
        /// </summary>
        private async Task CommitTemporaryChanges()
        {
            // The two separate checks of the flag mean a busy call shows the toast and then skips
            // the commit block.
            if (_isCommitingChanges)
            {
                Notifier.ToastMessage("Busy updating job information.");
            }

            if (!_isCommitingChanges)
            {
                try
                {
                    _isCommitingChanges = true;
                    Logger.Debug("CommitTemporaryChanges() called");

                    // The sync-running status is read again for each step, so a sync that starts
                    // partway through is reported to the later data store calls.
                    var changes = await SyncService.GetProcessedTaskItems();
                    if (changes.Any())
                    {
                        await JobItemDataStore.ApplyTaskItemChanges(changes, IsSyncRunning());
                    }

                    var notes = await SyncService.GetProcessedNotes();
                    if (notes.Any())
                    {
                        await JobItemDataStore.ApplyNoteChanges(notes, IsSyncRunning());
                    }

                    var history = await SyncService.GetProcessedJobHistory();
                    if (history.Any())
                    {
                        await JobItemDataStore.DeleteHistory(history, IsSyncRunning());
                    }

                    var queues = await SyncService.GetProcessedQueues();
                    if (queues.Any())
                    {
                        await JobItemDataStore.DeleteSyncQueues(queues, IsSyncRunning());
                    }

                    Logger.Debug("CommitTemporaryChanges() done");
                }
                finally
                {
                    _isCommitingChanges = false;
                }
            }
        }

        /// <summary>
        /// This is a MessagingCenter handler, so nobody awaits it: a failure is logged here. IsBusy
        /// stays true for the whole reload, and pins are rebuilt only when the map is showing.
        /// </summary>
        private async void JobListUpdated(object sender)
        {
            IsBusy = true;
            try
            {
                await Task.Delay(50);
                await CheckSyncChanges();
                await LoadAllJobs();
                if (IsDisplayMap)
                {
                    // The pins are rebuilt from the reloaded rows and then filtered with
                    // resetLocation set to false, so the map camera stays where the user left it.
                    await ShowLocations();

                    if (JobListView != null)
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            ShowHideMarkers(JobListView, false);
                        });
                    }
                }
                // Each job ID is passed to the cache with false after every reload, as
                // InitializePage does on the first load.
                foreach (var item in JobGridDataSource)
                {
                    Foundation.CacheManager.AddOrRemoveAssignedJobId(item.Job.Id, false);
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"JobListUpdated Failed : {ex}");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Any failure while reading the location is swallowed, so the previous CurrentPosition and
        /// map location stay in place.
        /// </summary>
        private void UpdateCurrentLocation()
        {
            if (MainMap == null)
            {
                return;
            }

            try
            {
                CurrentPosition = LocationService.GetLastKnownLocation();
                MainMap.CurrentLocation = CurrentPosition;
                Logger.Debug($"CURRENT LOCATION IN MAP = Lat:{CurrentPosition.Latitude}, Lng:{CurrentPosition.Longitude}");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Dropping the subscriptions here means messages sent while another page is shown are not
        /// handled. OnNavigatedTo subscribes again when the user returns.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            MessagingCenter.Unsubscribe<object, string>(this, "ViewJobDetails");
            MessagingCenter.Unsubscribe<object>(this, "JobListUpdated");
            MessagingCenter.Unsubscribe<object>(this, "DisplayViewUpdated");
            base.OnNavigatedFrom(parameters);
        }

        /// <summary>
        /// Refills the attribute list, then loads the grid. IsLocationLoaded is true only during
        /// InitMainGrid and ends as false, so the next map display rebuilds its pins.
        /// </summary>
        private async Task LoadAllJobs()
        {
            GlobalAttributes.Clear();
            var attributes = await ConfigurationDataStore.GetGlobalAttributes().ConfigureAwait(true);
            if (attributes.Any())
            {
                foreach (var item in attributes)
                {
                    GlobalAttributes.Add(item);
                }
            }

            // ConfigureAwait(true) above resumes on the captured context, so the collection
            // updates in InitMainGrid start from that context.
            IsLocationLoaded = true;
            await InitMainGrid();
            IsLocationLoaded = false;
        }

        /// <summary>
        /// The finalizer calls the public Dispose, so the unsubscribe and cleanup steps can run a
        /// second time after an explicit Dispose.
        /// </summary>
        ~JobsListPageViewModel()
        {
            Dispose();
        }
        public void Dispose()
        {
            try
            {
                MessagingCenter.Unsubscribe<object, string>(this, "ViewJobDetails");
                MessagingCenter.Unsubscribe<object>(this, "JobListUpdated");
                MessagingCenter.Unsubscribe<object>(this, "DisplayViewUpdated");
                JobGridDataSource.Clear();
                MainMap?.RemovePins(null);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Returns true only when the job is still assigned to the current user and the status
        /// changed to a known work-cycle status. A row that is missing, a status that is unchanged
        /// or empty, or a status ID that is unknown returns false and changes nothing. A different
        /// userId, where null counts as "", removes the row and its pin and returns false. A status
        /// that is not numeric makes long.Parse throw, and that exception reaches the caller.
        /// </summary>
        private bool JobDetailsUpdated(string jobId, string status, string userId)
        {
            var jobs = JobGridDataSource?.Where(t => t.Id == jobId).Select(a => a).ToList();
            if (jobs.Any())
            {
                var job = JobGridDataSource.FirstOrDefault(t => t.Id == jobId);
                if (job == null)
                {
                    return false;
                }
                // The comparison is ordinal against the current user's Id. For example, a userId
                // that differs from the current user removes the row, sets the header to the
                // remaining count and passes true to the assigned-job cache.
                if (!(userId ?? "").Equals(AuthenticationService.CurrentUser.Id))
                {
                    JobGridDataSource.Remove(job);
                    JobDetailsHeader = $"{JobGridDataSource.Count} Jobs";

                    Logger.TrackEvent("Job Assignee Changed", AuthenticationService?.CurrentUser?.UserName);
                    var customPin = MainMap?.CustomPins.ToArray()?.FirstOrDefault(a => a.JobId == jobId);
                    if (customPin != null)
                    {
                        MainMap.CustomPins.Remove(customPin);
                    }
                    //Update Assigned Job Cache
                    Foundation.CacheManager.AddOrRemoveAssignedJobId(job.Job.Id, true);
                    return false;
                }

                // A status equal to the row's current one is treated as no change, which also
                // makes the final return value false.
                if (status == job.CurrentStatusId) status = "";

                if (!string.IsNullOrEmpty(status))
                {
                    // For example, row status "3" with a parameter of "5": when work-cycle status
                    // 5 exists, the row is updated to it and the method returns true.
                    var workCycleStatus = Foundation.CacheManager.WorkCycleStatuses.FirstOrDefault(a => a.Id == long.Parse(status));
                    if (workCycleStatus == null)
                    {
                        return false;
                    }
                    // The row is removed and added back rather than edited in place, so it moves
                    // to the end of the collection. model is the same object as job, because both
                    // come from the same collection.
                    JobGridDataSource.Remove(job);

                    var model = jobs.FirstOrDefault();
                    if (model != null)
                    {
                        model.CurrentStatus = workCycleStatus.Name ?? "";
                        model.CurrentStatusId = $"{workCycleStatus.Id}";
                        model.MarkerColor = $"#{workCycleStatus.MarkerColor}";
                        JobGridDataSource.Add(model);

                        // Pins are taken from a snapshot, so the collection can be changed inside
                        // the loop. Each pin for this job is removed, recoloured, relabelled with
                        // title, number, description and status, and added again.
                        var customPins = MainMap?.CustomPins.ToArray();
                        if (customPins != null && customPins.Any())
                        {
                            foreach (var item in customPins)
                            {
                                if (item.JobId == jobId)
                                {
                                    MainMap.CustomPins.Remove(item);
                                    item.Color = model.MarkerColor;
                                    item.Pin.Label = $"{item.Title}\n\n{model.Number} - {model.Description}\n{model.CurrentStatus}";
                                    MainMap.CustomPins.Add(item);
                                }
                            }
                        }
                        // Clears the list's selection after the row has been replaced.
                        JobListView.SelectedItem = null;
                    }
                    Logger.TrackEvent("Job Status Changed", AuthenticationService?.CurrentUser?.UserName);
                }
            }
            else
            {
                return false;
            }

            // By this point, status is non-empty only when the status-change path above completed.
            return !string.IsNullOrEmpty(status);
        }

        private void SetupTitle()
        {
            MapButtonEnabled = !IsLandscape;
        }

        /// <summary>
        /// An empty id does nothing. IsBusy is set before the short delay and navigation, which
        /// blocks selection and the map toggle until it is cleared in finally. The id is passed in
        /// the navigation query string, and navigation failures are logged, not rethrown.
        /// </summary>
        public async Task OpenJobDetails(string jobId)
        {
            if (!string.IsNullOrEmpty(jobId))
            {
                IsBusy = true;
                await Task.Delay(40);
                var passValue = "JobDetailMainPage?jobId=" + jobId;
                Logger.Debug($"Navigating to Job Details for " + jobId + " ... " + passValue);

                try
                {
                    await NavigationService.NavigateAsync(passValue, null, false, false);
                }
                catch (Exception ex)
                {
                    Logger.Error($"NavigationService.NavigateAsync Failed {ex}");
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// MessagingCenter handler for "ViewJobDetails". It does nothing while busy, and its
        /// continuation clears IsBusy again after the awaited call has already done so.
        /// </summary>
        public void OpenJobDetails(object sender, string jobId)
        {
            if (!IsBusy)
            {
                OpenJobDetails(jobId).ContinueWith(x =>
                {
                    IsBusy = false;
                });
            }
        }

        /// <summary>
        /// Merges the current user's jobs into the rows and sets the header, for example "12 Jobs".
        /// A failure is logged and keeps the previous rows. The load event is tracked in either
        /// case.
        /// </summary>
        private async Task InitMainGrid()
        {
            try
            {
                var allJobs = await JobDataStore.GetJobs(AuthenticationService.CurrentUser);
                ConvertToModels(allJobs);
                JobDetailsHeader = $"{JobGridDataSource.Count} Jobs";
            }
            catch (Exception ex)
            {
                Logger.Error($"InitMainGrid Failed : {ex}");
            }

            Logger.TrackEvent("Job List Loaded", AuthenticationService?.CurrentUser?.UserName);
        }

        /// <summary>
        /// Merges by Job.Id. Rows whose ID is no longer returned are removed, rows with a different
        /// ModifiedTime are rebuilt, and new jobs are added; unchanged rows are kept as they are.
        /// For example, a list holding A and B, with a store returning a changed A and a new C,
        /// rebuilds A, adds C and removes B. An empty store result clears every row.
        /// </summary>
        private void ConvertToModels(ICollection<Job> allJobs)
        {
            if (allJobs.Any())
            {
                var assignedIds = allJobs.Select(a => a.Id).ToList();
                var toBeRemovedIds = JobGridDataSource.Where(a => !assignedIds.Contains(a.Job.Id)).ToList();
                foreach (var job in allJobs)
                {
                    var current = JobGridDataSource.FirstOrDefault(a => a.Job.Id == job.Id);
                    // A rebuilt row is added at the end; the order users see comes from the sort
                    // descriptors.
                    if (current != null && current.Job.ModifiedTime != job.ModifiedTime) // Refresh Needed
                    {
                        JobGridDataSource.Remove(current);
                        JobGridDataSource.Add(MapJobToModel(job));
                    }
                    else if (current == null)
                    {
                        JobGridDataSource.Add(MapJobToModel(job));
                    }
                }

                // Removals happen after the additions, using the list computed before the loop.
                foreach (var item in toBeRemovedIds)
                {
                    JobGridDataSource.Remove(item);
                }
            }
            else
            {
                JobGridDataSource.Clear();
            }
        }

        /// <summary>
        /// When a job has no current status, the marker colour falls back to the fixed default.
        /// Duration is set only when both planned times exist. For example, a span of one day, two
        /// hours and thirty minutes gives DurationDisplay "1d 2h 30m", while Duration holds the
        /// ticks that the "Duration" sort uses.
        /// </summary>
        private JobModel MapJobToModel(Job job)
        {
            var result = new JobModel
            {
                Id = job.Id.ToString(),
                TargetDate = DateValueConverter.ConvertToLocalDate(job.PlannedFrom),
                Workflow = job.Workflow?.Name ?? "",
                Description = job.Description,
                MarkerColor = "#" + (job.CurrentStatus?.MarkerColor ?? "f4af03"),
                Number = job.Number,
                Organisation = job.Workstream?.WorkstreamOrganisation?.Name ?? "",
                Workstream = job.Workstream?.WorkstreamName ?? "",
                Job = job,
                AssignedUserId = job.AssignedUserId,
                AssignedUser = job.AssignedUser?.UserName,
                CurrentStatusId = $"{job.CurrentStatusId}",
                CurrentStatus = job.CurrentStatus?.Name ?? "",
                ScheduleFromDate = job.ScheduleFrom?.ToLocalTime().Date,
                ScheduleToDate = job.ScheduleTo?.ToLocalTime().Date

            };

            // Jobs without both planned times keep the default Duration and DurationDisplay;
            // grouping by duration collects these jobs under whatever that default displays.
            if (job.PlannedFrom != null && job.PlannedTo != null)
            {
                TimeSpan duration = job.PlannedTo.Value - job.PlannedFrom.Value;
                result.Duration = duration.Ticks;
                result.DurationDisplay = $"{duration.Days}d {duration.Hours}h {duration.Minutes}m";
            }

            HandleJobAttributes(job);
            return result;
        }

        /// <summary>
        /// Rewrites the job's attributes in place. Null values become "". Values of type "Date"
        /// that parse are treated as UTC, converted to local time and written as yyyy-MM-dd. Values
        /// that fail to parse, which TryParseDate reports as DateTime.MinValue, keep their text.
        /// </summary>
        private void HandleJobAttributes(Job job)
        {
            if (job.JobAttributes != null)
            {
                foreach (var attribute in job.JobAttributes)
                {
                    if (attribute.Value == null)
                    {
                        attribute.Value = "";
                    }
                    if ((attribute.Type ?? "").Equals("Date"))
                    {
                        var dateValue = DateValueConverter.TryParseDate(attribute.Value);
                        if (dateValue != DateTime.MinValue)
                        {
                            // SpecifyKind marks the parsed value as UTC, so ConvertTime shifts it
                            // to the device's local time zone rather than treating it as local
                            // already.
                            dateValue = TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(dateValue, DateTimeKind.Utc), TimeZoneInfo.Local);
                            attribute.Value = string.Format("{0:yyyy-MM-dd}", dateValue);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Clears every pin, then adds one pin per job location and asks the map to refresh its
        /// markers. Any exception is swallowed, so the pins added before the failure stay on the
        /// map.
        /// </summary>
        private async Task ShowLocations()
        {
            if (MainMap == null)
            {
                return;
            }
            MainMap.RemovePins(null);
            try
            {
                // Looping over a copy keeps the loop valid if the rows change while the awaited
                // AddLocation calls are running.
                foreach (var job in JobGridDataSource.ToList())
                {
                    if (job.Job?.JobLocations != null)
                    {
                        //Update Locations
                        var jobLocations = job.Job?.JobLocations;
                        foreach (var jobLocation in jobLocations)
                        {
                            await MainMap.AddLocation(new JobLocationModel(jobLocation, job));
                        }
                    }
                }
                MainMap?.RefreshMarkers?.Invoke();
                Logger.TrackEvent("Job Location Loaded", AuthenticationService?.CurrentUser?.UserName);
            }
            catch
            {
            }
        }

        /// <summary>
        /// After a group header tap expands or collapses that group, the pins are re-synced. A
        /// sender that is not a RadListView is ignored.
        /// </summary>
        public void OnGroupHeaderTapped(object sender)
        {
            if (sender is Telerik.XamarinForms.DataControls.RadListView listView)
            {
                ShowHideMarkers(listView);
            }
        }

        /// <summary>
        /// The menu lists the fixed fields followed by the global attribute names in alphabetical
        /// order. GlobalAttributeKey is reset before the dialog. Cancel or an empty choice leaves
        /// the grouping unchanged, and any other choice regroups and then asks for a sort order.
        /// </summary>
        private async void OnGroupByClicked(object sender)
        {
            List<string> items = new List<string>()
            {
                "Target Date", "Current Status", "Number", "Workstream", "Organisation", "Duration"
            };

            foreach (var item in GlobalAttributes.OrderBy(a => a.Name))
            {
                items.Add(item.Name);
            }

            // ResetGrouping sets this key again only when the choice is an attribute name.
            GlobalAttributeKey = "";
            var action = await PageDialogService.DisplayActionSheetAsync("GROUP JOBS BY:", "Cancel", null, items.ToArray());
            if (!string.IsNullOrEmpty(action) && action != "Cancel")
            {
                ResetGrouping(action, SortOrder.Ascending, true);
            }
        }

        /// <summary>
        /// Accepts both menu labels and the stored property names from Settings, so InitGrouping
        /// can replay a saved choice. Any unknown name is treated as a global attribute and grouped
        /// with GlobalAttributeKeyExtractor. An attribute named like a fixed field, such as
        /// "Number", groups by that property instead.
        /// </summary>
        private async void ResetGrouping(string groupby, SortOrder sortOrder, bool fromSelect = false)
        {
            bool extractFromAttributes = false;
            GroupDescriptorBase groupDescriptor = new PropertyGroupDescriptor() { PropertyName = "TargetDateDisplay", SortOrder = SortOrder.Ascending };

            // Target Date is the only fixed field whose default order is descending, matching the
            // default grouping in InitGrouping.
            if (groupby.Equals("Duration") || groupby.Equals("DurationDisplay"))
            {
                ((PropertyGroupDescriptor)groupDescriptor).PropertyName = "DurationDisplay";
            }
            else if (groupby.Equals("Target Date") || groupby.Equals("TargetDateDisplay"))
            {
                ((PropertyGroupDescriptor)groupDescriptor).PropertyName = "TargetDateDisplay";
                groupDescriptor.SortOrder = SortOrder.Descending;
            }
            else if (groupby.Equals("Current Status") || groupby.Equals("CurrentStatus"))
            {
                ((PropertyGroupDescriptor)groupDescriptor).PropertyName = "CurrentStatus";
            }
            else if (groupby.Equals("Number") || groupby.Equals("Workstream") || groupby.Equals("Organisation"))
            {
                ((PropertyGroupDescriptor)groupDescriptor).PropertyName = groupby;
            }
            else
            {
                extractFromAttributes = true;
                GlobalAttributeKey = groupby;

                groupDescriptor = new DelegateGroupDescriptor()
                {
                    KeyExtractor = new Func<object, object>(GlobalAttributeKeyExtractor)
                };
            }

            // A choice from the menu shows the sort-order dialog with the descriptor's default as
            // a fallback. A replayed setting uses the order passed in without a dialog.
            if (fromSelect)
            {
                var result = await SetSortOrder(groupDescriptor.SortOrder);
                groupDescriptor.SortOrder = result;
            }
            else
            {
                groupDescriptor.SortOrder = sortOrder;
            }

            // The choice is stored as "PropertyName#Order" or "AttributeName#Order". For example,
            // "Current Status" with Descending stores "CurrentStatus#Descending" and sets
            // GroupName to "Current Status".
            GroupDescriptors.Clear();


            if (!extractFromAttributes)
            {
                GroupDescriptors.Add(groupDescriptor as PropertyGroupDescriptor);
                Settings.JobGroup = $"{(groupDescriptor as PropertyGroupDescriptor).PropertyName}#{groupDescriptor.SortOrder}";
                GroupName = (groupDescriptor as PropertyGroupDescriptor).PropertyName ?? "";
            }
            else
            {
                GroupDescriptors.Add(groupDescriptor as DelegateGroupDescriptor);
                Settings.JobGroup = $"{GlobalAttributeKey}#{groupDescriptor.SortOrder}";

                GroupName = GlobalAttributeKey ?? "";
            }

            Logger.TrackEvent($"Job Grouping Applied : {groupby} : {groupDescriptor.SortOrder}", AuthenticationService?.CurrentUser?.UserName);
        }

        /// <summary>
        /// Groups a row by the value of the attribute named GlobalAttributeKey. An empty or null
        /// value groups under "[Empty]". A missing attribute, or an argument that is not a
        /// JobModel, groups under "[Attribute Not Found]".
        /// </summary>
        private object GlobalAttributeKeyExtractor(object arg)
        {
            const string key = "[Empty]";
            var value = arg as JobModel;
            var val = value?.Job.JobAttributes?.FirstOrDefault(a => a.Name == GlobalAttributeKey);
            if (val != null)
            {
                var result = val.Value;
                if (string.IsNullOrEmpty(result))
                {
                    result = key;
                }
                return result ?? "";
            }
            return "[Attribute Not Found]";
        }

        /// <summary>
        /// The last search text. RefreshGridFilter reuses it when it is called with null.
        /// </summary>
        public string FilterValue { get; set; }


        /// <summary>
        /// The dialog has no cancel button. Dismissing it, or returning any other text, keeps
        /// currentSortOrder.
        /// </summary>
        private async Task<SortOrder> SetSortOrder(SortOrder currentSortOrder)
        {
            var action = await PageDialogService.DisplayActionSheetAsync("SORT ORDER", null, null, "Ascending", "Descending");

            if (action != null)
            {
                switch (action)
                {
                    case "Ascending": return SortOrder.Ascending;

                    case "Descending": return SortOrder.Descending;
                }
            }
            return currentSortOrder;
        }

        /// <summary>
        /// Menu labels are mapped to model properties, and Target Date defaults to descending
        /// before the order dialog. The single sort descriptor is replaced, and the choice is
        /// stored as "Property#Order", for example "TargetDateDisplay#Descending".
        /// </summary>
        private async void OnSortByClicked(object sender)
        {
            var action = await PageDialogService.DisplayActionSheetAsync("SORT JOBS BY:", "Cancel", null, "Description", "Target Date", "Current Status", "Number",
                "Workstream", "Organisation", "Duration");

            if (action != null && action != "Cancel")
            {
                PropertySortDescriptor sortDescriptor = new PropertySortDescriptor() { PropertyName = "Number", SortOrder = SortOrder.Ascending };
                switch (action)
                {
                    case "Duration": sortDescriptor.PropertyName = "Duration"; break;
                    case "Target Date": sortDescriptor.PropertyName = "TargetDateDisplay"; sortDescriptor.SortOrder = SortOrder.Descending; break;
                    case "Current Status": sortDescriptor.PropertyName = "CurrentStatus"; break;
                    // Description, Number, Workstream and Organisation are used directly as
                    // property names.
                    default:
                        sortDescriptor.PropertyName = action; break;
                }

                var result = await SetSortOrder(sortDescriptor.SortOrder);

                sortDescriptor.SortOrder = result;

                SortDescriptors.Clear();
                SortDescriptors.Add(sortDescriptor);

                Settings.JobSort = $"{sortDescriptor.PropertyName}#{sortDescriptor.SortOrder}";

                Logger.TrackEvent($"Job Sorting Applied {action} : {sortDescriptor.SortOrder}", AuthenticationService?.CurrentUser?.UserName);
            }
        }

        /// <summary>
        /// Splits the screen in half and shows both panes. Setting IsDisplayJobs to true can re-run
        /// the region filter. Pins are loaded once, on the main thread. When they are already
        /// loaded, only the markers are re-synced.
        /// </summary>
        private void OnSplitViewsCommand(object target)
        {
            ColumnWidth1 = ScreenWidth / 2;
            IsDisplayMap = true;
            IsDisplayJobs = true;
            ShowHideMapText = "Jobs";

            // Loading is skipped while busy. The posted work clears IsBusy when it finishes,
            // whether or not the load succeeded.
            if (!IsLocationLoaded && !IsBusy)
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                {
                    UpdateCurrentLocation();
                    try
                    {
                        await ShowLocations();
                        ShowHideMarkers(target as Telerik.XamarinForms.DataControls.RadListView);
                        IsLocationLoaded = true;
                    }
                    catch
                    {
                        IsLocationLoaded = false;
                    }
                    finally
                    {
                        IsBusy = false;
                    }
                });
            }
            // This check runs before the posted load completes, so on the first split only the
            // posted work syncs the markers.
            if (IsLocationLoaded)
            {
                ShowHideMarkers(target as Telerik.XamarinForms.DataControls.RadListView);
            }
            Logger.TrackEvent("Split View Applied", AuthenticationService?.CurrentUser?.UserName);
        }

        /// <summary>
        /// Switches between the list alone and the map alone at full width, and does nothing while
        /// busy. The first time the map is shown, the pins are loaded on the main thread while
        /// IsBusy is held. Afterwards, the first toolbar item's icon and the title follow the final
        /// state: map only gives "Job Locations", both panes give "Jobs &amp; Locations", and the
        /// list only gives "My Jobs".
        /// </summary>
        private void OnShowHideMapClicked(object target)
        {
            if (IsBusy)
            {
                return;
            }

            try
            {
                // The target state is read before both flags are cleared. The pane that ends up
                // shown then changes from false to true, so its setter logic and change
                // notification run.
                var isDisplayMap = !IsDisplayMap;
                IsDisplayMap = false;
                IsDisplayJobs = false;
                if (isDisplayMap)
                {
                    ShowHideMapIcon = JobListIcon;
                    ShowHideMapText = "Jobs";
                    IsDisplayMap = true;
                    IsDisplayJobs = false;
                }
                else
                {
                    ShowHideMapIcon = PinIcon;
                    ShowHideMapText = "Locations";
                    IsDisplayMap = false;
                    IsDisplayJobs = true;
                }

                // After the posted load finishes, IsDisplayJobs is set to false again, because the
                // map is meant to be the only pane in this mode.
                if (IsDisplayMap)
                {
                    if (!IsLocationLoaded && !IsBusy)
                    {
                        IsBusy = true;
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                        {
                            UpdateCurrentLocation();
                            await ShowLocations();
                            ShowHideMarkers(target as Telerik.XamarinForms.DataControls.RadListView);
                            IsBusy = false;
                            IsLocationLoaded = true;
                            IsDisplayJobs = false;
                        });
                    }
                    if (IsLocationLoaded)
                    {
                        ShowHideMarkers(target as Telerik.XamarinForms.DataControls.RadListView);
                    }
                }
                ColumnWidth1 = ScreenWidth;
                Logger.TrackEvent("Show or Hide Map", AuthenticationService?.CurrentUser?.UserName);
            }
            catch (Exception ex)
            {
                Logger.Error($"{ex}");
            }

            // Only the first toolbar item is updated, and only when at least one exists.
            if (ToolbarItems.Any())
            {
                var text = "My Jobs";
                var icon = PinIcon;
                if (!IsDisplayJobs && IsDisplayMap)
                {
                    icon = JobListIcon;
                    text = "Job Locations";
                }
                else if (IsDisplayJobs && IsDisplayMap)
                {
                    text = "Jobs & Locations";
                }

                ToolbarItems[0].IconImageSource = ImageSource.FromFile(icon);
                Title = text;
            }
        }

        /// <summary>
        /// Walks the groups of the list's data view, counts the items in every group and collects
        /// job IDs only from expanded groups, then passes that list to the map to hide all other
        /// pins. For example, 10 rows filtered to 4, with one collapsed group of 1, send 3 IDs and
        /// set the header to "4 Jobs out of 10". When resetLocation is false, the camera is left
        /// where it is.
        /// </summary>
        public void ShowHideMarkers(Telerik.XamarinForms.DataControls.RadListView target, bool resetLocation = true)
        {
            if (MainMap == null || target == null)
            {
                return;
            }

            try
            {
                var filterJobIds = new List<string>();
                // Reads the groups through GetGroups(null) on the list's data view rather than
                // from JobGridDataSource, so filters that hide rows lower the count compared
                // below.
                var groups = target.GetDataView().GetGroups(null);
                var srcCnt = 0;
                if (groups != null)
                {
                    foreach (var item in groups)
                    {
                        srcCnt += item.ChildItems.Count;
                        if (target.GetDataView().GetIsExpanded(item))
                        {
                            foreach (var child in item.ChildItems)
                            {
                                filterJobIds.Add((child as JobModel)?.Id);
                            }
                        }
                    }
                }

                MainMap.HideJobMarkers?.Invoke(filterJobIds);
                // A filtered view re-centres on the current location only when the map has no
                // region filter (true is passed when FilterMarkers is null). An unfiltered view
                // always passes true.
                if (srcCnt < JobGridDataSource.Count)
                {
                    JobDetailsHeader = $"{srcCnt} Jobs out of { JobGridDataSource.Count}";
                    if (resetLocation)
                        MainMap.GoToCurrentLocation?.Invoke(MainMap.FilterMarkers == null);
                }
                else
                {
                    JobDetailsHeader = $"{JobGridDataSource.Count} Jobs";
                    if (resetLocation)
                        MainMap.GoToCurrentLocation?.Invoke(true);
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"ShowHideMarkers Failed : {ex}");
            }
        }

        /// <summary>
        /// A null value keeps the previous search text, and an empty string clears it. The
        /// descriptors are rebuilt: the text filter when there is text, and the region filter when
        /// the map has a region and is not showing. The pins are re-synced on the main thread after
        /// a 100 ms delay; the camera is reset only when some filter applies.
        /// </summary>
        public void RefreshGridFilter(string value, Telerik.XamarinForms.DataControls.RadListView target)
        {
            if (value == null)
            {
                value = FilterValue;
            }
            FilterValue = value;

            FilterDescriptors.Clear();

            if (FilterValue?.Length > 0)
            {
                FilterDescriptors.Add(JobDetailFilter);
                Logger.TrackEvent("Job Search", AuthenticationService?.CurrentUser?.UserName);
            }

            // The region filter is left out while the map is visible, so the list then shows every
            // row that matches the text rather than only those inside the region.
            if (MainMap?.FilterMarkers != null && !IsDisplayMap)
            {
                FilterDescriptors.Add(MapRegionFilter);
                Logger.TrackEvent("Job Map Region Search", AuthenticationService?.CurrentUser?.UserName);
            }

            // ShowHideMarkers reads the list's data view, so the sync is posted to the main thread
            // and delayed until after this call returns.
            if (target != null)
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                {
                    await Task.Delay(100);
                    ShowHideMarkers(target, FilterDescriptors.Any());
                });
            }
        }

        /// <summary>
        /// A job with no locations, or with none that has both coordinates, is excluded. The first
        /// location with both coordinates decides the result: the map's IsMarkerInRange handler
        /// sets InRange, and if there is no handler the job is excluded.
        /// </summary>
        public bool ApplyMapRegionFilter(object item)
        {
            var locations = ((JobModel)item)?.Job?.JobLocations;

            if (locations != null && locations.Any())
            {
                // Only the first location that has both coordinates is checked, because the loop
                // returns on that location.
                foreach (var location in locations.Where(a => a.GPS?.Latitude.HasValue == true && a.GPS?.Longitude.HasValue == true).ToList())
                {
                    if (location.GPS?.Latitude.HasValue == true && location.GPS?.Longitude.HasValue == true)
                    {
                        var inRange = new MarkerInRangeEventArgs
                        {
                            Latitude = location.GPS.Latitude.Value,
                            Longitude = location.GPS.Longitude.Value,
                            InRange = false
                        };
                        MainMap.IsMarkerInRange?.Invoke(inRange);
                        return inRange.InRange;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Text that is null or only whitespace matches every row. Text of one or two characters
        /// matches a job-number prefix or any attribute value containing it. Longer text also
        /// matches a description substring and prefixes of status, workstream, organisation and
        /// target date, ignoring case. For example, "12" matches job 1234, and "plu" matches the
        /// description "Plumbing repair".
        /// </summary>
        public bool ApplyFilter(object item)
        {
            if (FilterValue == null || item == null || FilterValue.Trim().Length == 0)
            {
                return true;
            }

            JobModel jobModel = (JobModel)item;
            // The length is measured on the untrimmed text, so " ab" takes the longer path below.
            if (FilterValue.Length < 3)
            {
                if (jobModel.Number.ToString().StartsWith(FilterValue))
                {
                    return true;
                }
                return IsAttributeFound(jobModel.Job, FilterValue);
            }

            if (jobModel.Number.ToString().StartsWith(FilterValue))
            {
                return true;
            }

            if (jobModel.Description?.ToLower().Contains(FilterValue.ToLower()) == true)
            {
                return true;
            }

            if (jobModel.CurrentStatus.StartsWith(FilterValue, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            if (jobModel.Workstream.StartsWith(FilterValue, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            if (jobModel.Organisation.StartsWith(FilterValue, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            if (jobModel.TargetDateDisplay.StartsWith(FilterValue, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            if (FilterValue.Length > 2)
            {
                return IsAttributeFound(jobModel.Job, FilterValue);
            }

            return false;
        }

        /// <summary>
        /// A case-insensitive substring search over the attribute values that are not null. A job
        /// with no attribute collection returns false.
        /// </summary>
        private bool IsAttributeFound(Job job, string attribute)
        {
            return job.JobAttributes?.Any(a => a.Value != null && a.Value.ToLower().Contains(attribute.ToLower())) == true;
        }

        /// <summary>
        /// Restores the grouping and sorting from Settings on the main thread. Without stored
        /// values, rows are grouped by TargetDateDisplay in descending order and sorted by Number
        /// in ascending order. For example, JobSort "Duration#Descending" sorts by Duration in
        /// descending order.
        /// </summary>
        public void InitGrouping()
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    //Group
                    var groupBy = "TargetDateDisplay";
                    var effectiveSortOrder = SortOrder.Descending;
                    //Sort
                    var sortBy = "Number";
                    var sortOrder = SortOrder.Ascending;

                    // A stored group without '#' leaves the current group descriptors untouched. A
                    // well-formed one is replayed through ResetGrouping without any dialog.
                    if (!string.IsNullOrEmpty(Settings.JobGroup))
                    {
                        var setter = Settings.JobGroup.Split('#');
                        if (setter.Length > 1)
                        {
                            groupBy = setter[0];
                            // Only the exact text "Ascending", after trimming, gives ascending
                            // order; anything else is read as descending.
                            effectiveSortOrder = setter[1].Trim().Equals("Ascending") ? SortOrder.Ascending : SortOrder.Descending;
                            ResetGrouping(groupBy, effectiveSortOrder);
                        }
                    }
                    else
                    {
                        GlobalAttributeKey = "";
                        GroupDescriptors.Clear();
                        GroupDescriptors.Add(new PropertyGroupDescriptor() { PropertyName = groupBy, SortOrder = effectiveSortOrder });
                    }

                    // An empty property name in the stored sort keeps Number, while its order part
                    // is still applied.
                    if (!string.IsNullOrEmpty(Settings.JobSort))
                    {
                        //Sort Setting
                        var setter = Settings.JobSort.Split('#');
                        if (setter.Length > 1)
                        {
                            if (!string.IsNullOrEmpty(setter[0]))
                            {
                                sortBy = setter[0];
                            }
                            sortOrder = setter[1].Trim().Equals("Ascending") ? SortOrder.Ascending : SortOrder.Descending;
                        }
                    }
                    // The sort is always rebuilt, so the descriptor collections hold exactly one
                    // sort after this runs. GroupName receives the stored name, which its setter
                    // turns into a display label.
                    SortDescriptors.Clear();
                    SortDescriptors.Add(new PropertySortDescriptor() { PropertyName = sortBy, SortOrder = sortOrder });
                    GroupName = groupBy;
                }
                catch (Exception ex)
                {
                    Logger.Error($"{ex}");
                }
            });
        }
    }
}
