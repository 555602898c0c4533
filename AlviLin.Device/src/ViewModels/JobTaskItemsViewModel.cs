/*
 * Drives the task panel of a job page: it lists a task's items, validates and completes the task,
 * and manages the task's photo, file and note attachments. Most operations go through the owning
 * JobDetailPageViewModel, held in JobDetailPage, for the selected task, data store, dialogs,
 * settings, logger and busy flag. ShowList, ShowPhotoViewer and ShowNoteViewer are switched
 * together so the list or a viewer is shown. SelectedTaskNote carries the note being viewed or
 * edited between the Add, Edit, View, Save and Delete methods. Completing a task runs rule
 * evaluation, item validation and the store's CompleteTaskAsync in that order, then pushes job
 * status back and refreshes the task list. A successful attachment save or delete ends by
 * rebuilding the attachment collections through RefreshAttachments.
 */
namespace AlviLin.Device.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Plugin.Media;
    using Plugin.Media.Abstractions;
    using Prism.Mvvm;
    using Telerik.XamarinForms.DataGrid;
    using Telerik.XamarinForms.Primitives;
    using AlviLin.DataDomain.Common.Models.Identity;
    using AlviLin.DataDomain.Common.Models.JobModels;
    using AlviLin.DataDomain.Common.Models.MediaTypes;
    using AlviLin.DataDomain.Common.Models.Spatial;
    using Xamarin.Forms;
    using Device.Models;
    using AlviLin.DataDomain.Common.Models.Enums;
    using AlviLin.DataDomain.Common.Models.Abstract;
    using Device.Foundation;

    /// <summary>
    /// Bindable view model bound to one JobDetailPageViewModel; its setters go through Prism's
    /// SetProperty, which raises change notification only when the value actually changes.
    /// </summary>
    public class JobTaskItemsViewModel : BindableBase
    {
        private bool _isShowSignBox;
        private TaskNoteModel _selectedTaskNote;
        private bool _isShowAttachment;
        /// <summary>
        /// Starts true so the item list, not the attachment area, is shown first.
        /// </summary>
        private bool _isShowItemsList = true;
        private bool _isAdhoc;
        private string _selectedTaskName;
        private bool _showPhotoViewer;
        private bool _showNoteViewer;
        private bool _showList = true;
        private TabViewItem _selectedTab;
        /// <summary>
        /// Owning page view model passed to the constructor; it is not null-checked, and nearly
        /// every member reaches through it.
        /// </summary>
        public readonly JobDetailPageViewModel JobDetailPage;

        public virtual bool ShowSignBox
        {
            get { return _isShowSignBox; }
            set { this.SetProperty(ref _isShowSignBox, value); }
        }

        public TaskNoteModel SelectedTaskNote
        {
            // Never returns null: with no note chosen, each read creates a new blank TaskNoteModel
            // that is not stored in the field, so edits to it are not kept.
            get { return _selectedTaskNote ?? new TaskNoteModel(); }
            set { this.SetProperty(ref _selectedTaskNote, value); }
        }

        public virtual bool ShowAttachment
        {
            get { return _isShowAttachment; }
            set 
            {
                // Opening the attachment area always resets it to the list with both viewers
                // closed; setting false leaves the viewer flags as they are.
                this.SetProperty(ref _isShowAttachment, value);

                if (value == true)
                {
                    ShowList = true;
                    ShowPhotoViewer = false;
                    ShowNoteViewer = false;
                }
            }
        }

        public virtual bool ShowItemsList
        {
            get { return _isShowItemsList; }
            set { this.SetProperty(ref _isShowItemsList, value); }
        }

        public virtual bool IsAdhoc
        {
            get { return _isAdhoc; }
            set { this.SetProperty(ref _isAdhoc, value); }
        }

        public virtual string SelectedTaskName
        {
            // Exposed upper-cased for display while the stored value keeps its case; null stays
            // null.
            get { return _selectedTaskName?.ToUpper(); }
            set { this.SetProperty(ref _selectedTaskName, value); }
        }

        /// <summary>
        /// The methods here clear and refill these same instances rather than replacing them, so
        /// bound views keep their collection references.
        /// </summary>
        public ObservableCollection<JobTaskItemModel> SelectedTaskItems { get; set; } = new ObservableCollection<JobTaskItemModel>();
        public ObservableCollection<TaskNoteModel> PhotoAttachments { get; set; } = new ObservableCollection<TaskNoteModel>();
        public ObservableCollection<TaskNoteModel> FileAttachments { get; set; } = new ObservableCollection<TaskNoteModel>();
        public ObservableCollection<TaskNoteModel> Notes { get; set; } = new ObservableCollection<TaskNoteModel>();

        public bool ShowPhotoViewer
        {
            get { return _showPhotoViewer; }
            set { this.SetProperty(ref _showPhotoViewer, value); }
        }

        public bool ShowNoteViewer
        {
            get { return _showNoteViewer; }
            set { this.SetProperty(ref _showNoteViewer, value); }
        }

        public bool ShowList
        {
            get { return _showList; }
            set { this.SetProperty(ref _showList, value); }
        }

        public TabViewItem SelectedAttachmentTab
        {
            get { return _selectedTab; }
            set
            {
                // Any tab change, even to the same tab, returns to the list view before the new
                // tab is stored.
                ShowList = true;
                ShowPhotoViewer = false;
                ShowNoteViewer = false;

                this.SetProperty(ref _selectedTab, value);

                // The toolbar is chosen by header prefix, so a header such as 'Photos - 3' from
                // PhotosLabel still matches; a header matching none of the three leaves the
                // toolbar unchanged.
                if (value.HeaderText.StartsWith("Photos"))
                {
                    JobDetailPage.SetToolbarItems(JobDetailPage.CloseToolbarItem, AddPhotoToolbarItem);
                }
                else if (value.HeaderText.StartsWith("Notes"))
                {
                    JobDetailPage.SetToolbarItems(JobDetailPage.CloseToolbarItem, AddNoteToolbarItem);
                }
                else if (value.HeaderText.StartsWith("Files"))
                {
                    JobDetailPage.SetToolbarItems(JobDetailPage.CloseToolbarItem);
                }
            }
        }

        /// <summary>
        /// Item that receives the saved signature path in SaveSignature; its key is also part of
        /// the signature's folder name.
        /// </summary>
        public JobTaskItemModel TargetItem { get; set; }

        /// <summary>
        /// Tab header text; RefreshAttachments rewrites it with a count, e.g. 'Photos - 2'.
        /// </summary>
        private string _photosLabel = "Photos";
        public string PhotosLabel
        {
            get { return _photosLabel; }
            set { this.SetProperty(ref _photosLabel, value); }
        }

        private string _notesLabel = "Notes";
        public string NotesLabel
        {
            get { return _notesLabel; }
            set { this.SetProperty(ref _notesLabel, value); }
        }

        private string _filesLabel = "Files";
        public string FilesLabel
        {
            get { return _filesLabel; }
            set { this.SetProperty(ref _filesLabel, value); }
        }

        public ICommand ShowHideAttachmentCommand { get; set; }
        public ICommand CompleteTaskCommand { get; set; }

        /// <summary>
        /// Read through on each access, so it follows the task currently selected in the page's
        /// task view model.
        /// </summary>
        public JobTaskModel SelectedTask => JobDetailPage.TaskViewModel.SelectedTask;

        /// <summary>
        /// Wires the two commands; the flag assignments repeat the field defaults, putting the
        /// panel in list view.
        /// </summary>
        public JobTaskItemsViewModel(JobDetailPageViewModel jobDetailPage)
        {
            this.JobDetailPage = jobDetailPage;
            CompleteTaskCommand = new Command(OnCompleteTask);
            ShowHideAttachmentCommand = new Command(OnViewAttachmentList);

            ShowList = true;
            ShowPhotoViewer = false;
            ShowNoteViewer = false;
        }

        /// <summary>
        /// Falls back to a new empty user when there is no authentication service or no current
        /// user, so callers can read Id and UserName without a null check.
        /// </summary>
        public AlviLinUser CurrentUser => JobDetailPage.AuthenticationService?.CurrentUser ?? new AlviLinUser();

        /// <summary>
        /// Toggles between item list and attachment area, keeping the two flags opposite. Only when
        /// opening is the parameter cast to TabViewItem, which also sets the toolbar through
        /// SelectedAttachmentTab; on close the parameter is ignored.
        /// </summary>
        public void OnViewAttachmentList(object obj)
        {
            ShowAttachment = !ShowAttachment;
            ShowItemsList = !ShowAttachment;
            if (ShowAttachment)
            {
                SelectedAttachmentTab = (TabViewItem)obj;
            }

            HideBackButton();
        }

        /// <summary>
        /// Destination folder for captured photos in TakePicture, read from the environment service
        /// on each use.
        /// </summary>
        public string FilePath => JobDetailPage.Environment.GetDownloadFolderPath();

        public ToolbarItem AddNoteToolbarItem { get; set; }
        public ToolbarItem AddPhotoToolbarItem { get; set; }

        /// <summary>
        /// Command handler for completing the selected task. The IsBusy check turns away a second
        /// run while one is in progress; finally clears the flag on every exit, including the early
        /// returns inside try.
        /// </summary>
        private async void OnCompleteTask(object obj)
        {
            if (JobDetailPage.IsBusy) return;
            JobDetailPage.IsBusy = true;
            // Yields briefly after IsBusy is set, before any further work runs.
            await Task.Delay(50);
            // Sync state is captured once at the start and reported in the completion event.
            bool isSyncing = JobDetailPage.SyncService.GetRunStatus();
            var timer = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                var job = JobDetailPage.TaskViewModel.JobModel;

                // A failed assigned-user check ends here; finally still clears IsBusy, logs the
                // event and hides the back button.
                if (!await JobDetailPage.ValidateAssignedUser())
                    return;

                if (SelectedTask != null)
                {
                    // The task is marked completed before validation. ValidateTaskItems may then
                    // lower it to TaskError, or to TaskWarning once the user continues, and that
                    // state is what CompleteTaskAsync receives; a cancel restores the old state.
                    SelectedTask.JobStatusId = null;
                    // Stamps the task with its job's id before the rule service and data store see
                    // it.
                    SelectedTask.JobId = job.Id;

                    // Rules are evaluated against the page's job model and the current items
                    // before the item values are validated.
                    JobDetailPage.TaskRuleService.EvalTaskCompleted(JobDetailPage.JobModel, JobDetailPage.TaskViewModel.TaskRules, SelectedTaskItems);
                    var state = SelectedTask.State;
                    SelectedTask.State = TaskState.TaskCompleted;
                    // A user without an Id leaves ModifiedBy as an empty string rather than null.
                    SelectedTask.ModifiedBy = CurrentUser?.Id ?? "";

                    if (!await ValidateTaskItems(SelectedTaskItems))
                    {
                        // Cancelled at the warnings: the task keeps the state it had.
                        if (SelectedTask.State == TaskState.TaskCompleted)
                            SelectedTask.State = state;
                    }
                    else
                    {
                        AddTrace($"Before CompleteTaskAsync");
                        // Everything after this runs only when the store reports success; on false
                        // nothing further happens here.
                        if (await JobDetailPage.JobItemDataStore.CompleteTaskAsync(SelectedTask, SelectedTaskItems))
                        {
                            AddTrace($"After CompleteTaskAsync");

                            // Copies the outcome onto the job list model: assignee and colour from
                            // the task, status name and id from the task's Job, with empty text
                            // when it has no current status. A missing colour falls back to a
                            // fixed hex value, and '#' is prefixed either way.
                            job.AssignedUserId = SelectedTask.JobAssigneeId;
                            job.MarkerColor = "#" + (SelectedTask.JobStatusColor ?? "f4af03");
                            job.CurrentStatus = SelectedTask.Task.Job.CurrentStatus?.Name ?? "";
                            job.CurrentStatusId = $"{SelectedTask.Task.Job.CurrentStatus?.Id}";

                            AddTrace($"Before RefreshJobInfo");
                            // The task's Job is the source; its status, assignee and outcome go
                            // into both the list model's Job and the page JobModel's Job.
                            RefreshJobInfo(SelectedTask.Task.Job, job.Job);
                            RefreshJobInfo(SelectedTask.Task.Job, JobDetailPage.JobModel.Job);

                            // Resets the items panel through the page's TaskItemsViewModel;
                            // setting ShowAttachment to false leaves the viewer flags unchanged.
                            JobDetailPage.TaskItemsViewModel.ShowItemsList = false;
                            JobDetailPage.TaskItemsViewModel.ShowAttachment = false;
                            JobDetailPage.TaskItemsViewModel.SelectedTaskName = null;

                            AddTrace($"Before CompleteTaskAction");
                            // CompleteTaskAction runs before the layout switches back: task items
                            // hidden, first column set to the full screen width, then the job view
                            // shown after a short yield.
                            await JobDetailPage.TaskViewModel.CompleteTaskAction();

                            JobDetailPage.TaskViewModel.IsDisplayTaskItems = false;
                            JobDetailPage.ColumnWidth1 = JobDetailPage.ScreenWidth;
                            await Task.Delay(50);
                            JobDetailPage.JobDetailsViewModel.IsDisplayJob = true;

                            AddTrace($"Before RefreshTaskList");
                            // Recomputes item visibility and the task's note count; it also copies
                            // the JobTask's stored state onto SelectedTask.
                            await RefreshTaskList();

                            // The matching job item and its JobTask then take the task's final
                            // state as left by RefreshTaskList.
                            var item = JobDetailPage.JobModel.JobItems.FirstOrDefault(a => a.Id == SelectedTask.Id);
                            if (item != null)
                            {
                                item.State = SelectedTask.State;
                                if (item.Task is JobTask jt)
                                    jt.State = SelectedTask.State;
                            }
                            AddTrace($"Before LogTaskTiming");
                            // Logs timing for the task, then has the page flush the collected
                            // timing entries.
                            ViewModelBase.LogTaskTiming(SelectedTask.Task, false);

                            JobDetailPage.FlushTimingEntries();
                        }
                    }
                }

                JobDetailPage.IsBusy = false;
            }
            catch (Exception ex)
            {
                // Failures are logged and tracked with user, task key and job number; the
                // exception is not rethrown, so the command ends without surfacing it.
                JobDetailPage.Logger.Error($"OnCompleteTask Failed : {ex}");
                JobDetailPage.Logger.TrackError(ex, new Dictionary<string, string>
                {
                    { "Method", nameof(OnCompleteTask) },
                    { "User", CurrentUser?.UserName },
                    { "Task", SelectedTask?.TaskKey },
                    { "Job", $"{JobDetailPage.TaskViewModel?.JobModel?.Number}" }
                });
                JobDetailPage.IsBusy = false;
            }
            finally
            {
                timer.Stop();

                // Fires on success, cancel and failure alike, with the item count and the sync
                // state captured at the start.
                JobDetailPage.TrackEvent("Complete Task", CurrentUser?.UserName, $"User:{CurrentUser?.UserName}, Key:{SelectedTask?.TaskKey}, Items:{SelectedTaskItems?.Count}, Elapsed: {timer.Elapsed.Seconds} secs, IsSyncing: {isSyncing}");
                JobDetailPage.IsBusy = false;
                HideBackButton();
            }
        }

        private void AddTrace(string msg)
        {
        }

        /// <summary>
        /// Copies status, assignee and outcome from source to target; the ids come from the
        /// navigation objects, so a null status or user also clears the matching id.
        /// </summary>
        private void RefreshJobInfo(Job source, Job target)
        {
            target.CurrentStatus = source.CurrentStatus;
            target.CurrentStatusId = source.CurrentStatus?.Id;
            target.AssignedUser = source.AssignedUser;
            target.AssignedUserId = source.AssignedUser?.Id;
            target.Outcome = source.Outcome;
        }

        /// <summary>
        /// Copies each visible item's on-screen value into its ItemValue, validates it and collects
        /// error and warning text. Returns true when there is nothing to check: null or empty
        /// items, or no item with any validation. Errors set TaskError, show one alert and return
        /// false; with warnings only, Continue returns true and sets TaskWarning, Cancel returns
        /// false and leaves the state.
        /// </summary>
        private async Task<bool> ValidateTaskItems(ObservableCollection<JobTaskItemModel> selectedTaskItems)
        {
            var timer = Stopwatch.StartNew();
            bool isValid = true;

            if (selectedTaskItems != null && selectedTaskItems.Any())
            {
                // Looks for validations across all items, hidden ones included; if none exist, no
                // values are copied at all.
                if (selectedTaskItems.SelectMany(a => a.ItemValue.Validations).Any())
                {
                    StringBuilder errors = new StringBuilder();
                    StringBuilder warnings = new StringBuilder();

                    bool hasErrors = false;
                    bool hasWarnings = false;

                    // Only visible items are copied and validated; an item without a displayed
                    // control type is skipped entirely.
                    foreach (var item in selectedTaskItems.Where(a => a.IsVisible))
                    {
                        var type = item.TaskItem?.DisplayedControlType?.Name;
                        if (type != null)
                        {
                            if (type.Equals("PHOTOCAPTURE", StringComparison.OrdinalIgnoreCase)
                                || type.Equals("SIGNATUREBOX", StringComparison.OrdinalIgnoreCase))
                            {
                                // Photo and signature items store their image path; the
                                // placeholder DefaultPhoto counts as no image and is stored as
                                // empty text.
                                item.ItemValue.Value = item.Photo;
                                if (!string.IsNullOrWhiteSpace(item.Photo) && item.Photo.Equals(JobTaskItemModel.DefaultPhoto))
                                {
                                    item.ItemValue.Value = "";
                                }
                            }
                            else if (type.Equals("DATEPICKER", StringComparison.OrdinalIgnoreCase))
                            {
                                // A blank date display leaves the stored value as it was.
                                if (!string.IsNullOrWhiteSpace(item.DateDisplay))
                                {
                                    item.ItemValue.Value = item.DateDisplay;
                                }
                            }
                            else if (!string.IsNullOrEmpty(item.SelectedValue)
                                && !type.Equals("JOBSTATUS", StringComparison.OrdinalIgnoreCase)
                                && !type.Equals("JOBASSIGNEE", StringComparison.OrdinalIgnoreCase)
                                && !type.Equals("CHECKBOX", StringComparison.OrdinalIgnoreCase))
                            {
                                // Reached only for a non-empty SelectedValue on a control other
                                // than job status, assignee or checkbox, whose values are left
                                // alone; a '-' selection counts as no choice, so item and stored
                                // value both become null.
                                if ((item.SelectedValue ?? "").Equals("-"))
                                    item.SelectedValue = null;
                                item.ItemValue.Value = item.SelectedValue;
                            }
                            
                            // An item that fails contributes only its errors; warnings are
                            // collected only from items that pass.
                            if (!item.ItemValue.Validate())
                            {
                                isValid = false;
                                hasErrors = true;
                                errors.AppendLine(item.ItemValue.GetErrors());
                            }
                            else if (item.ItemValue.Warnings.Any())
                            {
                                hasWarnings = true;
                                warnings.AppendLine(item.ItemValue.GetWarnings());
                            }
                        }
                    }

                    // Errors take precedence: when any item fails, no warning prompt is shown.
                    if (hasErrors)
                    {
                        SelectedTask.State = TaskState.TaskError;
                        await JobDetailPage.PageDialogService.DisplayAlertAsync("Validation Errors", errors.ToString(), "OK");
                    }
                    else if (hasWarnings)
                    {
                        // Prism's two-button DisplayAlertAsync returns true for the accept button,
                        // here 'Continue'.
                        isValid = await JobDetailPage.PageDialogService.DisplayAlertAsync("Validation Warnings", warnings.ToString(), "Continue", "Cancel");
                        if (isValid)
                            SelectedTask.State = TaskState.TaskWarning;
                    }
                    JobDetailPage.Logger.Debug($"Validation Timing for ({selectedTaskItems.Count}) items is {timer.Elapsed.TotalMinutes}");
                }
            }
            timer.Stop();
            return isValid;
        }

        /// <summary>
        /// Re-derives each job item's visibility from the job's current status and its task set,
        /// then updates the selected task's list entry with its state and a count of notes plus
        /// filled photo items. It clears this view model's item and attachment collections without
        /// refilling them. With no selected task or no job items, only the short delay runs.
        /// </summary>
        public async Task RefreshTaskList()
        {
            var job = JobDetailPage.TaskViewModel.JobModel;
            if (SelectedTask != null && job.JobItems != null)
            {
                // The stored JobTask state replaces whatever state the task model held.
                if (SelectedTask.Task is JobTask jt)
                {
                    SelectedTask.State = jt.State;
                }

                SelectedTaskItems.Clear();
                PhotoAttachments?.Clear();
                Notes?.Clear();
                FileAttachments?.Clear();

                foreach (var item in job.JobItems)
                {
                    // Every item starts visible; the checks below can only hide it.
                    item.Visible = true;

                    if (item.WorkflowItem.WorkflowItemWorkCycleStatuses.Count > 0 & !string.IsNullOrEmpty(JobDetailPage.TaskViewModel.JobModel.CurrentStatusId))
                    {
                        //Check if new status is associated with the Item or not
                        long.TryParse(JobDetailPage.TaskViewModel.JobModel.CurrentStatusId, out long newStat);
                        // An id that does not parse, or is zero or less, leaves the item visible;
                        // e.g. current status 7 hides an item whose statuses are 3 and 5.
                        if (newStat > 0)
                        {
                            if (item.WorkflowItem.WorkflowItemWorkCycleStatuses.All(a => a.WorkCycleStatusId != newStat))
                            {
                                item.Visible = false;
                            }
                        }
                    }

                    // Items in a task set take hiding from their parent, found by matching the
                    // parent's string Id to the set id; a visible parent never makes a hidden
                    // child visible.
                    if (item.JobTaskSetId.HasValue)
                    {
                        var parent = job.JobItems.FirstOrDefault(a => a.Id.Equals($"{item.JobTaskSetId}"));
                        if (parent != null && !parent.Visible)
                        {
                            item.Visible = parent.Visible;
                        }
                    }
                }

                var task = job.JobItems.FirstOrDefault(a => a.Id == SelectedTask.Id);
                if (task != null)
                {
                    task.State = SelectedTask.State;
                    // NotesCount is the task's non-deleted notes plus one for each photo-capture
                    // item with a value, e.g. 2 notes and 1 filled photo item give 3; the items
                    // are reloaded from the store first, so the count uses stored values.
                    task.NotesCount = SelectedTask.Task.Notes.Where(a => !a.IsDeleted).ToList().Count;
                    if (SelectedTask.Task is JobTask curTask)
                    {
                        curTask.TaskItems = await JobDetailPage.JobItemDataStore.GetJobTaskItems(curTask);
                        var tItems = SelectedTask.Task?.TaskItems;
                        foreach (var tItem in tItems)
                        {
                            // The control type is fetched from the store by id for each item,
                            // since the reloaded items are matched by id only.
                            var type = await JobDetailPage.JobItemDataStore.GetControlType(tItem.DisplayedControlTypeId);
                            if ((type?.Name ?? "").Equals("PHOTOCAPTURE", StringComparison.OrdinalIgnoreCase))
                            {
                                if (!string.IsNullOrEmpty(tItem.Value ?? ""))
                                {
                                    task.NotesCount++;
                                }
                            }
                        }
                    }
                }
            }
            await Task.Delay(10);
        }

        /// <summary>
        /// Rebuilds the three attachment collections from the task's non-deleted notes, oldest
        /// modification first. Each attachment of a note becomes one entry, in Photos when its Type
        /// is 'IMAGE' and in Files otherwise; a note without attachments becomes one Notes entry.
        /// It is async void, so callers do not wait for it to finish.
        /// </summary>
        public async void RefreshAttachments(JobTaskModel taskModel)
        {
            SelectedTaskName = taskModel.Name;
            IsAdhoc = taskModel.IsAdHoc;

            PhotoAttachments.Clear();
            FileAttachments.Clear();
            Notes.Clear();

            // With no live notes, NotesCount stays 0 and the photo-item loop below is not reached.
            taskModel.NotesCount = 0;

            var taskNotes = taskModel.Task.Notes.Where(a => !a.IsDeleted).OrderBy(a => a.ModifiedTime).ToList();
            if (taskNotes.Any())
            {
                foreach (var note in taskNotes)
                {
                    if (!note.IsDeleted)
                    {
                        // The author is looked up per note by ModifiedBy; a null user gives empty
                        // names.
                        var user = await JobDetailPage.GetUser(note.ModifiedBy);
                        if (note.Attachments.Any())
                        {
                            foreach (var attachment in note.Attachments)
                            {
                                if (attachment.Type == "IMAGE")
                                {
                                    PhotoAttachments.Add(new TaskNoteModel(note, attachment, user?.UserName));
                                }
                                else
                                {
                                    // File entries show the modifier's full name in Modified, as
                                    // 'By <first> <last>', instead of a user name.
                                    var item = new TaskNoteModel(note, attachment, "")
                                    {
                                        Modified = "By " + user?.FirstName + " " + user?.LastName
                                    };
                                    FileAttachments.Add(item);
                                }
                            }
                        }
                        else
                        {
                            Notes.Add(new TaskNoteModel(note, null, user?.UserName));
                        }
                    }
                }
                // Counts notes, not attachments: a note with two images adds two photo entries but
                // only one to NotesCount.
                taskModel.NotesCount = taskNotes.Count;
                if (taskModel.Task?.TaskItems != null)
                {
                    foreach (var tItem in taskModel.Task.TaskItems)
                    {
                        if ((tItem.DisplayedControlType?.Name ?? "").Equals("PHOTOCAPTURE", StringComparison.OrdinalIgnoreCase))
                        {
                            if (!string.IsNullOrEmpty(tItem.Value ?? ""))
                            {
                                taskModel.NotesCount++;
                            }
                        }
                    }
                }
            }

            // Header text such as 'Notes - 4'; SelectedAttachmentTab still matches these by their
            // prefix.
            PhotosLabel = $"Photos - {PhotoAttachments.Count}";
            NotesLabel = $"Notes - {Notes.Count}";
            FilesLabel = $"Files - {FileAttachments.Count}";
        }

        /// <summary>
        /// Opens the photo viewer on an existing photo; NewUrl is seeded from Url only when unset,
        /// so a replacement path already taken is kept.
        /// </summary>
        public void EditPhoto(TaskNoteModel model)
        {
            ShowList = false;
            ShowPhotoViewer = true;
            ShowNoteViewer = false;
            if (model.NewUrl == null && model.Url != null)
            {
                model.NewUrl = model.Url;
            }
            SelectedTaskNote = model;
        }

        /// <summary>
        /// Ignored while the photo viewer is open. Builds an unsaved note holding one image whose
        /// Url is the placeholder, named from task title and next photo number, e.g. 'Pump check-3'
        /// with two photos listed; nothing is stored until SavePhoto. Then opens the viewer and
        /// starts the camera.
        /// </summary>
        public async void AddPhoto()
        {
            if (ShowPhotoViewer) return;

            var selectedTask = JobDetailPage.TaskViewModel.SelectedTask;
            var moment = DateTime.UtcNow;
            var taskNote = new JobTaskNote()
            {   Id = Guid.NewGuid(),
                JobItem = selectedTask.Task,
                CreatedTime = moment,
                ModifiedTime = moment,
                ModifiedBy = CurrentUser.Id,
                CreatedBy = CurrentUser.Id,
                RequiredLongTerm = true
            };
            var image = new AlviLin.DataDomain.Common.Models.MediaTypes.Image
            {
                Id = Guid.NewGuid(),
                CreatedBy = CurrentUser.Id,
                ModifiedBy = CurrentUser.Id,
                CreatedTime = moment,
                ModifiedTime = moment,
                Name = $"{selectedTask.Title}-{PhotoAttachments.Count + 1}",
                Url = JobTaskItemModel.DefaultPhoto
            };
            taskNote.Attachments = new List<Media>() { image };
            SelectedTaskNote = new TaskNoteModel(taskNote, image, CurrentUser.UserName)
            {
                IsNew = true
            };

            ShowPhotoViewer = true;
            ShowList = false;

            await TakePicture();
        }

        /// <summary>
        /// Captures a photo into the TempFiles directory, copies it into the download folder and
        /// points SelectedTaskNote.NewUrl at the copy. Failures are only logged, and NewUrl then
        /// keeps its previous value; SavePhoto refuses an empty or placeholder NewUrl.
        /// </summary>
        public async Task TakePicture()
        {
            MediaFile photo = null;
            List<string> paths = new List<string>();
            try
            {
                var selectedTask = JobDetailPage.TaskViewModel.SelectedTask;
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("No Camera", ":( No camera available.", "OK");
                    return;
                }
                // Day-month-year then 12-hour time in UTC, e.g. 13:05:09 ends in '_01-05-09'.
                var now = (DateTime.UtcNow).ToString("dd-MM-yyyy_hh-mm-ss");
                photo = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions()
                {
                    Directory = "TempFiles",
                    Name = selectedTask.Title + "_" + CurrentUser.UserName + "_" + now + ".png",
                    CompressionQuality = AlviLinSettings.PhotoCompression[JobDetailPage.Settings.CompressionQuality],
                    PhotoSize = ((PhotoSize)JobDetailPage.Settings.PhotoSize),
                    SaveToAlbum = JobDetailPage.Settings.SaveToAlbum
                });

                // A cancelled capture gives null; the note is left unchanged and finally still
                // runs.
                if (photo == null)
                    return;

                // The file name is everything after the last separator of the camera path; the
                // copy overwrites any existing file of that name.
                var fileName = photo.Path.Substring(photo.Path.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                var filePath = Path.Combine(FilePath, fileName);
                System.IO.File.Copy(photo.Path, filePath, true);

                SelectedTaskNote.NewUrl = filePath;

                LogDebug("New Task Photo Location = " + SelectedTaskNote.NewUrl);

                // The camera's own file, and the album copy unless saving to the album is on,
                // are deleted in finally.
                if (!JobDetailPage.Settings.SaveToAlbum)
                    paths.Add(photo.AlbumPath);
                paths.Add(photo.Path);
                photo.Dispose();
              
            }
            catch (Exception ex)
            {
                JobDetailPage.Logger.Error($"TakePicture() : {ex}");
            }
            finally
            {
                // The back button is hidden after any outcome; paths that are empty are skipped,
                // and a delete error is logged without undoing the copy.
                HideBackButton();
                if (paths.Any())
                {
                    try
                    {
                        foreach (var path in paths.Where(p => !string.IsNullOrEmpty(p)))
                        {
                            System.IO.File.Delete(path);
                        }
                    }
                    catch (Exception ex2)
                    {
                        JobDetailPage.Logger.Error($"{ex2}");
                    }
                }
            }
        }

        /// <summary>
        /// Marks the selected photo note deleted and writes it through UpdateAttachmentAsync after
        /// the user confirms. On success the lists are rebuilt and the view returns to the list;
        /// otherwise the viewer stays open.
        /// </summary>
        public async void DeletePhoto()
        {
            if (!await JobDetailPage.ValidateAssignedUser())
                return;

            // An unsaved new photo has nothing stored to delete, so nothing happens.
            if (SelectedTaskNote.IsNew)
                return;

            var confirm = await JobDetailPage.PageDialogService.DisplayAlertAsync("Confirmation", "Are you sure you want to delete attachment?", "YES", "NO");

            if (SelectedTaskNote != null & confirm)
            {
                JobDetailPage.IsBusy = true;
                await Task.Delay(20);

                var taskModel = JobDetailPage.TaskViewModel.SelectedTask;

                SelectedTaskNote.IsDeleted = true;

                if (await JobDetailPage.JobItemDataStore.UpdateAttachmentAsync(SelectedTaskNote, taskModel))
                {
                    RefreshAttachments(taskModel);
                    ShowList = true;
                    ShowPhotoViewer = false;
                }
                JobDetailPage.IsBusy = false;
            }
        }

        /// <summary>
        /// A new note is added through AddAttachmentAsync and appended to PhotoAttachments; an
        /// existing one takes NewUrl as its Url and is updated, with the old Url restored if the
        /// update fails. Success rebuilds the lists and returns to the list view; finally hides the
        /// back button on every exit.
        /// </summary>
        public async void SavePhoto()
        {
            try
            {
                if (!await JobDetailPage.ValidateAssignedUser())
                    return;

                var taskModel = JobDetailPage.TaskViewModel.SelectedTask;

                JobDetailPage.IsBusy = true;
                await Task.Delay(20);

                // Any note holding attachments needs a real image: an empty NewUrl or the
                // placeholder stops the save here.
                if (SelectedTaskNote.Parent.Attachments.Count > 0)
                {
                    if (string.IsNullOrEmpty(SelectedTaskNote.NewUrl) || SelectedTaskNote.NewUrl.Equals(JobTaskItemModel.DefaultPhoto))
                    {
                        await JobDetailPage.PageDialogService.DisplayAlertAsync("Validation Message", "Image should not be empty.", "OK");
                        JobDetailPage.IsBusy = false;
                        return;
                    }
                }

                bool success = true;
                if (SelectedTaskNote.IsNew)
                {
                    if (!string.IsNullOrEmpty(SelectedTaskNote.NewUrl))
                    {
                        success = await JobDetailPage.JobItemDataStore.AddAttachmentAsync(SelectedTaskNote, taskModel);
                        if (success)
                        {
                            SelectedTaskNote.IsNew = false;
                            PhotoAttachments.Add(SelectedTaskNote);
                            // Raised here for immediate display; RefreshAttachments below
                            // recomputes NotesCount from the notes.
                            taskModel.NotesCount = taskModel.NotesCount + 1;
                        }
                    }
                    else
                    {
                        success = false;
                        await JobDetailPage.PageDialogService.DisplayAlertAsync("Validation Message", "Photo should not be empty.", "OK");
                    }
                }
                else
                {
                    // With NewUrl null an existing note is not written and success stays true, so
                    // the view still refreshes.
                    if (SelectedTaskNote.NewUrl != null)
                    {
                        var oldUrl = SelectedTaskNote.Url;
                        // Compared without regard to case, so a path differing only in case is not
                        // copied over.
                        if (!SelectedTaskNote.NewUrl.Equals(SelectedTaskNote.Url, StringComparison.OrdinalIgnoreCase))
                        {
                            SelectedTaskNote.Url = SelectedTaskNote.NewUrl;
                        }

                        success = await JobDetailPage.JobItemDataStore.UpdateAttachmentAsync(SelectedTaskNote, taskModel);
                        if (success)
                        {
                            // Uses local time in the 'f' format, long date with short time.
                            SelectedTaskNote.Modified = $"By {CurrentUser.UserName} on {DateTime.Now:f}";
                        }
                        else
                        {
                            SelectedTaskNote.Url = oldUrl;
                        }
                    }
                }

                JobDetailPage.IsBusy = false;

                if (success)
                {
                    RefreshAttachments(taskModel);
                    ShowList = true;
                    ShowPhotoViewer = false;
                }
                else
                {
                    await JobDetailPage.PageDialogService.DisplayAlertAsync("Warning Message", "There was a problem saving the attachment. Please try again.", "OK");
                }
            }
            finally
            {
                HideBackButton();
            }
        }

        /// <summary>
        /// Saves the pad drawing through the signature service under a name made of task key,
        /// target item key, user name and UTC stamp. A null path leaves the box open; otherwise the
        /// path goes into TargetItem.Photo, which ValidateTaskItems later copies into the item's
        /// stored value.
        /// </summary>
        public async void SaveSignature(SignaturePad.Forms.SignaturePadView view)
        {
            JobDetailPage.IsBusy = true;
            try
            {
                var now = (DateTime.UtcNow).ToString("dd-MM-yyyy_hh-mm-ss");

                // With no TargetItem its key part is empty, leaving two underscores in a row.
                string folderName = SelectedTask.TaskKey + "_" + TargetItem?.TaskItemKey + "_" + CurrentUser.UserName + "_" + now;

                var path = await JobDetailPage.SignatureService.SaveSignature(view, folderName);
                if (path != null)
                {
                    if (TargetItem != null)
                        TargetItem.Photo = path;
                    ShowSignBox = false;
                    view.Clear();
                }
            }
            catch (Exception ex)
            {
                JobDetailPage.Logger.Error($"SaveSignature Failed: {ex}");
            }
            finally
            {
                JobDetailPage.IsBusy = false;
            }
        }

        /// <summary>
        /// Derives a file name and passes it with the URL to the download service. Null URLs and
        /// those of three characters or fewer are ignored, and a trailing dot is trimmed first, so
        /// a URL ending 'files/report.pdf.' gives 'report.pdf'. If cutting at the platform
        /// separator still leaves an http address, it is cut again after the last '/'.
        /// </summary>
        public void OnStartDownload(object sender, string url)
        {
            JobDetailPage.IsBusy = true;
            try
            {
                if (url != null && url.Length > 3)
                {
                    if (url.EndsWith(".")) 
                        url = url.Substring(0, url.Length - 1);
                    string filename = url.Substring(url.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                    if (filename.StartsWith("http")) 
                        filename = filename.Substring(filename.LastIndexOfAny("/".ToCharArray()) + 1);
                    JobDetailPage.DownloadService.DownloadAndOpen(url, filename);
                }
            }
            catch (Exception ex)
            {
                JobDetailPage.Logger.Error($"OnStartDownload Failed: {ex}");
            }
            finally
            {
                JobDetailPage.IsBusy = false;
            }
        }

        public void ViewNote(TaskNoteModel model) 
        {
            SelectedTaskNote = model;
            ShowNoteViewer = true;
            ShowList = false;
        }
        
        /// <summary>
        /// Same flow as DeletePhoto, but success closes the note viewer instead.
        /// </summary>
        public async void DeleteNote()
        {
            if (!await JobDetailPage.ValidateAssignedUser())
                return;

            // An unsaved new note has nothing stored to delete, so nothing happens.
            if (SelectedTaskNote.IsNew)
                return;
            
            var confirm = await JobDetailPage.PageDialogService.DisplayAlertAsync("Confirmation", "Are you sure you want to delete selected note?", "YES", "NO");
            if (SelectedTaskNote != null & confirm)
            {
                JobDetailPage.IsBusy = true;
                await Task.Delay(20);

                var taskModel = JobDetailPage.TaskViewModel.SelectedTask;

                SelectedTaskNote.IsDeleted = true;

                if (await JobDetailPage.JobItemDataStore.UpdateAttachmentAsync(SelectedTaskNote, taskModel))
                {
                    RefreshAttachments(taskModel);
                    ShowList = true;
                    ShowNoteViewer = false;
                }
                JobDetailPage.IsBusy = false;
            }
        }

        /// <summary>
        /// Ignored while the note viewer is open. Starts an unsaved note with empty text and no
        /// attachments, which RefreshAttachments places in Notes once saved, and opens the note
        /// viewer.
        /// </summary>
        public void AddNote()
        {
            if (ShowNoteViewer) return;

            var selectedTask = JobDetailPage.TaskViewModel.SelectedTask;
            var timeStamp = DateTime.UtcNow;
            var taskNote = new JobTaskNote
            {
                Id = Guid.NewGuid(),
                JobItem = selectedTask.Task,
                CreatedTime = timeStamp,
                ModifiedTime = timeStamp,
                ModifiedBy = CurrentUser.Id,
                CreatedBy = CurrentUser.Id,
                RequiredLongTerm = true,
                Attachments = new List<Media>(),
                Text = ""
            };
            SelectedTaskNote = new TaskNoteModel(taskNote, null, CurrentUser.UserName)
            {
                IsNew = true
            };
            ShowNoteViewer = true;
            ShowList = false;
        }

        /// <summary>
        /// Empty text is refused for new and existing notes alike. A new note is added and appended
        /// to Notes, an existing one is updated. Success rebuilds the lists and returns to the list
        /// view; any failure, including empty text, also shows the general save warning after the
        /// validation message.
        /// </summary>
        public async void SaveNote()
        {
            if (!await JobDetailPage.ValidateAssignedUser())
                return;

            var taskModel = JobDetailPage.TaskViewModel.SelectedTask;

            JobDetailPage.IsBusy = true;
            await Task.Delay(20);

            bool success;
            if (SelectedTaskNote.IsNew)
            {
                if (!string.IsNullOrEmpty(SelectedTaskNote.Text))
                {
                    success = await JobDetailPage.JobItemDataStore.AddAttachmentAsync(SelectedTaskNote, taskModel);
                    if (success)
                    {
                        SelectedTaskNote.IsNew = false;
                        Notes.Add(SelectedTaskNote);
                        taskModel.NotesCount = taskModel.NotesCount + 1;
                    }
                }
                else
                {
                    success = false;
                    await JobDetailPage.PageDialogService.DisplayAlertAsync("Validation Message", "Note should not be empty.", "OK");
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(SelectedTaskNote.Text))
                {
                    success = await JobDetailPage.JobItemDataStore.UpdateAttachmentAsync(SelectedTaskNote, taskModel);
                }
                else
                {
                    success = false;
                    await JobDetailPage.PageDialogService.DisplayAlertAsync("Validation Message", "Note should not be empty.", "OK");
                }
            }

            JobDetailPage.IsBusy = false;

            if (success)
            {
                RefreshAttachments(taskModel);
                ShowList = true;
                ShowNoteViewer = false;
            }
            else
            {
                await JobDetailPage.PageDialogService.DisplayAlertAsync("Warning Message", "There was a problem saving selected note. Please try again.", "OK");
            }
        }

        private void LogDebug(string msg)
        {

        }

        /// <summary>
        /// Raises the page's HasBackButton delegate with false when one is set; called at the end
        /// of most commands here.
        /// </summary>
        public void HideBackButton() => JobDetailPage.HasBackButton?.Invoke(this, false);

        /// <summary>
        /// Opens the platform map at the task's GPS point, labelled with the upper-cased task name.
        /// Both coordinates must be present and non-zero, so a latitude or longitude of exactly 0
        /// is reported as unavailable; map failures are logged and shown as a toast.
        /// </summary>
        public async void ShowLocation()
        {
            var geoPoint = JobDetailPage.TaskViewModel.SelectedTask.GPS;
            if (geoPoint?.Latitude != null && geoPoint?.Longitude != null &&
                Math.Abs(geoPoint.Latitude.Value) > 0 && Math.Abs(geoPoint.Longitude.Value) > 0)
            {
                try
                {
                    var location = new Xamarin.Essentials.Location(geoPoint.Latitude.Value, geoPoint.Longitude.Value);
                    var options = new Xamarin.Essentials.MapLaunchOptions
                    {
                        Name = SelectedTaskName
                    };
                    await Xamarin.Essentials.Map.OpenAsync(location, options);
                }
                catch (Exception ex)
                {
                    JobDetailPage.Logger.Error($"Open Location Failed : {ex}");
                    JobDetailPage.Notifier.ToastMessage("Unable to open selected task location: " + ex.Message);
                }
            }
            else
            {
                JobDetailPage.Notifier.ToastMessage("Task location not available.");
            }
        }
    }
}
