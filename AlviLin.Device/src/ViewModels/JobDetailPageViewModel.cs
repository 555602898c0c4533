/*
 * Drives a job detail screen. On navigation it loads one job by id and folds locally processed
 * note media and offline-task state into it. It then maps the job into a JobDetailModel that is
 * handed to three child view models, each built with a reference to this instance. Layout switches
 * between a job pane and a task-items pane, with ColumnWidth1 derived from ScreenWidth and
 * orientation. Close requests run through EvaluateBackButton, which backs out one level per call:
 * attachment view, then the task-items view (saving the task offline), then page navigation that
 * reports any status or assignee change. IsBusy guards these steps against re-entry.
 */
using AlviLin.Device.Foundation;
using Plugin.Media.Abstractions;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Unity;
using AlviLin.Device.Interfaces;
using AlviLin.Device.Interfaces.DataStores;
using AlviLin.Device.Interfaces.Logging;
using Microsoft.AspNetCore.Identity;
using AlviLin.DataDomain.Common.Models.Identity;
using AlviLin.DataDomain.Common.Models.JobModels;
using AlviLin.DataDomain.Common.Models;
using AlviLin.Device.Foundation.Controls;
using Xamarin.Forms;
using AlviLin.Device.Models;
using AlviLin.Device.Foundation.Converters;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using System.Runtime.CompilerServices;
using AlviLin.DataDomain.Common.Models.Enums;
using Telerik.XamarinForms.Primitives;
using Plugin.Iconize;
using Prism.Logging;

namespace AlviLin.Device.ViewModels
{    
    public class JobDetailPageViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Screen size is pushed in from outside the class; the orientation setter and
        /// EvaluateBackButton read ScreenWidth to size the first column.
        /// </summary>
        private double _screenWidth;
        private double _screenHeight;
        private double _columnWidth1;
        private JobTaskViewModel _taskViewModel;
        private JobDetailsViewModel _jobDetailsViewModel;
        private JobTaskItemsViewModel _jobTaskItemsViewModel;
        private bool _showAdhocList;
        private bool _showScanner;
        private TabViewItem _selectedTab;
        /// <summary>
        /// Snapshot of the job's status id and assigned user, taken when LoadJobDetails reads the
        /// job; EvaluateBackButton compares them with the live job to decide whether to report
        /// changes to the previous page.
        /// </summary>
        private string _origStatus;
        private string _origUser;

        #endregion

        #region Public Properties       
        /// <summary>
        /// Service references are public so that code holding this view model, including the child
        /// view models given it at construction, can reach them.
        /// </summary>
        public readonly IJobDataStore JobDataStore;
        public readonly IJobItemDataStore JobItemDataStore;
        public readonly ISignService SignatureService;
        public readonly IFileDownloadService DownloadService;
        public readonly IWorkflowDataStore WfDataStore;
        public readonly IAlviLinUserDataStore UserDataStore;
        public readonly ITaskRuleService TaskRuleService;
        public readonly ISyncService SyncService;
        public readonly IAlviLinSettings Settings;
        public readonly AFileService FileService;
        public ICommand CloseCommand { get; set; }
        public BarcodeScanner Scanner { get; set; }
        public virtual double ScreenWidth
        { 
            get => _screenWidth;
            set => SetProperty(ref _screenWidth, value);
        }

        public virtual double ScreenHeight
        { 
            get => _screenHeight;
            set => SetProperty(ref _screenHeight, value);
        }

        /// <summary>
        /// Chooses which panes show and how wide the first column is. In landscape the job pane
        /// always shows: half of ScreenWidth while task items are open, full width otherwise. In
        /// portrait, open task items hide the job pane and the column drops to 0.1; otherwise it
        /// takes full width. For example, a width of 800 gives 400 in landscape with task items
        /// open. Every set, either way, raises HasBackButton with false.
        /// </summary>
        public override bool IsLandscape
        {
            get => base.IsLandscape;
            set
            {
                if (value)
                {
                    base.IsLandscape = true;
                    if (TaskViewModel.IsDisplayTaskItems)
                    {
                        JobDetailsViewModel.IsDisplayJob = true;
                        ColumnWidth1 = ScreenWidth / 2;
                    }
                    else
                    {
                        JobDetailsViewModel.IsDisplayJob = true;
                        ColumnWidth1 = ScreenWidth;
                    }
                }
                else
                {
                    base.IsLandscape = false;
                    if (!TaskViewModel.IsDisplayTaskItems)
                    {
                        JobDetailsViewModel.IsDisplayJob = true;
                        ColumnWidth1 = ScreenWidth;
                    }
                    else
                    {
                        JobDetailsViewModel.IsDisplayJob = false;
                        ColumnWidth1 = 0.1;
                    }
                }

                HasBackButton?.Invoke(this, false);
            }
        }
        /// <summary>
        /// Stores the name upper-cased, so a description of "Pump check" shows as "PUMP CHECK";
        /// null stays null.
        /// </summary>
        public virtual string SelectedJobName
        {
            get => _selectedJobName;
            set => SetProperty(ref _selectedJobName, value?.ToUpper());
        }
        /// <summary>
        /// Takes ScreenWidth, ScreenWidth / 2 or 0.1, depending on orientation and whether task
        /// items are open.
        /// </summary>
        public virtual double ColumnWidth1
        { 
            get => _columnWidth1;
            set => SetProperty(ref _columnWidth1, value);
        }
        public JobTaskViewModel TaskViewModel
        {
            get => _taskViewModel;
            set => SetProperty(ref _taskViewModel, value);
        }
        public JobDetailsViewModel JobDetailsViewModel
        {
            get => _jobDetailsViewModel;
            set => SetProperty(ref _jobDetailsViewModel, value);
        }
        public JobTaskItemsViewModel TaskItemsViewModel
        {
            get => _jobTaskItemsViewModel;
            set => SetProperty(ref _jobTaskItemsViewModel, value);
        }
        public virtual bool ShowAdhocList
        {
            get => _showAdhocList;
            set => SetProperty(ref _showAdhocList, value);
        }
        /// <summary>
        /// Starts as an empty JobDetailModel so bindings have an object before LoadJobDetails
        /// replaces it.
        /// </summary>
        public virtual JobDetailModel JobModel
        {
            get => _jobModel;
            set => SetProperty(ref _jobModel, value);
        }
        public virtual bool ShowScanner
        {
            get => _showScanner;
            set => SetProperty(ref _showScanner, value);
        }
        public TabViewItem SelectedTab
        {
            get => _selectedTab;
            set => SetProperty(ref _selectedTab, value);
        }
        public virtual string OriginalStatus
        {
            get => _origStatus;
            set => SetProperty(ref _origStatus, value);
        }        
        public virtual string OriginalUser
        {
            get => _origUser;
            set => SetProperty(ref _origUser, value);
        }
        public IPlatformFilePath Environment { get; set; }
        /// <summary>
        /// Raised with false on each orientation change and with the drawer flag by DrawerEnabled.
        /// </summary>
        public EventHandler<bool> HasBackButton { get; set; }
        /// <summary>
        /// Receives true when SetToolbarItems is given more than one item, which is the case when
        /// the add-task item sits next to the close item.
        /// </summary>
        public Action<bool> EvaluateAddButton { get; set; }
        /// <summary>
        /// Must be assigned before SetToolbarItems runs, because that method clears it without a
        /// null check.
        /// </summary>
        public IList<ToolbarItem> ToolbarItems { get; set; }
        public ToolbarItem AddTaskToolbarItem { get; set; }
        public ToolbarItem CloseToolbarItem { get; set; }
        public IconButton AddButton { get; set; }
        #endregion
        #region Private Properties
        /// <summary>
        /// Placeholder title shown until LoadJobDetails sets the real job description.
        /// </summary>
        private string _selectedJobName = $"Loading ...";
        private JobDetailModel _jobModel = new JobDetailModel();
        #endregion
        #region Constructors
        #pragma warning disable
        /// <summary>
        /// Stores the services first. Then it builds the three child view models around this
        /// instance, so they share its services and later receive the same JobModel. CloseCommand
        /// is created before any job is mapped, because MapJobToModel copies it into the model.
        /// </summary>
        public JobDetailPageViewModel(
            INavigationService navigationService,
            IAuthenticationService authenticationService,
            IAlviLinSettings settings,
            IPageDialogService pageDialogService,
            IJobDataStore jobDataStore,
            IAlviLinLoggingService logger,
            ISignService signatureService,
            IFileDownloadService downloadService,
            IWorkflowDataStore wfDataStore,
            IJobItemDataStore jobItemDataStore,
            AFileService fileService,
            IAlviLinUserDataStore userDataStore,
            ITaskRuleService taskRuleService,
            ISyncService syncService,
            IPlatformFilePath environment,
            INotification notifier
        ) : base(
            navigationService, 
            authenticationService, 
            pageDialogService,
            logger,
            notifier)
        {
            SetTitle("Job Detail");
            JobDataStore = jobDataStore;
            JobItemDataStore = jobItemDataStore;
            WfDataStore = wfDataStore;
            SignatureService = signatureService;
            DownloadService = downloadService;
            UserDataStore = userDataStore;
            TaskRuleService = taskRuleService;
            SyncService = syncService;
            FileService = fileService;
            Settings = settings;

            TaskViewModel = new JobTaskViewModel(this);
            JobDetailsViewModel = new JobDetailsViewModel(this);
            TaskItemsViewModel = new JobTaskItemsViewModel(this);

            CloseCommand = new Command(OnCloseCommand);

            Environment = environment;
        }
        #pragma warning restore

        /// <summary>
        /// Used to decide whether task timing entries are flushed, and passed to ApplyNoteChanges
        /// when offline note changes are applied.
        /// </summary>
        public override bool IsSyncRunning()
        {
            return SyncService.GetRunStatus();
        }
        #endregion
        #region Methods

        #region Command Actions
        /// <summary>
        /// The IsBusy check drops repeated taps while a close is in progress. EvaluateBackButton
        /// clears IsBusy in its finally block, so the flag is released even when saving fails or an
        /// exception is caught.
        /// </summary>
        public async void OnCloseCommand()
        {
            if (IsBusy) return;
            IsBusy = true;

            await Task.Delay(50);
            await EvaluateBackButton();
        }

        /// <summary>
        /// Backs out one level per call and returns true only when the page itself navigates back.
        /// If an attachment is open, it returns to the items list. If task items are open, it saves
        /// the task offline and then closes the scanner or returns to the job pane. Otherwise it
        /// leaves the page. Exceptions are logged and swallowed, which makes the result false.
        /// </summary>
        public async Task<bool> EvaluateBackButton()
        {
            TaskItemsViewModel.ShowSignBox = false;
            var canGoBack = false;
            try
            {
                // The attachment view sits above the items list, so closing it leaves only the
                // close toolbar item and stays inside the task.
                if (TaskItemsViewModel.ShowAttachment)
                {
                    TaskItemsViewModel.ShowAttachment = false;
                    TaskItemsViewModel.ShowItemsList = true;

                    SetToolbarItems(CloseToolbarItem);
                }
                else
                {
                    // Restores both toolbar items, which also makes EvaluateAddButton receive
                    // true.
                    SetToolbarItems(CloseToolbarItem, AddTaskToolbarItem);

                    if (TaskItemsViewModel.ShowSignBox) TaskItemsViewModel.ShowSignBox = false;

                    if (TaskViewModel.IsDisplayTaskItems)
                    {
                        // Draft tasks and the case with no selected task skip the offline save. A
                        // failed save shows a toast and returns false before the view changes, so
                        // the user stays on the task items.
                        if (TaskViewModel.SelectedTask != null && TaskViewModel.SelectedTask.State != TaskState.Draft)
                        {
                            var saveResult = await JobItemDataStore.SaveTaskOfflineAsync(TaskViewModel.SelectedTask, TaskItemsViewModel.SelectedTaskItems);
                            Logger.TrackEvent(
                                saveResult ? "Save TaskItem Draft" : "Save TaskItem Draft Failed",
                                AuthenticationService?.CurrentUser?.UserName,
                                $"User: {AuthenticationService?.CurrentUser?.UserName}, Key: {TaskViewModel.SelectedTask.TaskKey}, IsSyncing: {IsSyncRunning()}");
                            if (!saveResult)
                            {
                                Notifier.ToastMessage($"Unable to complete action. Please try again.");
                                return false;
                            }
                        }

                        // When the scanner is open, only the scanner is closed and the task items
                        // stay visible. Otherwise the task list is refreshed and the layout
                        // returns to the full-width job pane.
                        if (ShowScanner)
                        {
                            CloseScanner();
                        }
                        else
                        {
                            await TaskItemsViewModel.RefreshTaskList();
                            ColumnWidth1 = ScreenWidth;
                            JobDetailsViewModel.IsDisplayJob = true;
                            TaskViewModel.IsDisplayTaskItems = false;
                        }

                        // Timing for the selected task is logged and flushed only while no sync is
                        // running.
                        if(!IsSyncRunning() && TaskViewModel.SelectedTask != null)
                        {
                            LogTaskTiming(TaskViewModel.SelectedTask.Task, false);
                            this.FlushTimingEntries();
                        }
                    }
                    else
                    {
                        canGoBack = true;
                    }
                }

                // Parameters are added only when the status or assignee differs from the snapshot.
                // For example, original status "3" and current status "5" send jobId, status "5"
                // and the current userId. Unchanged values send an empty parameter set.
                if (canGoBack)
                {
                    var param = new NavigationParameters();
                    if (JobModel?.Job != null)
                    {
                        var newStatus = $"{JobModel.Job.CurrentStatusId}";
                        var newUser = JobModel.Job.AssignedUserId ?? "";
                        // Single '|' evaluates both comparisons with no short-circuit. Both
                        // originals are set only when a job loaded, which this block requires.
                        if (!OriginalStatus.Equals(newStatus) | !OriginalUser.Equals(newUser))
                        {
                            param.Add("jobId", JobModel.Id);
                            param.Add("status", $"{newStatus}");
                            param.Add("userId", $"{newUser}");
                        }
                    }
                    await NavigationService.GoBackAsync(param);                    
                }
            }
            catch (Exception e)
            {
                Logger.Error($"OnCloseCommand Failed : {e}");//Log Only
            }
            finally
            {
                IsBusy = false;
            }
            return canGoBack;
        }

        /// <summary>
        /// Sends the event to telemetry and also writes it to the debug log in the form "method ::
        /// user :: details".
        /// </summary>
        public void TrackEvent(string method, string userName, string details)
        {
            Logger.TrackEvent(method, userName, details);
            Logger.Debug($"{method} :: {userName} :: {details}");
        }
        #endregion
        /// <summary>
        /// Without a "jobId" parameter, it only clears IsBusy and disables the drawer. Otherwise it
        /// loads the job, shows the job pane, and checks that the job is still assigned to the
        /// current user. Load failures are tracked with the method, user and job id and shown as a
        /// toast. The drawer is disabled on every path and re-enabled in OnNavigatedFrom.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            var jobId = parameters.GetValue<string>("jobId");
            if (jobId == null)
            {
                IsBusy = false;
                DrawerEnabled(false);
                return;
            }
            try
            {
                IsBusy = true;

                await LoadJobDetails(jobId);

                // Loading always opens on the job pane with task items closed, whatever view was
                // shown before.
                JobDetailsViewModel.IsDisplayJob = true;
                TaskViewModel.IsDisplayTaskItems = false;

                // Runs after the load because it reads JobModel.Job.Id; when the job is no longer
                // assigned, it closes the page.
                await ValidateAssignedUser();
            }
            catch (Exception e)
            {
                Logger.TrackError(e, new Dictionary<string,string> 
                    {
                        { "Method", nameof(OnNavigatedTo)},
                        { "User", AuthenticationService?.CurrentUser?.UserName ?? ""},
                        { "JobId", jobId },
                    });
                Notifier.ToastMessage($"Unable to load job. Reason: {e}", true);
            }
            finally
            {
			    IsBusy = false;
            }

            DrawerEnabled(false);            
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);

            DrawerEnabled(true);
        }

        /// <summary>
        /// Toggles the swipe gesture on the app's main page and sends the same flag through
        /// HasBackButton. Application.Current.MainPage must be a MasterDetailPage, or the cast
        /// throws.
        /// </summary>
        private void DrawerEnabled(bool enabled)
        {
            ((MasterDetailPage)Application.Current.MainPage).IsGestureEnabled = enabled;
            HasBackButton?.Invoke(this, enabled);
        }

        /// <summary>
        /// Replaces the whole toolbar with the given items in order. A null array only clears the
        /// toolbar and skips EvaluateAddButton. An empty params call passes an empty array, which
        /// clears the toolbar and reports false.
        /// </summary>
        public void SetToolbarItems(params ToolbarItem[] items)
        {
            ToolbarItems.Clear();            
            if(items != null)
            {
                foreach (var item in items)
                    ToolbarItems.Add(item);
                EvaluateAddButton?.Invoke(items.Length > 1);
            }
        }

        /// <summary>
        /// Builds the display model, with the status marker falling back to "#f4af03" when the
        /// status has no color. It also rewrites attributes, contacts and locations of the job
        /// entities in place, so the job keeps the display text afterwards.
        /// </summary>
        private JobDetailModel MapJobToModel(Job job)
        {
            JobDetailModel detailModel = new JobDetailModel
            {
                Id = job.Id.ToString(),
                TargetDate = DateValueConverter.ConvertToLocalDate(job.PlannedFrom),
                ScheduleFromDate = job.ScheduleFrom,
                ScheduleToDate = job.ScheduleTo,
                Workflow = job.Workflow?.Name ?? "",
                CurrentStatus = job.CurrentStatus?.Name ?? "",
                Description = job.Description,
                MarkerColor = $"#{job.CurrentStatus?.MarkerColor ?? "f4af03"}",
                Number = job.Number,
                Organisation = job.Workstream?.WorkstreamOrganisation?.Name ?? "",
                Workstream = job.Workstream?.WorkstreamName ?? "",
                CloseCommand = CloseCommand,
                ShowHideAttachmentCommand = TaskViewModel.ShowHideAttachmentCommand,
                Job = job,
            };

            //Job Attributes
            if (job.JobAttributes.Any())
            {
                // Date-type attributes with a value are converted to local time and reformatted as
                // day-month-year; values the converter returns null for are left as they were.
                foreach (var a in job.JobAttributes.ToList())
                {
                    if (a.Type.Equals("date", StringComparison.OrdinalIgnoreCase)
                        && !string.IsNullOrWhiteSpace(a.Value))
                    {
                        DateTime? dt = DateValueConverter.ConvertToLocalDate(a.Value);
                        if (dt != null)
                            a.Value = $"{dt: dd-MM-yyyy}";
                    }
                    detailModel.JobAttributes.Add(a);
                }
            }

            //Job Contacts
            if (job.JobContacts.Any())
            {
                foreach (var c in job.JobContacts)
                {
                    // For FirstName "Ann", LastName "Lee" and Type "Owner", FullName becomes "ANN
                    // LEE \n(OWNER)", with the type on a second line. Without a type, only the
                    // upper-cased name and a trailing space remain.
                    var type = !string.IsNullOrWhiteSpace(c.Type) ? $"\n({c.Type.ToUpper()})" : "";
                    c.FullName = $"{c.FirstName} {c.LastName} {type}".ToUpper();
                    detailModel.JobContacts.Add(c);
                }
            }

            //Job Locations
            if (job.JobLocations.Any())
            {
                foreach (var l in job.JobLocations)
                {
                    // Suburb is used when not null, otherwise City. For Apartment "4", StreetNo
                    // "12", StreetName "High St", Suburb "Kew", State "VIC", Country "AU" and
                    // PostCode "3101", the description becomes "4, 12 High St, Kew, VIC, AU 3101".
                    // The old description moves into Type, for example "Rear" plus Type "Gate"
                    // gives "Rear(Gate)".
                    string apartment = !string.IsNullOrEmpty(l.Apartment) ? $"{l.Apartment}, " : "";
                    string city = l.Suburb ?? l.City;
                    if(!string.IsNullOrEmpty(city)) { city += ", "; }
                    string type = l.Type;
                    string desc = l.LocationDescription;
                    if (!string.IsNullOrWhiteSpace(type)) { type = $"({type})"; }
                    if (!string.IsNullOrWhiteSpace(desc) || !string.IsNullOrWhiteSpace(type))
                    {
                        type = $"{desc}{type}";
                    }

                    l.Type = type;
                    l.LocationDescription = $"{apartment}{l.StreetNo} {l.StreetName}, {city}{l.State}, {l.Country} {l.PostCode}";
                    detailModel.JobLocations.Add(l);
                }
            }
            //Tasks
            MapJobItemsToTask(detailModel, job.JobItems);

            //Job Assets
            if (job.JobAssets.Any())
            {
                // Runs after the task mapping, because RefreshAssets links assets by searching the
                // model's JobItems.
                RefreshAssets(detailModel, job.JobAssets);
            }

            //Duration
            if (job.PlannedFrom.HasValue)
            {
                if (job.PlannedTo.HasValue)
                {
                    // Needs both planned dates. From 09:00 to 11:30 the next day gives Ticks for
                    // 26.5 hours and the display "1d 2h 30m".
                    var duration = job.PlannedTo.Value - job.PlannedFrom.Value;
                    detailModel.Duration = duration.Ticks;
                    detailModel.DurationDisplay = $"{duration.Days}d {duration.Hours}h {duration.Minutes}m";
                }
            }

            return detailModel;
        }
        /// <summary>
        /// Rebuilds JobAssets as a flat list: each parent asset followed by its direct sub-assets.
        /// The list is cleared first, so null or empty input leaves it empty.
        /// </summary>
        public void RefreshAssets(JobDetailModel jobModel, ICollection<Asset> assets)
        {
            jobModel.JobAssets.Clear();
            var tasks = jobModel.JobItems;
            int seq = 0;
            if (assets == null)
                return;
            else if (!assets.Any())
                return;
            else
            {
                foreach (var asset in assets)
                {
                    //Parent Assets
                    var assetModel = new JobAssetModel(asset);
                    // An asset links to the first task whose AssetId matches; only linked assets
                    // get a task name, a sequence and reformatted date attributes.
                    var task = tasks.FirstOrDefault(a => a.AssetId == asset.Id);
                    if(task != null)
                    {
                        assetModel.TaskLinked = true;
                        assetModel.TaskName = task.Name;
                        // The counter advances only for linked assets, parents and subs alike.
                        // With linked parent A, unlinked sub B and linked sub C, A gets 0 and C
                        // gets 1, while B keeps the model's default.
                        assetModel.Sequence = seq++;
                        foreach (var a in assetModel.Attributes)
                        {
                            if (a.Type.Equals("date", StringComparison.OrdinalIgnoreCase)
                                && !string.IsNullOrWhiteSpace(a.Value))
                            {
                                DateTime? dt = DateValueConverter.ConvertToLocalDate(a.Value);
                                if (dt != null)
                                    a.Value = $"{dt: dd-MM-yyyy}";
                            }
                        }
                    }
                    
                    jobModel.JobAssets.Add(assetModel);

                    //Sub Assets
                    if (asset.SubAssets.Any())
                    {
                        // Only one level of sub-assets is flattened; sub-assets of sub-assets are
                        // not visited.
                        foreach (var subAsset in asset.SubAssets)
                        {
                            var subAssetModel = new JobAssetModel(subAsset);
                            var subAssetTask = tasks.FirstOrDefault(a => a.AssetId == subAsset.Id);
                            if (subAssetTask != null)
                            {
                                subAssetModel.TaskLinked = true;
                                subAssetModel.TaskName = subAssetTask.Name;
                                subAssetModel.Sequence = seq++;
                                foreach (var a in subAssetModel.Attributes)
                                {
                                    if (a.Type.Equals("date", StringComparison.OrdinalIgnoreCase)
                                        && !string.IsNullOrWhiteSpace(a.Value))
                                    {
                                        DateTime? dt = DateValueConverter.ConvertToLocalDate(a.Value);
                                        if (dt != null)
                                            a.Value = $"{dt: dd-MM-yyyy}";
                                    }
                                }
                            }
                            jobModel.JobAssets.Add(subAssetModel);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Turns job items into an ordered, indented task list in jobModel.JobItems. Task sets get
        /// the options command, tasks get the view-items command. Items whose workflow statuses do
        /// not include the job's current status are hidden rather than removed.
        /// </summary>
        public void MapJobItemsToTask(JobDetailModel jobModel, ICollection<JobItem> items)
        {
            ICommand viewTaskItemsCommand = new Command<JobTaskModel>(TaskViewModel.OnViewTaskItem);
            ICommand showTaskActionCommand = new Command<JobTaskModel>(TaskViewModel.ShowTaskSetOptions);

            var sortList = new List<JobItem>();
            // First pass, in stored Sequence then creation order. It attaches the job to each
            // item, keeps task sets and tasks that belong to no set, and replaces Sequence with
            // the workflow item's sequence where one exists. Tasks inside a set are left out here
            // and added under their set below.
            foreach (var i in items.OrderBy(a => a.Sequence).ThenBy(a => a.CreatedTime))
            {
                i.Job = jobModel.Job;
                i.JobId = jobModel.Job?.Id;

                if(i is JobTaskSet)
                {
                    i.Sequence = i.WorkflowItem?.Sequence ?? i.Sequence;
                    sortList.Add(i);
                }
                else if(i is JobTask task)
                {
                    if(task.JobTaskSetId == null)
                    {
                        i.Sequence = i.WorkflowItem?.Sequence ?? i.Sequence;
                        sortList.Add(i);
                    }
                }
            }

            // The counter becomes each model's Sequence. For set A with two tasks followed by task
            // B, A gets 1, its tasks get 2 and 3, and B gets 4.
            int indent = 1;
            foreach (var item in sortList.OrderBy(a => a.Sequence).ThenBy(a => a.CreatedTime))
            {
                if (item is JobTaskSet ts)
                {
                    var tm = new JobTaskModel(ts) { Sequence = indent, ViewTaskItemsCommand = showTaskActionCommand };

                    var currentStatus = $"{jobModel.Job?.CurrentStatusId}";
                    // CurrentStatusId is rendered to a string, so a null id gives "" and skips the
                    // check. A non-empty value must be numeric for long.Parse.
                    if (!string.IsNullOrEmpty(currentStatus) && item.WorkflowItem != null && item.WorkflowItem.WorkflowItemWorkCycleStatuses.Count > 0)
                    {
                        if (item.WorkflowItem.WorkflowItemWorkCycleStatuses.All(a => a.WorkCycleStatusId != long.Parse(currentStatus)))
                        {
                            tm.Visible = false;
                        }
                    }
                    jobModel.JobItems.Add(tm);

                    if (ts.JobTasks != null)
                    {
                        // Child tasks are ordered by their workflow item's sequence, so each task
                        // in a set needs a WorkflowItem.
                        foreach (var t in ts.JobTasks.OrderBy(a => a.WorkflowItem.Sequence).ThenBy(a => a.CreatedTime))
                        {
                            indent++;
                            var y = new JobTaskModel(t) { Sequence = indent, ViewTaskItemsCommand = viewTaskItemsCommand };
                            // A child is hidden when its set is hidden, or when its own non-empty
                            // status list lacks the job's current status.
                            if (!tm.Visible || (!string.IsNullOrEmpty(currentStatus) && t.WorkflowItem.WorkflowItemWorkCycleStatuses.Count > 0 && t.WorkflowItem.WorkflowItemWorkCycleStatuses.All(a => a.WorkCycleStatusId != long.Parse(currentStatus))))
                            {
                                y.Visible = false;
                            }
                            jobModel.JobItems.Add(y);
                        }
                    }
                }
                else
                {
                    var y = new JobTaskModel(item) { Sequence = indent, ViewTaskItemsCommand = viewTaskItemsCommand };
                    var currentStatus = $"{jobModel.Job?.CurrentStatusId}";
                    if (!string.IsNullOrEmpty(currentStatus) && item.WorkflowItem != null && item.WorkflowItem.WorkflowItemWorkCycleStatuses.Count > 0)
                    {
                        if (item.WorkflowItem.WorkflowItemWorkCycleStatuses.All(a => a.WorkCycleStatusId != long.Parse(currentStatus)))
                        {
                            y.Visible = false;
                        }
                    }
                    jobModel.JobItems.Add(y);
                }

                // Advancing once after each top-level item keeps its children's numbers below the
                // next item's number.
                indent++;
            }

        }

        public async Task<AlviLinUser> GetUser(string userId) => await UserDataStore.GetItemAsync(userId);


        /// <summary>
        /// Runs only for a non-null id. CheckItemUpdates runs first, then the job is read from the
        /// local store. Offline note media and offline task state are merged in before mapping. The
        /// attachment state is reset whether or not the job was found.
        /// </summary>
        async Task LoadJobDetails(string jobId)
        {
            if(jobId != null)
            {
                await Task.Delay(50);
                // jobId must be a GUID string; Guid.Parse throws otherwise, and OnNavigatedTo
                // catches and reports that.
                Dictionary<string, string> result = await JobDataStore.CheckItemUpdates(Guid.Parse(jobId));
                Logger.TrackEvent("CheckItemUpdates", result);

                var job = await JobDataStore.GetItemAsync(jobId);
                                  
                if(job != null)
                {
                    //Evaluate status and assigned user
                    OriginalStatus = $"{job.CurrentStatusId}";
                    OriginalUser = job.AssignedUserId ?? "";

                    if (job.JobItems != null)
                    {
                        //OFFLINE
                        var notes = job.JobItems.SelectMany(a => a.Notes).ToList();
                        // Every item's Notes must be non-null for SelectMany. Only processed
                        // temporary note records are fetched, keyed by note id.
                        var temps = await JobItemDataStore.GetTempNotes(notes.Select(a => a.Id).ToList(), AbstractTempModel.Processed);
                        if (temps.Any())
                        {
                            //Update Notes from local temp media
                            var isMediaChanged = await JobItemDataStore.ApplyNoteChanges(temps, IsSyncRunning());
                            if (isMediaChanged)
                            {
                                // After changes are applied, the first attachment of each note
                                // takes the temp record's data as its Url, but only when the temp
                                // record is at least as recent as the attachment.
                                foreach (var note in notes.Where(a => a.Attachments != null && a.Attachments.Any()))
                                {
                                    var media = note.Attachments.First();
                                    if (media != null)
                                    {
                                        var temp = temps.FirstOrDefault(a => a.Id == media.Id);
                                        if (temp != null)
                                        {
                                            if (temp.ModifiedTime >= media.ModifiedTime)
                                                media.Url = temp.Data;
                                        }
                                    }
                                }
                            }
                        }
                        //END

                        if (CacheManager.OfflineTasks.Any())
                        {
                            // Tasks listed in the offline cache are marked ReconnectRequired;
                            // RequireUpgrade is left as it is.
                            var offlineTasks = job.JobItems.OfType<JobTask>().Where(a => CacheManager.OfflineTasks.Contains(a.Id)).ToList();
                            foreach (var task in offlineTasks)
                                if(task.State != TaskState.RequireUpgrade) task.State = TaskState.ReconnectRequired;
                        }
                    }

                    // The same model instance goes to both child view models, so they see the same
                    // data.
                    JobModel = MapJobToModel(job);
                    SelectedJobName = job.Description;
                    TaskViewModel.JobModel = JobModel;
                    JobDetailsViewModel.JobModel = JobModel;
                }

                TaskItemsViewModel.ShowAttachment = false;
                TaskItemsViewModel.ShowItemsList = true;
            }

            Logger.TrackEvent("View Job Details", AuthenticationService?.CurrentUser?.UserName);
        }

        /// <summary>
        /// Control characters are stripped from the scan, so "ABC123\r\n" becomes "ABC123". The
        /// value goes to the task items' target item, and nothing is written when there is no
        /// target or the result is blank.
        /// </summary>
        public void ApplyBarcode()
        {
            if (string.IsNullOrWhiteSpace(Scanner?.Result)) return;

            var result = new string(Scanner?.Result.Where(c => !char.IsControl(c)).ToArray());
            if(TaskItemsViewModel.TargetItem != null)
            {
                TaskItemsViewModel.TargetItem.ItemValue.Value = result;
            }
        }

        public void ClearBarcodeResult()
        {
            if(Scanner != null) Scanner.Result = "";
        }

        /// <summary>
        /// Clears the previous result before showing and starting the scanner, so no earlier scan
        /// remains.
        /// </summary>
        public void ResetScanner()
        {
            ClearBarcodeResult();
            ShowScanner = true;
            Scanner?.StartScanner?.Invoke();
        }

        /// <summary>
        /// Applies the scan before hiding and stopping the scanner, while Result still holds the
        /// scan.
        /// </summary>
        public void ApplyScan()
        {
            ApplyBarcode();
            ShowScanner = false;
            Scanner?.StopScanner?.Invoke();
        }

        /// <summary>
        /// Discards the result before stopping; EvaluateBackButton uses this path when the scanner
        /// is open.
        /// </summary>
        public void CloseScanner()
        {
            ClearBarcodeResult();
            ShowScanner = false;
            Scanner?.StopScanner?.Invoke();
        }

        /// <summary>
        /// Holds IsBusy while the child view model shows the ad hoc list, and clears it even if
        /// that call throws.
        /// </summary>
        public async void ShowAdhocItemList()
        {
            try
            {
                IsBusy = true;
                await Task.Delay(50);
                TaskViewModel.ShowAdhocItemList();
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Checks the loaded job id against the cached list of jobs assigned to this user. When the
        /// job is no longer assigned, it alerts the user, returns to the job pane with task items
        /// and attachments closed, and closes the page.
        /// </summary>
        public async Task<bool> ValidateAssignedUser()
        {
            var jobs = CacheManager.AssignedJobIds.ToList();
            bool jobStillAssigned = jobs.Contains(JobModel.Job.Id);
            if (!jobStillAssigned)
            {
                await PageDialogService.DisplayAlertAsync("ERROR", "Action is not allowed. Please check if job is still assigned to you and try again.", "OK");
                TaskViewModel.IsDisplayTaskItems = false;
                TaskItemsViewModel.ShowItemsList = false;
                TaskItemsViewModel.ShowAttachment = false;
                JobDetailsViewModel.IsDisplayJob = true;
                // IsBusy is cleared first because OnCloseCommand returns at once while it is set.
                // With task items and attachments closed, EvaluateBackButton takes the
                // navigate-back path.
                IsBusy = false;

                OnCloseCommand();
            }
            return jobStillAssigned;
        }
    }

    #endregion
}
