/*
 * Manages the task list of one job on a job detail page: it offers ad hoc tasks and task sets from
 * the job's workflow, adds or deletes them through the page's data stores, and opens a task for
 * editing. Opening a task loads its items and merges newer offline edits into them. It then builds
 * one validatable item model per task item, with callbacks that send focus, selection and value
 * changes to the page's task rule service. Rule evaluation fills the lists of workflow item ids to
 * add or delete and the updated attribute lists on the selected task. CompleteTaskAction applies
 * those lists later, so ViewTask must have run for the same task first. All dialogs, stores,
 * logging and the busy flag are reached through the owning page view model.
 */
using AlviLin.Device.Foundation;
using AlviLin.Device.Foundation.Converters;
using AlviLin.Device.Interfaces.DataStores;
using AlviLin.Device.Models;
using AlviLin.DataDomain.Common.Models;
using AlviLin.DataDomain.Common.Models.Abstract;
using AlviLin.DataDomain.Common.Models.Enums;
using AlviLin.DataDomain.Common.Models.Identity;
using AlviLin.DataDomain.Common.Models.Interface;
using AlviLin.DataDomain.Common.Models.JobModels;
using AlviLin.DataDomain.Common.Models.ValidationRules;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using static AlviLin.Device.Models.AbstractTempModel;

namespace AlviLin.Device.ViewModels
{
    public class JobTaskViewModel : BindableBase
    {
        /// <summary>
        /// Backing field for SelectedTask; the setter keeps only models that are not task sets, so
        /// this never holds a set.
        /// </summary>
        private JobTaskModel _selectedTask;
        /// <summary>
        /// Backing field for IsDisplayTaskItems, whose setter also swaps the page toolbar.
        /// </summary>
        private bool _isDisplayTaskItems;
        /// <summary>
        /// Owning page view model, assigned once in the constructor; every data store, dialog
        /// service, logger, rule service and busy flag used here is reached through it.
        /// </summary>
        protected readonly JobDetailPageViewModel JobDetailPage;

        public JobTaskModel SelectedTask
        {
            get => _selectedTask;
            // Anything that is null or a task set is stored as null, so after assigning a set the
            // property reads null, and code that follows an assignment has to handle that.
            set
            {
                if (value != null)
                {
                    if (!value.IsTaskSet)
                    {
                        SetProperty(ref _selectedTask, value);
                        return;
                    }
                    else
                    {
                        SetProperty(ref _selectedTask, null);
                        return;
                    }
                }
                SetProperty(ref _selectedTask, null);
            }
        }

        public JobDetailModel JobModel
        {
            get => _jobModel;
            set
            {
                SetProperty(ref _jobModel, value);
            }
        }
        public virtual bool IsDisplayTaskItems
        {
            get => _isDisplayTaskItems;
            // The toolbar follows the flag: while task items are hidden the page shows the close
            // and add-task buttons, and while they are shown only the close button remains, so no
            // task can be added during editing.
            set
            {
                SetProperty(ref _isDisplayTaskItems, value);
                if (!value)
                {
                    JobDetailPage.SetToolbarItems(JobDetailPage.CloseToolbarItem,JobDetailPage.AddTaskToolbarItem);
                }
                else
                {
                    JobDetailPage.SetToolbarItems(JobDetailPage.CloseToolbarItem);
                }
            }
        }
        public ICommand ShowHideAttachmentCommand { get; set; }
        /// <summary>
        /// Shared list of candidate ad hoc items. GenerateAdhocItemsCollection refills it for
        /// either the top level or one set, and AddSelectedTask reads the IsSelected flag of each
        /// entry.
        /// </summary>
        public ObservableCollection<JobTaskModel> AdHocJobItems { get; set; } = new ObservableCollection<JobTaskModel>();
        /// <summary>
        /// Rules of the open task, replaced in ViewTask and passed to every rule evaluation in the
        /// item event handlers.
        /// </summary>
        public ICollection<WorkflowTaskRule> TaskRules { get; set; } = new List<WorkflowTaskRule>();
        /// <summary>
        /// Starts as an empty model so JobModel is not null before a caller assigns it; note that
        /// JobModel.Id must parse as a Guid wherever new items or assets are built.
        /// </summary>
        private JobDetailModel _jobModel = new JobDetailModel();
        /// <summary>
        /// Filled by AddWfItemAction during rule evaluation, cleared at the start of each ViewTask
        /// and consumed by CompleteTaskAction.
        /// </summary>
        public ICollection<long> WorkflowItemIdsToAdd { get; } = new List<long>();
        /// <summary>
        /// Filled by DeleteWfItemAction during rule evaluation, cleared at the start of each
        /// ViewTask and consumed by CompleteTaskAction.
        /// </summary>
        public ICollection<long> WorkflowItemIdsToDelete { get; } = new List<long>();

        public JobTaskViewModel(JobDetailPageViewModel jobDetailPage)
        {
            JobDetailPage = jobDetailPage;
            // A new task view starts with no pending barcode result and with the scanner hidden.
            JobDetailPage.ClearBarcodeResult();
            JobDetailPage.ShowScanner = false;
        }

        ~JobTaskViewModel()
        {

        }

        public AlviLinUser CurrentUser
        {
            get
            {
                // Null when the page has no authentication service; CreatedBy and ModifiedBy on
                // new records then stay null.
                return JobDetailPage.AuthenticationService?.CurrentUser;
            }
        }

        /// <summary>
        /// Clears the task item view's attachments, notes and photos, but only while a task is
        /// selected; ViewTask calls it after setting SelectedTask and before reloading attachments.
        /// </summary>
        public void ResetObjects()
        {
            if (SelectedTask != null)
            {
                JobDetailPage.TaskItemsViewModel.FileAttachments.Clear();
                JobDetailPage.TaskItemsViewModel.Notes.Clear();
                JobDetailPage.TaskItemsViewModel.PhotoAttachments.Clear();
            }
        }

        /// <summary>
        /// Sends the ticked entries of AdHocJobItems to the job item store. A non-null result
        /// replaces the job's items, rebuilds JobModel.JobItems and starts an asset refresh. An
        /// empty selection makes no store call. Errors are logged and shown in an alert.
        /// </summary>
        public async Task AddSelectedTask()
        {
            try
            {
                List<JobItem> jobItems = new List<JobItem>();
                foreach (JobTaskModel task in AdHocJobItems)
                {
                    if (task.IsSelected)
                    {
                        // Gives the new job item the sequence of its workflow item, so it lands at
                        // its workflow position in the job's list.
                        task.Task.Sequence = task.Task.WorkflowItem.Sequence;
                        jobItems.Add(task.Task);
                    }
                }
                if (jobItems.Any())
                {
                    JobDetailPage.IsBusy = true;
                    JobDetailPage.ShowAdhocList = false;
                    // Yields briefly so the busy state and the hidden list can reach the UI before
                    // the store call.
                    await Task.Delay(10);

                    ICollection<JobItem> results = await JobDetailPage.JobItemDataStore.AddJobItems(JobModel.Job, jobItems);
                    if (results != null)
                    {
                        // The job's own item list is replaced first, and only then is the
                        // displayed list cleared and rebuilt from the same results, so both views
                        // show one set of items.
                        JobModel.Job.JobItems = results;
                        JobModel.JobItems.Clear();
                        JobDetailPage.MapJobItemsToTask(JobModel, results);
                        // RefreshAssets is async void and isn't awaited here, so it can still be
                        // running after IsBusy has been reset below.
                        RefreshAssets(JobModel);
                    }

                }
                
            }
            catch (Exception e)
            {
                JobDetailPage.Logger.Error($"AddSelectedTask Failed: {e}");
                await JobDetailPage.PageDialogService.DisplayAlertAsync("Error", "AddSelectedTask Failed: " + e.Message, "OK");
            }
            finally
            {
                // Reset here so the busy flag also clears after an empty selection or an
                // exception.
                JobDetailPage.IsBusy = false;
            }
            

        }

        /// <summary>
        /// Drops all candidates, along with their selection flags, and hides the ad hoc list
        /// without adding anything.
        /// </summary>
        public void CancelAddTask()
        {
            AdHocJobItems.Clear();
            JobDetailPage.ShowAdhocList = false;
        }

        /// <summary>
        /// With a null filter this lists top-level tasks and sets; with a set it lists the
        /// appendable tasks of that set. The list is hidden while it is rebuilt and shown again
        /// only if it has entries; otherwise an info alert appears. The method is async void, so
        /// callers go on before it finishes.
        /// </summary>
        public async void ShowAdhocItemList(JobTaskSet taskSetFilter = null)
        {
            JobDetailPage.ShowAdhocList = false;
            await GenerateAdhocItemsCollection(taskSetFilter);
            if (AdHocJobItems.Any())
            {
                JobDetailPage.ShowAdhocList = true;
            }
            else
            {
                await JobDetailPage.PageDialogService.DisplayAlertAsync("Info", "There is no adhoc items available .", "OK");
            }
        }

        /// <summary>
        /// Rebuilds AdHocJobItems from the job's workflow, using only workflow items that allow
        /// appending. Example: for workflow items A (a task in no set), B (a set whose id is 7) and
        /// C (a task in set 7), a null filter yields A and B, and a filter whose WorkflowItem_Id is
        /// 7 yields only C. Sets are never listed when a filter is given.
        /// </summary>
        private async Task GenerateAdhocItemsCollection(JobTaskSet taskSetFilter = null)
        {
            AdHocJobItems.Clear();
            Workflow wf = await JobDetailPage.WfDataStore.GetItemAsync(JobModel.Job?.WorkflowId?.ToString());
            if (wf != null && wf.WorkflowItems != null && wf.WorkflowItems.Any())
            {
                wf.WorkflowItems.ForEach(a =>
                {
                    if (a.CanAppend)
                    {
                        if (taskSetFilter != null)
                        {
                            // show tasks in set
                            if (a is WorkflowTask wft && wft.WorkflowTaskSetId != null && wft.WorkflowTaskSetId == taskSetFilter.WorkflowItem_Id)
                            {
                                JobItem item = CreateNewTask(wft, taskSetFilter);
                                if (item != null)
                                {
                                    // Plain tasks open through OnViewTaskItem, while sets (below)
                                    // open through ShowTaskSetOptions.
                                    AdHocJobItems.Add(new JobTaskModel(item) { ViewTaskItemsCommand = new Command<JobTaskModel>(OnViewTaskItem) });
                                }
                            }
                        }
                        else if (a is WorkflowTask wft1 && wft1.WorkflowTaskSetId == null)
                        {
                            // show tasks not in a set                            
                            JobItem item = CreateNewTask(a);
                            if (item != null)
                            {
                                AdHocJobItems.Add(new JobTaskModel(item) { ViewTaskItemsCommand = new Command<JobTaskModel>(OnViewTaskItem) });
                            }
                        }
                        else if (a is WorkflowTaskSet)
                        {
                            // always show sets
                            JobItem item = CreateNewTask(a);
                            if (item != null)
                            {
                                AdHocJobItems.Add(new JobTaskModel(item) { ViewTaskItemsCommand = new Command<JobTaskModel>(ShowTaskSetOptions) });
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Builds an unsaved JobTask or JobTaskSet from a workflow definition, with a new id,
        /// IsAdHoc set and one shared timestamp for the item and its task items. Any other kind of
        /// workflow item returns null. Guid.Parse on JobModel.Id throws if that id isn't a Guid.
        /// </summary>
        private JobItem CreateNewTask(WorkflowItem wfItem, JobTaskSet parentTaskSet = null)
        {
            DateTime timestamp = DateTime.UtcNow;
            if (wfItem is WorkflowTask task)
            {
                JobItem item = new JobTask
                {
                    State = TaskState.NOTSTARTED,
                    Job = JobModel.Job,
                    Id = Guid.NewGuid(),
                    WorkflowItem = task,
                    Name = task.Name,
                    JobId = Guid.Parse(JobModel.Id),
                    Sequence = wfItem.Sequence,
                    TaskItems = CreateNewTaskItems(task.WorkflowTaskItems, timestamp),
                    CreatedBy = CurrentUser?.Id,
                    ModifiedBy = CurrentUser?.Id,
                    GPS = new AlviLin.DataDomain.Common.Models.Spatial.GeoPoint(),
                    IsAdHoc = true,
                    TaskKey = task.TaskKey,
                    WorkflowItem_Id = task.Id,
                    ModifiedTime = timestamp,
                    CreatedTime = timestamp,
                    JobTaskSet = null,
                    JobTaskSetId = parentTaskSet?.Id,

                };

                // Only tasks with an asset type filter get an asset. For a task inside a set, the
                // set's asset becomes the parent of the new asset.
                if (task.AssetTypeFilter != null)
                {
                    Asset asset = CreateAsset(task, parentTaskSet?.AssetId); 
                    item.Asset = asset;
                    item.AssetId = asset.Id;
                }

                return item;
            }
            else if (wfItem is WorkflowTaskSet set)
            {
                JobTaskSet taskSet = new JobTaskSet
                {                    
                    Id = Guid.NewGuid(),
                    Job = JobModel.Job,
                    WorkflowItem = set,
                    Name = set.Name,
                    JobId = Guid.Parse(JobModel.Id),
                    Sequence = wfItem.Sequence,
                    TaskItems = CreateNewTaskItems(set.WorkflowTaskItems, timestamp),
                    CreatedBy = CurrentUser?.Id,
                    ModifiedBy = CurrentUser?.Id,
                    GPS = new AlviLin.DataDomain.Common.Models.Spatial.GeoPoint(),
                    IsAdHoc = true,
                    TaskKey = set.TaskKey,
                    WorkflowItem_Id = set.Id,
                    ModifiedTime = timestamp,
                    CreatedTime = timestamp,
                    JobTasks = new List<JobTask>(),
                };

                // A set's asset has no parent; the assets of its default subtasks are attached
                // under it in the recursive calls below.
                if (set.AssetTypeFilter != null)
                {
                    Asset asset = CreateAsset(wfItem, null);
                    taskSet.Asset = asset;
                    taskSet.AssetId = asset.Id;
                }

                // Only default member tasks are created along with the set, each through a
                // recursive call with this set as parent, so their JobTaskSetId points at it.
                // Other member tasks can be added later through the set's "Add Task" option.
                if (set.Tasks != null && set.Tasks.Any())
                {
                    foreach (WorkflowTask setTask in set.Tasks)
                    {
                        if(setTask.IsDefault)
                        {
                            JobItem subTask = CreateNewTask(setTask, taskSet);
                            if (subTask != null)
                            {
                                // The cast holds because a WorkflowTask argument always produces a
                                // JobTask from the first branch.
                                taskSet.JobTasks.Add((JobTask)subTask);
                            }
                        }
                        
                    }
                }

                return taskSet;
            }
            return null;
        }

        /// <summary>
        /// Creates an unsaved asset of the workflow item's asset type, tied to the job by JobId,
        /// and fills its attributes from the type's attribute definitions.
        /// </summary>
        private Asset CreateAsset(WorkflowItem wfItem, Guid? parentAssetId)
        {
            DateTime timestamp = DateTime.UtcNow;

            Asset newAsset = new Asset
            {
                Id = Guid.NewGuid(),
                AssetType = wfItem.AssetTypeFilter,
                Attributes = new List<AssetAttribute>(),
                CreatedBy = CurrentUser?.Id,
                ModifiedBy = CurrentUser?.Id,
                ModifiedTime = timestamp,
                CreatedTime = timestamp,
                SubAssets = new List<Asset>(),
                Job = null,
                JobId = Guid.Parse(JobModel.Id),
                IsDeleted = false,
                AssetTypeId = wfItem.AssetTypeFilter?.Id,
            };

            // Left unset for set-level assets, which pass null.
            if(parentAssetId.HasValue)
            {
                newAsset.ParentAssetId = parentAssetId;
            }

            // Replaces the empty list from the initializer. The copies read newAsset.Id, so the id
            // must already be assigned, as it is above.
            newAsset.Attributes = CreateAssetTypeAttributes(wfItem.AssetTypeFilter?.Attributes, newAsset);

            return newAsset;
        }

        /// <summary>
        /// Copies each asset type attribute's name, default value and type into a new
        /// AssetAttribute linked by AssetId. A type with two attributes gives two new attributes
        /// with fresh ids, and a null or empty input gives an empty list.
        /// </summary>
        private ICollection<AssetAttribute> CreateAssetTypeAttributes(ICollection<AssetTypeAttribute> attributes, Asset asset)
        {
            ICollection<AssetAttribute> assetAttributes = new List<AssetAttribute>();

            DateTime timestamp = DateTime.UtcNow;


            if (attributes != null && attributes.Any())
            {
                foreach (AssetTypeAttribute attribute in attributes)
                {
                    AssetAttribute newAttribute = new AssetAttribute
                    {
                        Id = Guid.NewGuid(),
                        AssetId = asset?.Id,
                        Asset = null,
                        CreatedTime = timestamp,
                        CreatedBy = CurrentUser?.Id,
                        ModifiedTime = timestamp,
                        ModifiedBy = CurrentUser?.Id,
                        IsDeleted = false,
                        Name = attribute.Name,
                        Value = attribute.Value,
                        Type = attribute.Type,
                    };
                    assetAttributes.Add(newAttribute);
                }

            }

            return assetAttributes;
        }

        /// <summary>
        /// Copies each workflow task item into a new job task item holding the default value, ids
        /// of related lists and control types without the objects, and the given timestamp. The
        /// input must not be null, since Any() throws on a null collection; an empty collection
        /// gives an empty list.
        /// </summary>
        private ICollection<JobTaskItem> CreateNewTaskItems(ICollection<WorkflowTaskItem> objWorkflowTaskItems, DateTime timestamp)
        {
            List<JobTaskItem> newItems = new List<JobTaskItem>();
            if (objWorkflowTaskItems.Any())
            {
                foreach (WorkflowTaskItem x in objWorkflowTaskItems)
                {
                    var item = new JobTaskItem
                    {
                        Id = Guid.NewGuid(),
                        Value = x.DefaultValue,
                        Name = x.Name,
                        Sequence = x.Sequence,
                        ValidValueListId = x.ValidValueList?.Id,
                        ValidValueList = null,
                        DisplayedControlTypeId = x.DisplayedControlType?.Id,
                        DisplayedControlType = null,
                        ModifiedBy = CurrentUser?.Id,
                        CreatedBy = CurrentUser?.Id,
                        Label = x.Label,
                        ParentVVLOptionFilter = x.ParentVVLOptionFilter,
                        Suffix = x.Suffix,
                        TaskItemKey = x.TaskItemKey,
                        IsHidden = false,
                        ModifiedTime = timestamp,
                        CreatedTime = timestamp,
                        WorkflowTaskItemId = x.Id,
                    };

                    newItems.Add(item);
                }

            }
            return newItems;
        }

        /// <summary>
        /// Command of ad hoc list entries. It first hides the task items view (which restores the
        /// add-task toolbar). Ad hoc sets are offered "Add Task" and "Delete", ad hoc tasks only
        /// "Delete", and items that are not ad hoc are opened directly with ViewTask.
        /// </summary>
        public async void OnViewTaskItem(JobTaskModel taskModel)
        {
            IsDisplayTaskItems = false;
            if (taskModel.IsAdHoc)
            {
                List<string> ac = new List<string>
                {
                    "Add Task",
                    "Delete",
                };
                // Index 0 is "Add Task", so a plain ad hoc task is left with only "Delete".
                if (!taskModel.IsTaskSet)
                    ac.RemoveAt(0);

                string action = await JobDetailPage.PageDialogService.DisplayActionSheetAsync("Options", null, null, ac.ToArray());

                // No cancel button text is passed, so a dismissed sheet can come back null or
                // empty; both, and "Cancel", do nothing.
                if (!string.IsNullOrEmpty(action) && !action.Equals("Cancel"))
                {
                    switch (action)
                    {
                        case "Add Task":
                            if(taskModel.Task is JobTaskSet taskSet)
                            {
                                ShowAdhocItemList(taskSet);
                            }                           
                            break;
                        case "Delete":
                            await DeleteItem(taskModel);
                            break;
                    }
                }
            }
            else
            {
                await ViewTask(taskModel);
            }

        }

        /// <summary>
        /// Options per item: an ad hoc set gets Add Task and Delete, a set that isn't ad hoc gets
        /// Add Task, an ad hoc task gets Delete. A task that is neither returns false without any
        /// dialog so the caller can handle it. Otherwise it returns true whatever was picked.
        /// </summary>
        public async Task<bool> ShowAdHocOptions(JobTaskModel taskModel)
        {
            List<string> ac = new List<string>
            {
                "Add Task",
                "Delete",
            };
            if (!taskModel.IsTaskSet)
            {
                if (taskModel.IsAdHoc)
                {
                    ac.RemoveAt(0);
                }
                else
                {
                    return false;
                }
            }
            else if (!taskModel.IsAdHoc)
            {
                // Index 1 is "Delete", so sets that came from the workflow itself can only be
                // extended, not deleted here.
                ac.RemoveAt(1);
            }

            string action = await JobDetailPage.PageDialogService.DisplayActionSheetAsync("Options", null, null, ac.ToArray());

            if (!string.IsNullOrEmpty(action) && !action.Equals("Cancel"))
            {
                switch (action)
                {
                    case "Add Task":
                        if (taskModel.Task is JobTaskSet taskSet)
                        {
                            ShowAdhocItemList(taskSet);
                        }
                        break;
                    case "Delete":
                        await DeleteItem(taskModel);
                        break;
                    case "View Task":
                        if (taskModel.IsTask)
                        {
                            await ViewTask(taskModel);
                        }
                        break;

                }
            }

            return true;
        }

        /// <summary>
        /// View a JobTask
        /// </summary>
        /// <param name="taskModel"></param>
        /// <returns></returns>
        public async Task ViewTask(JobTaskModel taskModel)
        {
            // If the assigned-user check fails, nothing is changed: no selection, busy flag or
            // loading.
            if (!await JobDetailPage.ValidateAssignedUser())
            {
                return;
            }
            SelectedTask = taskModel;
            ViewModelBase.LogTaskTiming(SelectedTask.Task, true);

            JobDetailPage.IsBusy = true;

            JobDetailPage.TaskItemsViewModel.ShowSignBox = false;

            // Yields so the busy indicator and the hidden signature box can render before the
            // loading starts.
            await Task.Delay(40);

            try
            {
                // Rule outputs from a previously opened task are dropped so CompleteTaskAction
                // acts only on what this task's rules produce.
                WorkflowItemIdsToAdd.Clear();
                WorkflowItemIdsToDelete.Clear();

                SelectedTask.UpdatedJobAttributes.Clear();
                SelectedTask.UpdatedAssetAttributes.Clear();

                JobDetailPage.TaskItemsViewModel.ShowAttachment = false;
                JobDetailPage.TaskItemsViewModel.ShowItemsList = true;
                ResetObjects();
                // Rules are looked up by the task's workflow item id and kept in TaskRules for all
                // later item events.
                TaskRules = await JobDetailPage.WfDataStore.GetTaskRules(SelectedTask.Task.WorkflowItem_Id);

                ICollection<JobTaskItem> taskItems = await JobDetailPage.JobItemDataStore.GetJobTaskItems(SelectedTask.Task);

                //do not load temp taskitems older than current synced data

                ICollection<TempOfflineModel> syncedItems = await JobDetailPage.JobItemDataStore.GetTempTaskItems(SelectedTask.Task.Id, Processed);
                if (syncedItems.Any())
                {
                    if (await JobDetailPage.JobItemDataStore.ApplyTaskItemChanges(syncedItems, JobDetailPage.IsSyncRunning()))
                    {
                        List<Guid> ids = syncedItems.Select(a => a.Id).ToList();
                        foreach (JobTaskItem item in taskItems.Where(a => ids.Contains(a.Id)))
                        {
                            TempOfflineModel temp = syncedItems.FirstOrDefault(a => a.Id == item.Id);
                            if(temp != null && temp.ModifiedTime >= item.ModifiedTime)
                            {
                                item.Value = temp.Data;
                            }
                        }
                    }
                }

                

                // The loaded items are attached before mapping so that attachments and item models
                // are built from them.
                SelectedTask.Task.TaskItems = taskItems;
                JobDetailPage.TaskItemsViewModel.RefreshAttachments(SelectedTask);
                await MapTaskItemsToModel(SelectedTask.Task.TaskItems, SelectedTask.Task.WorkflowItem);

                // The job detail view is hidden only on the switch from job view to task view, not
                // when moving from one task to another.
                if (!IsDisplayTaskItems)
                {
                    JobDetailPage.JobDetailsViewModel.IsDisplayJob = false;
                }

                // Showing task items also reduces the toolbar to the close button through the
                // property setter.
                IsDisplayTaskItems = true;

                // Copies the assigned user and status from the underlying Job into the page model
                // before the task start rules are evaluated against it.
                JobDetailPage.JobModel.AssignedUserId = JobDetailPage.JobModel.Job.AssignedUserId;
                JobDetailPage.JobModel.CurrentStatusId = $"{JobDetailPage.JobModel.Job.CurrentStatusId}";
                
                // Keeps the job's own item list in step with the freshly loaded task items.
                var jobItem = JobDetailPage.JobModel.Job.JobItems.FirstOrDefault(a => a.Id == SelectedTask.Task.Id);
                if(jobItem != null)
                {
                    jobItem.TaskItems = taskItems;
                }

                JobDetailPage.TaskRuleService.CurrentTask = SelectedTask;
                // Rule evaluation at task start works on the new item models and reports through
                // three callbacks: attribute changes go to the selected task, and workflow item
                // ids go to the add and delete lists.
                JobDetailPage.TaskRuleService.EvalTaskStart(JobDetailPage.JobModel, TaskRules, JobDetailPage.TaskItemsViewModel.SelectedTaskItems, UpdateAttributes, AddWfItemAction, DeleteWfItemAction);
            }
            catch (Exception e)
            {
                JobDetailPage.Logger.Error($"ViewTask Failed : {e}");
                // Failures are logged and tracked with the task id rather than rethrown, so the
                // view stays open with whatever was loaded.
                JobDetailPage.Logger.TrackError(e, new Dictionary<string, string>
                {
                    { "Method", "ViewTask" },
                    { "User", CurrentUser?.UserName },
                    { "TaskId", SelectedTask.Id }
                });
            }
            finally
            {
                // Runs whether loading worked or not, so the busy flag always clears.
                JobDetailPage.Logger.TrackEvent($"View Task Item", new object[] { CurrentUser?.UserName });
                JobDetailPage.IsBusy = false;
            }
        }

        /// <summary>
        /// FirstOrDefault returns 0 when the id is absent, so a positive id is added only once.
        /// Example: with {5} in the list, 5 yields 5 and is skipped, while 8 yields 0 and is added.
        /// </summary>
        private void DeleteWfItemAction(long itemId)
        {
            if (WorkflowItemIdsToDelete.FirstOrDefault(a => a == itemId) <= 0)
            {
                WorkflowItemIdsToDelete.Add(itemId);
            }
        }

        /// <summary>
        /// Same check as DeleteWfItemAction, applied to the add list.
        /// </summary>
        private void AddWfItemAction(long itemId)   
        {
            if (WorkflowItemIdsToAdd.FirstOrDefault(a => a == itemId) <= 0)
            {
                WorkflowItemIdsToAdd.Add(itemId);
            }
        }

        /// <summary>
        /// Keeps one entry per attribute id on the selected task: a repeated id only overwrites the
        /// stored Value, and a new id adds the object. Types other than job and asset attributes
        /// are ignored.
        /// </summary>
        private void UpdateAttributes(IDataAttribute obj)
        {
            if (obj is JobAttribute ja)
            {
                JobAttribute t = SelectedTask.UpdatedJobAttributes.FirstOrDefault(a => a.Id == ja.Id);
                if(t != null)
                {
                    t.Value = ja.Value;
                }
                else
                {
                    SelectedTask.UpdatedJobAttributes.Add(ja);
                }
            }
            else if (obj is AssetAttribute aa)
            {
                AssetAttribute c = SelectedTask.UpdatedAssetAttributes.FirstOrDefault(a => a.Id == aa.Id);
                if (c != null)
                {
                    c.Value = aa.Value;
                }
                else
                {
                    SelectedTask.UpdatedAssetAttributes.Add(aa);
                }
            }
        }

        /// <summary>
        /// Applies the rule outputs gathered since ViewTask. Deletions run first, then additions.
        /// It sets the busy flag, and DeleteItem or AddSelectedTask resets it when they run.
        /// </summary>
        public async Task CompleteTaskAction()
        {
            JobDetailPage.IsBusy = true;
            if (WorkflowItemIdsToDelete.Any())
            {
                foreach (long id in WorkflowItemIdsToDelete)
                {
                    // For each id, a matching item in state NONE is tried first. If there is none,
                    // or it isn't ad hoc, any other matching item is tried. Only ad hoc items are
                    // deleted, without asking.
                    JobTaskModel item = JobDetailPage.JobModel.JobItems.FirstOrDefault(a => a.WorkflowItemId == id && a.State == TaskState.NONE);
                    if (item != null && item.IsAdHoc)
                    {
                        await DeleteItem(item,forceDelete: true);
                    }
                    else
                    {
                        item = JobDetailPage.JobModel.JobItems.FirstOrDefault(a => a.WorkflowItemId == id && a.State != TaskState.NONE);
                        if (item != null && item.IsAdHoc)
                        {
                            await DeleteItem(item, forceDelete: true);
                        }
                    }

                }
            }

            if (WorkflowItemIdsToAdd.Any())
            {
                // When the open task belongs to a set found among the job's items, the set's
                // candidate tasks are built and the requested ids are ticked and added there
                // first.
                if(SelectedTask.Task is JobTask jt && jt.JobTaskSetId != null && JobModel.Job.JobItems.FirstOrDefault(a => a.Id == jt.JobTaskSetId) is JobTaskSet set && set != null)
                {
                    //if it is subtask in set, lets load set and append subtaks to set and refresh local collection
                    await GenerateAdhocItemsCollection(set); //get all tasks in set

                    if (AdHocJobItems.Any())
                    {
                        foreach (long id in WorkflowItemIdsToAdd) //get the ids of allowed tasks from dialog
                        {
                            var item = AdHocJobItems.FirstOrDefault(a => a.WorkflowItemId == id);
                            if (item != null)
                            {
                                item.IsSelected = true;
                            }
                        }

                        await AddSelectedTask();
                    }

                }

                AdHocJobItems.Clear();
                // The top-level candidates are then built and ticked the same way. Example: ids
                // {12, 30}, where 12 is a task of the current set and 30 a top-level task, add 12
                // in the set pass and 30 in this pass.
                await GenerateAdhocItemsCollection();

                if (AdHocJobItems.Any())
                {
                    foreach (long id in WorkflowItemIdsToAdd) //get the ids of tasks from dialog adhoc list
                    {
                        var item = AdHocJobItems.FirstOrDefault(a => a.WorkflowItemId == id);
                        if (item != null)
                        {
                            item.IsSelected = true;
                        }
                    }
                    await AddSelectedTask();
                }
            }
        }

        /// <summary>
        /// A null forceDelete asks for confirmation. true deletes without asking, and false skips
        /// the delete. After a successful store delete the job's items are reloaded and the
        /// displayed list is rebuilt.
        /// </summary>
        public async Task DeleteItem(JobTaskModel taskModel, bool? forceDelete = null)
        {
            var ask = forceDelete ?? await JobDetailPage.PageDialogService.DisplayAlertAsync("Confirmation", "Are you sure you want to delete \n'" + taskModel.Name + "'?", "YES", "NO");
            if (ask)
            {
                JobDetailPage.IsBusy = true;
                await Task.Delay(10);

                    if (await JobDetailPage.JobItemDataStore.DeleteItemAsync(taskModel.Task))
                    {
                        var results = await JobDetailPage.JobItemDataStore.GetJobItems(taskModel.Task.Job);
                        if (results != null)
                        {
                            JobModel.Job.JobItems = results;
                            JobModel.JobItems.Clear();
                            JobDetailPage.MapJobItemsToTask(JobModel, results);
                        }
                        // Assets are refreshed after any successful delete, even when reloading
                        // the items returned null.
                        RefreshAssets(JobModel);
                    }                

                    JobDetailPage.IsBusy = false;
            }
        }

        /// <summary>
        /// Fire-and-forget refresh: it loads assets for the Job of the JobModel property and hands
        /// them, with the given model, to the page.
        /// </summary>
        private async void RefreshAssets(JobDetailModel jobModel)
        {
            ICollection<Asset> assets = await JobDetailPage.JobDataStore.GetJobAssets(JobModel.Job);
            JobDetailPage.RefreshAssets(jobModel, assets);
        }

        /// <summary>
        /// Options for set entries: ad hoc sets may get tasks added or be deleted, while sets from
        /// the workflow may only get tasks added. Null models and plain tasks show nothing.
        /// </summary>
        public async void ShowTaskSetOptions(JobTaskModel taskModel)
        {
            if (taskModel != null && taskModel.IsTaskSet)
            {
                string[] actions;
                if (taskModel.IsAdHoc)
                {
                    actions = new string[]{
                        "Add Task",
                        "Delete"
                    };
                }
                else
                {
                    actions = new string[]
                    {
                        "Add Task"
                    };
                }


                var action = await JobDetailPage.PageDialogService.DisplayActionSheetAsync("Options", null, null, actions);

                // A dismissed sheet that returns null passes this check and falls to the default
                // branch, so it too does nothing.
                if (action != "Cancel")
                {
                    switch (action)
                    {
                        case "Add Task":
                            if (taskModel.Task is JobTaskSet taskSet)
                            {
                                ShowAdhocItemList(taskSet);
                            }
                            break;
                        case "Delete":
                            await DeleteItem(taskModel);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Fills the selected task's allowed statuses from the workcycle. The current status is
        /// found by name, ignoring case. If it has transitions, the list is the current status
        /// followed by the transition targets ordered by Sequence; otherwise every workcycle status
        /// is allowed. Example: Open(1), Working(2), Done(3) with Open→Done gives [Open, Done].
        /// </summary>
        private void GetAllowedStatuses()
        {
            SelectedTask.AllowedStatuses.Clear();

            var ws = JobModel.Job.Workflow?.Workcycle?.WorkCycleStatuses;
            var ss = ws?.FirstOrDefault(a => a.Name.Equals(JobModel.CurrentStatus ?? "", StringComparison.OrdinalIgnoreCase));
            // An unknown current status yields no transitions, which takes the branch that allows
            // every status; with no workcycle statuses the list stays empty.
            ICollection<WorkCycleTransition> transitions = ss?.Transitions ?? new List<WorkCycleTransition>();
            if (ws != null)
            {
                if (transitions.Any())
                {
                    if (ss != null)
                    {
                        SelectedTask.AllowedStatuses.Add(ss); //atleas need current status
                    }
                    var result = ws.Where(a => transitions.Select(x => x.WorkCycleStatusToId).Contains(a.Id)).OrderBy(a => a.Sequence).ToList();
                    if (result.Any())
                    {
                        foreach (WorkCycleStatus item in result)
                        {
                            SelectedTask.AllowedStatuses.Add(item);
                        }
                    }
                }
                else
                {
                    foreach (WorkCycleStatus item in ws)
                    {
                        SelectedTask.AllowedStatuses.Add(item);
                    }
                }
                
            }
        }

        /// <summary>
        /// Rebuilds the page's item models for the selected task in sequence order. Each item is
        /// aligned with its workflow definition, its control type resolved, its display value and
        /// lookup lists prepared and its validation rules attached. Cascading lists are filtered in
        /// a second pass once every model exists.
        /// </summary>
        private async Task MapTaskItemsToModel(ICollection<JobTaskItem> items, WorkflowItem wfItem)
        {
            if (JobDetailPage.TaskItemsViewModel.SelectedTaskItems.Any())
            {
                JobDetailPage.TaskItemsViewModel.SelectedTaskItems.Clear();
                // Yields after clearing so the view can drop the old item models before new ones
                // are added.
                await Task.Delay(10);
            }
            GetAllowedStatuses();
            List<UserModel> users = new List<UserModel>(); //add empty option
            // A first entry with a null Id lets the assignee picker offer removing the assigned
            // user; its label is split across first and last name.
            users.Add(new UserModel(null) { Id = null, FirstName = "[Remove Assigned", LastName = "User]" });
            users.AddRange((await JobDetailPage.JobItemDataStore.GetUsers()).OrderBy(a => a.FirstName).Select(a => new UserModel(a)).ToList());
            foreach (JobTaskItem i in items.OrderBy(a => a.Sequence).ToList())
            {
                // The definition comes from the item's own navigation property, or else from the
                // workflow item, matched by id or by task item key ignoring case.
                WorkflowTaskItem wti = i.WorkflowTaskItem ?? wfItem?.WorkflowTaskItems?.FirstOrDefault(a => a.Id == i.WorkflowTaskItemId || a.TaskItemKey.Equals(i.TaskItemKey, StringComparison.OrdinalIgnoreCase));
                if (wti != null)
                {
                    i.Name = wti.Name;
                    i.ParentVVLOptionFilter = wti.ParentVVLOptionFilter;
                    i.Sequence = wti.Sequence;
                    i.Label = wti.Label;
                    i.Suffix = wti.Suffix;
                    if (i.ValidValueListId != wti.ValidValueListId)
                        i.ValidValueListId = wti.ValidValueListId;
                    i.ValidValueListId = wti.ValidValueListId;
                    if (i.DisplayedControlTypeId != wti.DisplayedControlTypeId)
                    {
                        var x = i;
                        // The control type is reloaded only when its id differs from the
                        // definition's. If the store returns null, the old object stays and the id
                        // is taken back from it.
                        x.DisplayedControlType = await JobDetailPage.JobItemDataStore.GetControlType(wti.DisplayedControlTypeId) ?? i.DisplayedControlType;
                        i.DisplayedControlTypeId = i.DisplayedControlType?.Id;
                    }

                    if (i.WorkflowTaskItem == null)
                    {
                        // A stub with only id and key is enough here, since the rules match on the
                        // key.
                        i.WorkflowTaskItem = new WorkflowTaskItem { Id = wti.Id, TaskItemKey = wti.TaskItemKey };
                        i.WorkflowTaskItemId = wti.Id;
                    }

                }// rules uses task item key as well
                else
                {
                    var x = i;
                    // Without a definition, the control type is loaded from the item's own id and
                    // a stub definition is attached when a workflow task item id exists.
                    x.DisplayedControlType = await JobDetailPage.JobItemDataStore.GetControlType(i.DisplayedControlTypeId);
                    if(i.WorkflowTaskItemId.HasValue)
                    {
                        i.WorkflowTaskItem = new WorkflowTaskItem() { Id = i.WorkflowTaskItemId.Value, TaskItemKey = i.TaskItemKey };
                    }
                }

                // The control type name drives the branches below, and an item without a control
                // type takes none of them.
                string controlType = i.DisplayedControlType?.Name ?? "";

                ValidValueListItem item = null;
                // Lookup options are ordered by ItemOrder; items without a valid value list get an
                // empty list.
                List<ValidValueListItem> lookups = i.ValidValueList?.ValidValueListItems?.OrderBy(a => a.ItemOrder).ToList();
                if (lookups == null) lookups = new List<ValidValueListItem>();

                WorkCycleStatus s = null;
                if (controlType.Equals("JOBSTATUS", StringComparison.OrdinalIgnoreCase))
                {
                    // Status items store a status id. An unparsable value becomes 0 and selects
                    // only a status with id 0; otherwise no status is selected.
                    long.TryParse(i.Value, out long statusId);
                    s = SelectedTask.AllowedStatuses.FirstOrDefault(x => x.Id == statusId);
                }
                else if (lookups.Any())
                {
                    foreach(ValidValueListItem x in lookups)
                    {
                        // The first option whose ItemValue equals the stored value, ignoring case,
                        // becomes the preselected option.
                        if(x.ItemValue.Equals(i.Value, StringComparison.OrdinalIgnoreCase))
                        {
                            item = x;
                            break;
                        }
                    }
                }


                // Add job tasks items as ValidationModel so we can validate input
                JobTaskItemModel validationItem = new JobTaskItemModel(i, CurrentUser)
                {
                    JobStatus = s,
                    ShowSignatureBox = OnShowSignBox,
                    ShowBarcodeScanner = OnShowBarcodeScanner,
                    ItemFocused = OnItemFocused,
                    ItemUnFocused = OnItemUnFocused,
                    ItemSelectedChanged = OnSelectedItemChanged,
                    StartTaskProgress = OnStartTaskProgress,
                    ExecuteAllEvents = OnExecuteAllEvents,
                    ViewPhoto = OnViewPhoto,
                    HasBackButton = JobDetailPage.HasBackButton,
                    AllValidValueListItems = lookups,
                    TaskKey = SelectedTask.TaskKey,
                    TaskName = SelectedTask.Title,
                    SelectedItem = item,
                    FilePath = JobDetailPage.Environment.GetDownloadFolderPath(),
                    ItemValue = new AlviLin.Device.Foundation.Validation.ValidatableObject<string> { Value = i.Value ?? "" },
                    Settings = JobDetailPage.Settings,
                };

                if (controlType.Equals("PHOTOCAPTURE", StringComparison.OrdinalIgnoreCase) || controlType.Equals("SIGNATUREBOX", StringComparison.OrdinalIgnoreCase)) //show capture or sign button
                {
                    // Photo and signature items show their stored value as the photo path.
                    validationItem.Photo = validationItem.ItemValue.Value;
                }
                else if (controlType.Equals("JOBASSIGNEE", StringComparison.OrdinalIgnoreCase))
                {
                    validationItem.UserLookup = users;
                    // A selected user is looked up only when the value parses to a non-empty Guid;
                    // an empty value leaves the picker with no selection.
                    Guid.TryParse(validationItem.ItemValue.Value ?? "", out Guid id);
                    if (id != Guid.Empty)
                    {
                        UserModel user = users.FirstOrDefault(a => a.Id == i.Value);
                        validationItem.SelectedUser = user; // load user object based on id
                    }
                }
                else if (controlType.Equals("JOBSTATUS", StringComparison.OrdinalIgnoreCase))
                {
                    // Status pickers offer only the statuses allowed for the current status, as
                    // computed in GetAllowedStatuses.
                    foreach (WorkCycleStatus status in SelectedTask.AllowedStatuses)
                    {
                        validationItem.JobStatuses.Add(status);
                    }
                }
                else if (controlType.Equals("DATEPICKER", StringComparison.OrdinalIgnoreCase))
                {
                    validationItem.DateDisplay = DateValueConverter.GetDatePartFromUtc(validationItem.ItemValue.Value);
                }
                else if (controlType.Equals("TIMEPICKER 12HR", StringComparison.OrdinalIgnoreCase) || controlType.Equals("TIMEPICKER 24HR", StringComparison.OrdinalIgnoreCase))
                {
                    // The stored value is read as a date, converted to local time and reduced to
                    // the time of day.
                    if (!string.IsNullOrEmpty(validationItem.ItemValue.Value))
                    {
                        DateTime? dtv = DateValueConverter.ConvertToLocalDate(validationItem.ItemValue.Value);
                        TimeSpan? ts = dtv?.TimeOfDay;
                        if (ts != null) validationItem.TimeValue = ts.Value;
                    }
                    // DateTime.MinValue.TimeOfDay is zero, so a value that is missing and one that
                    // is exactly 00:00 local are both marked as not set.
                    if (validationItem.TimeValue == DateTime.MinValue.TimeOfDay)
                        validationItem.NotSet = true;
                }

                if (wti != null)
                {
                    // The default value is used only when the item is empty. OrigValue gets it
                    // too, so the original and current values start out equal.
                    if (string.IsNullOrEmpty(i.Value) && !string.IsNullOrEmpty(wti.DefaultValue))
                    {
                        validationItem.ItemValue.Value = wti.DefaultValue;
                        validationItem.OrigValue = wti.DefaultValue;
                    }

                    // Each workflow validation rule becomes the matching device rule on the item
                    // value, and rule types not listed here are skipped. The message is prefixed
                    // with the item name, so "Meter" with "is required" becomes "Meter : is
                    // required".
                    foreach (InputValidationRule rule in wti.ValidateRules)
                    {
                        if (rule is AlviLin.DataDomain.Common.Models.ValidationRules.RequiredValidationRule)
                        {
                            validationItem.ItemValue.Validations.Add(new AlviLin.Device.Foundation.Validation.IsRequiredRule<string>
                            {
                                ValidationMessage = $"{wti.Name} : " + rule.ValidationMessage,
                                ValidationMode = rule.ValidationMode
                            });
                        }
                        else if (rule is MaxLengthValidationRule max)
                        {
                            validationItem.ItemValue.Validations.Add(new AlviLin.Device.Foundation.Validation.MaxLengthRule<string>
                            {
                                ValidationMessage = $"{wti.Name} : " + rule.ValidationMessage,
                                MaxLength = max.MaxLength,
                                ValidationMode = rule.ValidationMode
                            });
                        }
                        else if (rule is MinLengthValidationRule min)
                        {
                            validationItem.ItemValue.Validations.Add(new AlviLin.Device.Foundation.Validation.MinLengthRule<string>
                            {
                                ValidationMessage = $"{wti.Name} : " + rule.ValidationMessage,
                                MinLength = min.MinLength,
                                ValidationMode = rule.ValidationMode
                            });
                        }
                        else if (rule is AlviLin.DataDomain.Common.Models.ValidationRules.AlphaNumericOnlyValidationRule)
                        {
                            validationItem.ItemValue.Validations.Add(new AlviLin.Device.Foundation.Validation.AlphaNumericRule<string>
                            {
                                ValidationMessage = $"{wti.Name} : " + rule.ValidationMessage,
                                ValidationMode = rule.ValidationMode
                            });
                        }
                        else if (rule is AlviLin.DataDomain.Common.Models.ValidationRules.AlphaOnlyValidationRule)
                        {
                            validationItem.ItemValue.Validations.Add(new AlviLin.Device.Foundation.Validation.AlphaOnlyRule<string>
                            {
                                ValidationMessage = $"{wti.Name} : " + rule.ValidationMessage,
                                ValidationMode = rule.ValidationMode
                            });
                        }
                        else if (rule is AlviLin.DataDomain.Common.Models.ValidationRules.NumbersOnlyValidationRule)
                        {
                            validationItem.ItemValue.Validations.Add(new AlviLin.Device.Foundation.Validation.NumericOnlyRule<string>
                            {
                                ValidationMessage = $"{wti.Name} : " + rule.ValidationMessage,
                                ValidationMode = rule.ValidationMode
                            });
                        }
                        else if (rule is RegexValidationRule regex)
                        {
                            validationItem.ItemValue.Validations.Add(new AlviLin.Device.Foundation.Validation.RegexRule<string>
                            {
                                ValidationMessage = $"{wti.Name} : " + rule.ValidationMessage,
                                RegularExpression = regex.RegExFormat,
                                ValidationMode = rule.ValidationMode
                            });
                        }
                        else if (rule is AlviLin.DataDomain.Common.Models.ValidationRules.StringLengthValidationRule strLen)
                        {
                            validationItem.ItemValue.Validations.Add(new AlviLin.Device.Foundation.Validation.StringLengthRule<string>
                            {
                                ValidationMessage = $"{wti.Name} : " + rule.ValidationMessage,
                                Operation = strLen.Operation,
                                Length1 = strLen.Length1,
                                Length2 = strLen.Length2,
                                ValidationMode = strLen.ValidationMode
                            });
                        }
                        else if (rule is AlviLin.DataDomain.Common.Models.ValidationRules.ValueRangeValidationRule valueRange)
                        {
                            validationItem.ItemValue.Validations.Add(new AlviLin.Device.Foundation.Validation.ValueRangeRule<string>
                            {
                                ValidationMessage = $"{wti.Name} : " + rule.ValidationMessage,
                                MinValue = valueRange.MinValue,
                                MaxValue = valueRange.MaxValue,
                                ValidationMode = valueRange.ValidationMode
                            });
                        }
                        else if (rule is AlviLin.DataDomain.Common.Models.ValidationRules.CompareFieldsValidationRule compare)
                        {
                            // The compare rule gets the job data store plus the current items and
                            // task, so it can read fields of this task or other tasks of the same
                            // job.
                            validationItem.ItemValue.Validations.Add(new AlviLin.Device.Foundation.Validation.CompareFieldRule<string>(JobDetailPage.JobDataStore)
                            {
                                ValidationMessage = $"{wti.Name} : " + rule.ValidationMessage,
                                ValidationMode = rule.ValidationMode,
                                JobId = JobDetailPage.JobModel.Id,
                                CompareBySource = compare.CompareBySource,
                                CompareByTarget = compare.CompareByTarget,
                                CompareToTaskItemKey = compare.CompareToTaskItemKey,
                                CompareToTaskKey = compare.CompareToTaskKey,
                                SecondaryCompareToTaskItemKey = compare.SecondaryCompareToTaskItemKey,
                                SecondaryCompareToTaskKey = compare.SecondaryCompareToTaskKey,
                                Operation = compare.Operation,
                                CurrentTaskItems = JobDetailPage.TaskItemsViewModel.SelectedTaskItems,
                                CurrentItem = validationItem,
                                CurrentTask = SelectedTask,
                            });
                        }
                    }
                }

                // Models are added in item sequence order, since the loop iterates the items
                // sorted by Sequence.
                JobDetailPage.TaskItemsViewModel.SelectedTaskItems.Add(validationItem);
            }

            // This runs after all models exist, so a child list finds its parent by item name
            // whatever their order. The filter is the parent's current value, and a missing parent
            // gives a null filter, which shows every option.
            foreach (JobTaskItemModel item in JobDetailPage.TaskItemsViewModel.SelectedTaskItems.OrderBy(a => a.Sequence).ToList())
            {
                if (item.TaskItem.ValidValueListId != null) // ParentVVLOptionFilter = Name of(parent object) : Child filter Applies
                {
                    //get the value for PARENTVVLOPTIONFIlTER and pass that to filter child
                    if (!string.IsNullOrEmpty(item.ParentVVLOptionFilter))
                    {
                        string filter = JobDetailPage.TaskItemsViewModel.SelectedTaskItems.FirstOrDefault(a => a.TaskItem.Name.Equals(item.ParentVVLOptionFilter, StringComparison.OrdinalIgnoreCase))?.ItemValue.Value;
                        CascadeList(item, filter);
                    }
                    else
                    {
                        CascadeList(item, null);
                    }
                }
            }

        }

        /// <summary>
        /// Downloads and opens the photo of an item. Paths that are null, three characters or
        /// shorter, or equal to the default photo are ignored. Example: a path ending in
        /// "photos/img01.png." loses the trailing dot, gives the name "img01.png" and the extension
        /// "png", and is saved under the fixed download name with ".png".
        /// </summary>
        private void OnViewPhoto(object sender, JobTaskItemModel e)
        {
            JobDetailPage.IsBusy = true;
            try
            {
                string url = e.Photo;

                if (url != null && url.Length > 3 && !url.Equals(JobTaskItemModel.DefaultPhoto))
                {
                    if (url.EndsWith("."))
                    {
                        url = url.Substring(0, url.Length - 1);
                    }
                    string name = url.Substring(url.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
                    if (name.StartsWith("http"))
                    {
                        // A name still starting with "http" is cut after its last '/', so a web
                        // address also yields just its file name.
                        name = name.Substring(name.LastIndexOfAny("/".ToCharArray()) + 1);
                    }
                    string ext = (name ?? "").Substring(name.LastIndexOf('.') + 1);
                    if (string.IsNullOrEmpty(ext))
                    {
                        ext = "jpg";
                    }
                   // The download isn't awaited, so the busy flag clears as soon as the call
                   // returns.
                   JobDetailPage.DownloadService.DownloadAndOpen(url, $"alvilin-item-photo-download.{ext}", true);
                    
                }
            }
            catch (Exception ee)
            {
                JobDetailPage.Logger.Error($"OnViewPhoto Failed: {ee}");
            }
            finally
            {
                JobDetailPage.IsBusy = false;
            }           
           
        }

        /// <summary>
        /// Runs every rule event of the task over all current item models; failures are only
        /// logged.
        /// </summary>
        private void OnExecuteAllEvents(object sender, JobTaskItemModel e)
        {
            try
            {
                JobDetailPage.TaskRuleService.EvalItemAllEvents(JobDetailPage.JobModel, TaskRules, JobDetailPage.TaskItemsViewModel.SelectedTaskItems);
            }
            catch (Exception ex)
            {
                JobDetailPage.Logger.Error($"OnExecuteAllEvents : {ex}");
            }
        }

        private void OnStartTaskProgress(object sender, JobTaskItemModel e)
        {
            // The first value change moves the task to INPROGRESS; later changes leave the state
            // as it is.
            if (SelectedTask.State != TaskState.INPROGRESS && e.ValueChanged)
            {
                SelectedTask.State = TaskState.INPROGRESS;
            }
        }

        /// <summary>
        /// Shows the scanner and records the target item model, then waits briefly before starting
        /// the scanner, so the scanner view is shown first.
        /// </summary>
        private async void OnShowBarcodeScanner(object sender, JobTaskItemModel e)
        {
            JobDetailPage.ShowScanner = true;
            JobDetailPage.TaskItemsViewModel.TargetItem = e;
            await Task.Delay(100);
            JobDetailPage.Scanner?.StartScanner?.Invoke();
        }

        private void OnItemUnFocused(object sender, JobTaskItemModel e)
        {
            try
            {               
               // Rules are evaluated on leaving an item; failures are logged with the item's key.
               JobDetailPage.TaskRuleService?.EvalItemUnFocused(JobDetailPage.JobModel, TaskRules, JobDetailPage.TaskItemsViewModel.SelectedTaskItems, e);
            }
            catch (Exception ex)
            {
                JobDetailPage.Logger.Error($"OnItemUnFocused FAILED : {e.TaskItemKey} \n {ex}");
            }
        }

        private void OnItemFocused(object sender, JobTaskItemModel e)
        {
            try
            {
                // Focus rules run only when the task has rules loaded.
                if (TaskRules.Any())
                {
                    JobDetailPage.TaskRuleService.EvalItemFocused(JobDetailPage.JobModel, TaskRules, JobDetailPage.TaskItemsViewModel.SelectedTaskItems, e);
                }
            }
            catch (Exception ex)
            {
                JobDetailPage.Logger.Error($"OnItemFocused : {ex}");
            }
        }

        /// <summary>
        /// When an option changes, every item naming this one as its parent filter is refiltered by
        /// the new value. A child whose selected value is no longer offered is reset to empty, and
        /// the task's rules are then evaluated as on leaving the item.
        /// </summary>
        private void OnSelectedItemChanged(object sender, JobTaskItemModel e)
        {
            try
            {
                List<JobTaskItemModel> children = JobDetailPage.TaskItemsViewModel.SelectedTaskItems.Where(a => !string.IsNullOrEmpty(a.ParentVVLOptionFilter) && a.ParentVVLOptionFilter.Equals(e.TaskItem.Name, StringComparison.OrdinalIgnoreCase)).ToList();
                if (children.Any())
                {
                    foreach (JobTaskItemModel child in children)
                    {
                        CascadeList(child, e.ItemValue.Value);

                        if (!child.ValidValueListItems.Any(a => !string.IsNullOrEmpty(a.ItemValue) && a.ItemValue.Equals(child.SelectedValue)))
                        {
                            child.ItemValue.Value = "";
                            child.SelectedValue = "";
                        }
                    }

                }

                if (TaskRules.Any())
                {
                    JobDetailPage.TaskRuleService.EvalItemUnFocused(JobDetailPage.JobModel, TaskRules, JobDetailPage.TaskItemsViewModel.SelectedTaskItems, e);
                }
            }
            catch (Exception ex)
            {
                JobDetailPage.Logger.Error($"OnItemFocused : {ex}");
            }
        }

        /// <summary>
        /// Rebuilds the visible options from the full list: a "-" placeholder with ItemOrder -1
        /// first, then every option without a parent, and options with a parent only when the
        /// filter is empty or matches the parent's ItemValue ignoring case. Example: filter "north"
        /// keeps "-", all top-level options and the children of "North". An empty full list leaves
        /// the visible options unchanged.
        /// </summary>
        public void CascadeList(JobTaskItemModel currentItem, string filterKey)
        {
            if (currentItem.AllValidValueListItems != null && currentItem.AllValidValueListItems.Any())
            {
                currentItem.ValidValueListItems.Clear();
                currentItem.ValidValueListItems.Add(new ValidValueListItem() { Id = 0, ItemValue = "-", ItemOrder = -1 });
                foreach (ValidValueListItem item in currentItem.AllValidValueListItems)
                {
                    if (item.ParentValidValueListItem != null)
                    {
                        if (!string.IsNullOrEmpty(filterKey))
                        {
                            if (item.ParentValidValueListItem.ItemValue.Equals(filterKey, StringComparison.OrdinalIgnoreCase))
                            {
                                currentItem.ValidValueListItems.Add(item);
                            }
                        }
                        else
                        {
                            currentItem.ValidValueListItems.Add(item);
                        }
                    }
                    else
                    {
                        currentItem.ValidValueListItems.Add(item);
                    }

                }
            }
        }

        private void OnShowSignBox(object sender, JobTaskItemModel target)
        {
            // Shows the signature box and records which item model it was opened for.
            JobDetailPage.TaskItemsViewModel.ShowSignBox = true;
            JobDetailPage.TaskItemsViewModel.TargetItem = target;
        }
    }
}
