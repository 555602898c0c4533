/*
 * Reads a job's items and task items from the device database, and writes task completions,
 * offline saves, soft deletions, notes and new items back through raw SQL helpers. Each change is
 * also queued as a SyncSetting row for a later sync. The write methods open a transaction on
 * DbContext.Database and pass DbContext to RawSqlHelper and the event store for each insert or
 * update. They add queue and history rows before committing, and only after the commit raise the
 * ShowUpdateMessage notice and toasts. Lookup tables and the offline-task and assigned-job sets
 * live in the static CacheManager, so every store instance shares them. Most queries use
 * AsNoTracking, so edits reach the database only through the raw SQL calls. A second group of
 * methods applies offline changes returned by a sync and removes processed queue, history and
 * offline rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.GoogleMaps;
using AlviLin.Device.Interfaces;
using AlviLin.Device.Interfaces.DataStores;
using AlviLin.Device.Interfaces.Logging;
using AlviLin.Device.Models;
using AlviLin.Device.Services;
using AlviLin.DataDomain.Common.Models.Abstract;
using AlviLin.DataDomain.Common.Models.Identity;
using AlviLin.DataDomain.Common.Models.JobModels;
using Microsoft.EntityFrameworkCore;
using AlviLin.DataDomain.Common.Models.Enums;
using System.Globalization;
using AlviLin.DataDomain.DeviceDb.Models;
using AlviLin.DataDomain.Common.Models;
using AlviLin.DataDomain.Common.Models.Spatial;
using AlviLin.DataDomain.Common.Models.MediaTypes;
using AlviLin.DataDomain.Common.Models.Auditing;
using AlviLin.Device.Foundation;
using AlviLin.Device.Foundation.Converters;
using AlviLin.DataDomain.DeviceDb;

namespace AlviLin.Device.Stores
{
    public class JobItemDataStore : IJobItemDataStore
    {
        /// <summary>
        /// Holds the device's job data. Completion, offline save, delete, note and add methods
        /// begin, commit and roll back their transaction on DbContext.Database, and every
        /// RawSqlHelper call is handed this same context.
        /// </summary>
        protected readonly AlviLin.DataDomain.DeviceDb.DeviceDataContext DbContext;
        /// <summary>
        /// Holds offline changes and copies of queue and history rows. It is read by GetTempNotes
        /// and GetTempTaskItems. The cleanup methods delete from it only when their isSyncRunning
        /// argument is false.
        /// </summary>
        protected readonly TempAlviLinDatabase TempDbContext;
        protected readonly IApiClientService ApiClientService;
        protected readonly Prism.Services.IPageDialogService PageDialogService;
        protected readonly INLogger Logger;
        protected readonly IJobEventDataStore EventDataStore;
        /// <summary>
        /// Resolved once in the constructor. Its last known location and HdopValue are read each
        /// time a task is stamped with GPS.
        /// </summary>
        protected readonly ILocationUpdater LocationService;
        protected readonly AFileService FileService;
        protected readonly IPlatformFilePath Platform;
        protected readonly INotification Notifier;
        /// <summary>
        /// Created per store instance rather than injected. Its methods take the context to write
        /// to as an argument.
        /// </summary>
        protected readonly DataStoreRawSqlHelper RawSqlHelper;
        protected readonly IDeviceInfoService DeviceInfoService;

        /// <summary>
        /// The Name values of SyncSetting queue rows. A task row carries the task id as its Value.
        /// An attachment row carries "jobId##taskId##noteId", built in AddAttachmentAsync,
        /// UpdateAttachmentAsync and DeleteAttachmentAsync.
        /// </summary>
        public const string TaskModifiedEntry = "TASK.MODIFIED";
        public const string TaskAttachmentModified = "TASK.ATTACHMENT.MODIFIED";

        /// <summary>
        /// Captured once in the constructor. Its Id is the ModifiedBy stamped on most writes in
        /// this class. A later sign-in as another user is not seen by an existing instance.
        /// </summary>
        public AlviLinUser CurrentUser { get; }

        /// <summary>
        /// Keeps both contexts from the one IDeviceDbContextService, so DbContext and TempDbContext
        /// come from the same provider. Gets a logger named for the runtime type of this instance.
        /// </summary>
        public JobItemDataStore(IApiClientService apiClientService, IDeviceDbContextService deviceDbContextService, Prism.Services.IPageDialogService pageDialogService, IAlviLinLoggingService logger, AFileService fileService, IPlatformFilePath platform, IJobEventDataStore eventDataStore, IAuthenticationService authenticationService, ILocationService locationService, INotification notifier, IDeviceInfoService deviceService)
        {
            DbContext = deviceDbContextService.DbContext;
            TempDbContext = deviceDbContextService.TempDbContext;
            ApiClientService = apiClientService;
            PageDialogService = pageDialogService;
            Logger = logger.GetLogger(GetType());
            EventDataStore = eventDataStore;
            CurrentUser = authenticationService.CurrentUser;
            LocationService = locationService.GetLocationService();
            FileService = fileService;
            Platform = platform;
            Notifier = notifier;
            RawSqlHelper = new DataStoreRawSqlHelper();
            DeviceInfoService = deviceService;
        }

        public void ResetHttpClient()
        {
            ApiClientService.ResetHttpClient();
        }

        public Task<bool> AddItemAsync(JobItem item)
        {
            throw new NotImplementedException();
        }
        public Task<bool> UpdateItemAsync(JobItem item)
        {
            throw new NotImplementedException();
        }
        public Task<JobItem> GetItemAsync(string id)
        {
            throw new NotImplementedException();
        }
        public Task<IEnumerable<JobItem>> GetItemsAsync(bool forceRefresh = false)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns the job's items with their workflow item, asset attributes, notes with
        /// attachments, task items and GPS, shaped for display. On any exception it logs the error
        /// and returns an empty list, so a failed load looks like a job with no items.
        /// </summary>
        public async Task<ICollection<JobItem>> GetJobItems(Job job)
        {
            try
            {

                // One untracked query loads the whole graph for the job. The objects changed below
                // are detached, so the in-memory links and defaults set here are never written
                // back.
                var jobItems = await DbContext.JobItems.AsNoTracking()
                .Include(a => a.WorkflowItem).ThenInclude(a => a.WorkflowItemWorkCycleStatuses)
                .Include(a => a.Asset).ThenInclude(a => a.Attributes)
                .Include(t => t.Notes).ThenInclude(t => t.Attachments)
                .Include(a => a.TaskItems).ThenInclude(a => a.WorkflowTaskItem)
                .Include(a => a.GPS)
                .Where(t => t.JobId == job.Id)
                .ToListAsync();

                // Rebuilds each set's JobTasks from the same flat list by JobTaskSetId, so
                // children appear both inside their set and as top-level items. A set with no
                // children gets an empty list, never null. The final filter below applies to the
                // returned list only, not to these child lists.
                foreach (var taskSet in jobItems.OfType<JobTaskSet>())
                {
                    taskSet.JobTasks = new List<JobTask>();
                    var jobTasks = jobItems.OfType<JobTask>().Where(a => a.JobTaskSetId == taskSet.Id).ToList();
                    if (jobTasks.Any())
                    {
                        taskSet.JobTasks = jobTasks;
                    }
                }

                foreach (var ctx in jobItems)
                {
                    // An item without a workflow gets an empty placeholder WorkflowTask. The
                    // CanAppend read below and later callers can then use WorkflowItem without a
                    // null check.
                    if (ctx.WorkflowItem == null)
                    {
                        ctx.WorkflowItem = new DataDomain.Common.Models.WorkflowTask
                        {
                            WorkflowItemWorkCycleStatuses = new List<DataDomain.Common.Models.WorkflowItemWorkCycleStatus>()
                        };
                    }

                    // Links each item to the caller's job object rather than to a copy loaded from
                    // the database.
                    ctx.Job = job;
                    ctx.JobId = job.Id;
                    // IsAdHoc can only turn on here. An item already marked ad hoc stays so, and
                    // one whose workflow allows appending becomes so.
                    ctx.IsAdHoc = ctx.IsAdHoc || ctx.WorkflowItem.CanAppend;
                }

                // The key from the workflow definition wins when one is loaded, otherwise the
                // item's own key is kept. The control type comes from the cache filled by
                // GetControlType.
                var tasks = jobItems.SelectMany(a => a.TaskItems).ToList();
                foreach (var item in tasks)
                {
                    item.TaskItemKey = item.WorkflowTaskItem?.TaskItemKey ?? item.TaskItemKey;
                    item.DisplayedControlType = await GetControlType(item.DisplayedControlTypeId);
                }
                // Bulk tasks are recognised by a Discriminator equal to the class name
                // "JobBulkTask" and are removed together with soft-deleted items.
                return jobItems.Where(t => t.Discriminator != typeof(JobBulkTask).Name && t.IsDeleted == false).ToList();

            }
            catch (Exception e)
            {
                Logger.Error($"GetJobItems Failed: {e}");
                return new List<JobItem>();
            }
        }

        /// <summary>
        /// Loads the item's task items and reloads its workflow item, with status links and task
        /// item definitions with their validation rules, into task.WorkflowItem, which changes the
        /// caller's object. Each task item is then joined to its definition, control type and valid
        /// value list. A failure is logged and gives an empty list.
        /// </summary>
        public async Task<ICollection<JobTaskItem>> GetJobTaskItems(JobItem task)
        {
            try
            {
                var items = await DbContext.JobTaskItems.AsNoTracking().Where(t => t.JobItemId == task.Id).ToListAsync();
                task.WorkflowItem = await DbContext.WorkflowItems.AsNoTracking().Include(i => i.WorkflowItemWorkCycleStatuses).Include(i => i.WorkflowTaskItems).ThenInclude(t => t.ValidateRules).FirstOrDefaultAsync(a => a.Id == task.WorkflowItem_Id);

                // Collects every value list id so that all lists and their items, with parent
                // items, come from one query instead of one per task item.
                var jvlIds = items.Where(a => a.ValidValueListId.HasValue).Select(a => a.ValidValueListId.Value).ToList();

                var vVls = await DbContext.ValidValueLists.AsNoTracking()
                    .Include(a => a.ValidValueListItems)
                    .ThenInclude(a => a.ParentValidValueListItem)
                    .Where(a => jvlIds.Contains(a.Id)).ToListAsync();

                foreach (var item in items)
                {
                    // A definition matches by id, or by task item key ignoring case. The first
                    // match in the definition list wins. With no workflow item loaded, wfi is null
                    // and the else branch runs.
                    var wfi = task.WorkflowItem?.WorkflowTaskItems.FirstOrDefault(a =>
                    {
                        return a.Id == item.WorkflowTaskItemId || a.TaskItemKey.Equals(item.TaskItemKey, StringComparison.OrdinalIgnoreCase);
                    });

                    if (wfi != null)
                    {
                        item.TaskItemKey = wfi.TaskItemKey;
                        // Prefers the control type named by the definition. If that id is not in
                        // the cached table, the item keeps its own DisplayedControlTypeId and its
                        // own type is looked up instead.
                        item.DisplayedControlType = await GetControlType(wfi.DisplayedControlTypeId);
                        if (item.DisplayedControlType != null)
                        {
                            item.DisplayedControlTypeId = wfi.DisplayedControlTypeId;
                        }
                        else
                        {
                            item.DisplayedControlType = await GetControlType(item.DisplayedControlTypeId);
                        }
                        // A list on the definition replaces the item's own list. When the
                        // definition has none, this branch leaves the item's ValidValueList unset
                        // even if the item has a ValidValueListId.
                        if (wfi.ValidValueListId.HasValue)
                        {
                            item.ValidValueListId = wfi.ValidValueListId;
                            item.ValidValueList = vVls.FirstOrDefault(a => a.Id == wfi.ValidValueListId);
                        }

                        // Ties the item to its definition by object and by id, so a key-only match
                        // above also fixes WorkflowTaskItemId.
                        item.WorkflowTaskItem = wfi;
                        item.WorkflowTaskItemId = wfi.Id;
                    }
                    else
                    {
                        // With no matching definition, the item's own list id and control type are
                        // used. An item that still carries a WorkflowTaskItemId gets a stub
                        // definition holding only that id and its key.
                        if (item.ValidValueListId.HasValue)
                        {
                            item.ValidValueList = vVls.FirstOrDefault(a => a.Id == item.ValidValueListId);
                        }
                        item.DisplayedControlType = await GetControlType(item.DisplayedControlTypeId);
                        if (item.WorkflowTaskItemId.HasValue)
                        {
                            item.WorkflowTaskItem = new WorkflowTaskItem
                            {
                                Id = item.WorkflowTaskItemId.Value,
                                TaskItemKey = item.TaskItemKey
                            };
                        }
                    }

                }

                // A missing workflow item is reported by toast and log, but the items are still
                // returned without validation rules.
                if (task.WorkflowItem == null)
                {
                    var message = $"WorkflowItem & Validation Rules were not loaded correctly for Tasks: {task.Name}.";
                    Notifier.ToastMessage(message, false);
                    Logger.Error(message);
                }

                return items;
            }
            catch (Exception e)
            {
                Logger.Error($"GetJobTaskItems Failed: {e}");
                return new List<JobTaskItem>();
            }
        }




        /// <summary>
        /// On first use, loads the whole ControlTypes table into CacheManager and then searches it
        /// in memory. A null or unknown id returns null. If the table is empty the cache stays
        /// empty, so every call queries again.
        /// </summary>
        public async Task<ControlType> GetControlType(long? id)
        {
            if (CacheManager.ControlTypes.Count == 0)
            {
                CacheManager.ControlTypes = await DbContext.ControlTypes.AsNoTracking().ToListAsync();
            }
            return CacheManager.ControlTypes.FirstOrDefault(a => a.Id == id);
        }

        /// <summary>
        /// Same cache-on-first-use pattern as GetControlType. The cached collection itself is
        /// returned, so callers share one instance with every other store.
        /// </summary>
        public async Task<ICollection<WorkCycleStatus>> GetStatuses()
        {
            if (CacheManager.WorkCycleStatuses.Count == 0)
            {
                CacheManager.WorkCycleStatuses = await DbContext.WorkCycleStatuses.AsNoTracking().ToListAsync();
            }
            return CacheManager.WorkCycleStatuses;
        }

        /// <summary>
        /// Loads all users once into CacheManager. CompleteTaskAsync uses this list both to accept
        /// a new assignee and to fill the model's AssignedUser.
        /// </summary>
        public async Task<ICollection<AlviLinUser>> GetUsers()
        {
            if (CacheManager.Users.Count == 0)
            {
                CacheManager.Users = await DbContext.Users.AsNoTracking().ToListAsync();
            }
            return CacheManager.Users;
        }

        /// <summary>
        /// Each cached workstream carries its WorkstreamOrganisation, loaded with it on the first
        /// call.
        /// </summary>
        public async Task<ICollection<Workstream>> GetWorkstreams()
        {
            if (CacheManager.Workstreams.Count == 0)
            {
                CacheManager.Workstreams = await DbContext.Workstreams
                    .AsNoTracking()
                    .Include(a => a.WorkstreamOrganisation)
                    .ToListAsync();
            }
            return CacheManager.Workstreams;
        }

        private void AddTrace(string msg)
        {
        }

        /// <summary>
        /// Completes a task in one transaction. It stamps GPS, state and audit fields on the task
        /// and writes changed asset and job attributes. It normalises every selected task item by
        /// control type, applies job outcome, assignee and status from special items and then from
        /// model fields, and writes the job once. It queues the task and records history before the
        /// commit, then refreshes the model for the UI. On failure it toasts, rolls back and
        /// rethrows, unlike SaveTaskOfflineAsync, which returns false.
        /// </summary>
        public async Task<bool> CompleteTaskAsync(JobTaskModel jobItemModel, ICollection<JobTaskItemModel> selectedTaskItems)
        {
            try
            {
                // The transaction is opened before any read, so the early return for a missing
                // task and the catch block both have a transaction to roll back.
                await DbContext.Database.BeginTransactionAsync();
                var users = await GetUsers();
                var statuses = await GetStatuses();
                // Guid.Parse throws on a malformed id. That exception reaches the catch below,
                // which rolls back and rethrows.
                var jobId = Guid.Parse(jobItemModel.JobId);
                var taskId = Guid.Parse(jobItemModel.Id);
                var targetJob = await DbContext.Jobs.AsNoTracking().FirstOrDefaultAsync(t => t.Id == jobId);
                AddTrace("After get job");
                // One timestamp and one user id are shared by every row written in this call, so
                // the task, items, attributes, job and queue row all carry the same ModifiedTime.
                var modifiedTime = DateTime.UtcNow;
                var modifiedBy = CurrentUser.Id;
                var task = await DbContext.JobItems
                    .AsNoTracking()                    
                    .Include(a => a.GPS).FirstOrDefaultAsync(t => t.Id == taskId);
                AddTrace("After get job items");
                if (task == null)
                {
                    DbContext.Database.RollbackTransaction();
                    return false;
                }
                // GPS is replaced only when both coordinates are non-zero. A location of (0,
                // 151.2) leaves the task's stored GPS as it was.
                var lastLocation = LocationService.GetLastKnownLocation();
                if (Math.Abs(lastLocation.Latitude) > 0d && Math.Abs(lastLocation.Longitude) > 0d)
                {
                    task.GPS = new GeoPoint
                    {
                        Longitude = lastLocation.Longitude,
                        Latitude = lastLocation.Latitude,
                        Hdop = LocationService.HdopValue
                    };
                }
                // Only a JobTask carries State. Other item kinds get the audit stamps alone.
                if (task is JobTask jt)
                {
                    jt.State = jobItemModel.State;
                }
                task.ModifiedTime = modifiedTime;
                task.ModifiedBy = modifiedBy;

                // All listed asset attributes are fetched in one query. A model entry whose id
                // matches no row is skipped, and each match is written by raw SQL because the rows
                // are untracked.
                if (jobItemModel.UpdatedAssetAttributes.Any())
                {
                    var updatedIds = jobItemModel.UpdatedAssetAttributes.Select(a => a.Id).ToList();
                    var assAttributes = await DbContext.AssetAttributes.AsNoTracking().Where(a => updatedIds.Contains(a.Id)).ToListAsync();
                    foreach (var item in jobItemModel.UpdatedAssetAttributes)
                    {
                        var attribute = assAttributes.FirstOrDefault(t => t.Id == item.Id);
                        if (attribute != null)
                        {
                            attribute.Value = item.Value;
                            attribute.ModifiedBy = modifiedBy;
                            attribute.ModifiedTime = modifiedTime;
                            await RawSqlHelper.UpdateAssetAttributesRawSql(attribute, DbContext);
                        }
                    }

                }

                // Attributes are loaded by the job's id, not by the listed ids, so a listed
                // attribute that belongs to another job is skipped.
                if (jobItemModel.UpdatedJobAttributes.Any())
                {
                    var jobAttributes = await DbContext.JobAttributes.AsNoTracking().Where(a => a.JobId == targetJob.Id).ToListAsync();
                    foreach (var item in jobItemModel.UpdatedJobAttributes)
                    {
                        var attribute = jobAttributes.FirstOrDefault(t => t.Id == item.Id);
                        if (attribute != null)
                        {
                            attribute.Value = item.Value;
                            attribute.ModifiedBy = modifiedBy;
                            attribute.ModifiedTime = modifiedTime;
                            await RawSqlHelper.UpdateJobAttributesRawSql(attribute, DbContext);
                        }
                    }

                }

                task.Attachments = null;
                await RawSqlHelper.UpdateTaskRawSql(task, DbContext);
                // jobHasChanges decides whether the job row is written. The two other flags stop
                // the model-level JobAssigneeId and JobStatusId from being applied again once a
                // task item has already changed the job.
                var jobHasChanges = false;
                var jobStatusChanged = false;
                var jobAssigneesChanged = false;
                AddTrace("After update task");
                // Every task item of the task is written back at the end of the loop. Items with
                // no entry in selectedTaskItems are written with their stored values, and for
                // duplicates the first entry wins.
                var taskItems = await DbContext.JobTaskItems.AsNoTracking().Where(t => t.JobItemId == taskId).ToListAsync();
                foreach (var t in taskItems)
                {
                    var newValues = selectedTaskItems.FirstOrDefault(x => x.TaskItem.Id == t.Id);
                    if (newValues != null)
                    {
                        // The name is upper-cased so matching ignores case. For example,
                        // "PhotoCapture" matches the PHOTOCAPTURE case, and a name matching no
                        // case keeps its value as given.
                        var controlTypeName = newValues.TaskItem.DisplayedControlType.Name.ToUpper();
                        switch (controlTypeName)
                        {
                            // The captured image string is stored unless it is empty or still the
                            // DefaultPhoto, in which case the item is stored blank.
                            case "SIGNATUREBOX":
                            case "PHOTOCAPTURE":
                                if (!string.IsNullOrWhiteSpace(newValues.Photo) &&
                                    newValues.Photo.Equals(JobTaskItemModel.DefaultPhoto) == false)
                                {
                                    newValues.ItemValue.Value = newValues.Photo;
                                }
                                else
                                {
                                    newValues.ItemValue.Value = "";
                                }

                                break;

                            // A blank or whitespace number is stored as an empty string rather
                            // than as whitespace.
                            case "NUMBER":
                                if (!string.IsNullOrWhiteSpace(newValues.ItemValue.Value))
                                {
                                    if (double.TryParse(newValues.ItemValue.Value, out var doubleVal))
                                    {
                                        // A parsed number is written in invariant culture, as
                                        // SaveTaskOfflineAsync does. For example, "3.50" becomes
                                        // "3.5". Text that is not numeric is stored unchanged.
                                        newValues.ItemValue.Value = doubleVal.ToString(CultureInfo.InvariantCulture);
                                    }
                                }
                                else
                                {
                                    newValues.ItemValue.Value = "";
                                }
                                break;

                            // The time is converted to UTC only when it differs from OrigValue
                            // (ignoring case) or was already flagged as changed. An untouched
                            // stored time is then written back unconverted.
                            case "TIMEPICKER 24HR":
                            case "TIMEPICKER 12HR":
                                if ((newValues.OrigValue ?? "").Equals(newValues.ItemValue.Value, StringComparison.OrdinalIgnoreCase) == false)
                                {
                                    newValues.ValueChanged = true;
                                }
                                if (true == newValues.ValueChanged)
                                {
                                    newValues.ItemValue.Value = DateValueConverter.ConvertToUtcTime(newValues.ItemValue.Value);
                                }
                                break;

                            // A blank DateDisplay leaves the value untouched. Otherwise DateValue
                            // is used when set, and DateDisplay is parsed only as a fallback and
                            // passed on in round-trip "o" format. A failed parse leaves forceDate
                            // at MinValue, so the value is kept.
                            case "DATEPICKER":
                                if (!string.IsNullOrWhiteSpace(newValues.DateDisplay))
                                {
                                    if (newValues.DateValue.HasValue)
                                    {
                                        newValues.ItemValue.Value = DateValueConverter.ConvertToUtcDateTime(newValues.DateValue.HasValue ? newValues.DateValue.ToString() : null);
                                    }
                                    else
                                    {
                                        var result = DateTime.TryParse(newValues.DateDisplay, out var forceDate);
                                        if (forceDate > DateTime.MinValue)
                                        {
                                            newValues.ItemValue.Value = DateValueConverter.ConvertToUtcDateTime(forceDate.ToString("o"));
                                        }
                                    }
                                }


                                break;

                            // An empty or null checkbox is stored as "false". Any other text, such
                            // as "True", is kept exactly.
                            case "CHECKBOX":
                                newValues.ItemValue.Value = string.IsNullOrEmpty(newValues.ItemValue.Value) ? "false" : newValues.ItemValue.Value;
                                break;
                        }

                        // For a list-backed item, a value of exactly "-" is stored as empty.
                        if (newValues.ValidValueListItems.Any())
                        {
                            if ((newValues.ItemValue.Value ?? "").Equals("-"))
                            {
                                newValues.ItemValue.Value = "";
                            }
                        }
                        // The new value and the shared stamps go onto the untracked row, which is
                        // written at the bottom of the loop after the job checks below.
                        t.Value = newValues.ItemValue.Value;
                        t.ModifiedTime = modifiedTime;
                        t.ModifiedBy = modifiedBy;
                        // A non-empty outcome that differs from the job's, ignoring case, sets the
                        // outcome, who set it and when, and records a history event. An empty
                        // value puts the job's outcome back into the model only, because the row
                        // value was already set above.
                        if (controlTypeName == "JOBOUTCOME")
                        {
                            var newVal = newValues.ItemValue.Value ?? "";
                            var origVal = targetJob.Outcome ?? "";
                            if (!string.IsNullOrEmpty(newVal))
                            {
                                if (origVal.Equals(newVal, StringComparison.OrdinalIgnoreCase) == false)
                                {
                                    targetJob.Outcome = newVal;
                                    targetJob.OutcomeById = modifiedBy;
                                    targetJob.OutcomeTime = modifiedTime;
                                    await AddEventHistorySql(task, HistoryEventType.JobOutComeChanged, newVal);

                                    jobHasChanges = true;
                                }                            
                            }else
                            {
                                newValues.ItemValue.Value = origVal;
                            }
                        }

                        // The assignee is compared with the job's current id ignoring case, and
                        // nothing happens when they match. The history text for a new assignee is
                        // the user's first and last name.
                        if (controlTypeName == "JOBASSIGNEE")
                        {
                            var assId = targetJob.AssignedUserId ?? "";
                            var newId = newValues.ItemValue.Value ?? "";
                            if (assId.Equals(newId, StringComparison.OrdinalIgnoreCase) == false)
                            {
                                // The assignee changes when the new id is present and is a cached
                                // user. An unknown id puts the previous assignee back into the
                                // model.
                                if (!string.IsNullOrEmpty(newId))
                                {
                                    var assignedUser = users.FirstOrDefault(a => a.Id == newId);
                                    if (assignedUser != null)
                                    {
                                        targetJob.AssignedUserId = newId;
                                        await AddEventHistorySql(task, HistoryEventType.JobAssigneeChanged, $"{assignedUser.FirstName} {assignedUser.LastName}");

                                        jobHasChanges = true;
                                        jobAssigneesChanged = true;
                                    }
                                    else
                                    {
                                        newValues.ItemValue.Value = assId;
                                    }
                                }
                                else
                                {
                                    // When the new id is empty, the assignment is removed only if
                                    // the model carries a selected user.
                                    if (newValues.SelectedUser != null)
                                    {
                                        targetJob.AssignedUserId = null;
                                        await AddEventHistorySql(task, HistoryEventType.JobAssigneeChanged, $"Remove Assigned User");

                                        jobHasChanges = true;
                                        jobAssigneesChanged = true;
                                    }
                                }
                            }
                            
                        }

                        // The value is parsed as a long, and a failed parse gives 0, which changes
                        // nothing. For example, "7" on a job at status 5 sets status 7 and its
                        // time. An id missing from the cached statuses is still set, but without a
                        // history event. A blank value puts the current status id back into the
                        // model.
                        if (controlTypeName == "JOBSTATUS")
                        {
                            if (!string.IsNullOrWhiteSpace(newValues.ItemValue.Value))
                            {
                                long.TryParse(newValues.ItemValue.Value, out var newStat);
                                if (newStat > 0 && targetJob.CurrentStatusId != newStat)
                                {
                                    var statusChange = statuses.FirstOrDefault(a => a.Id == newStat);
                                    targetJob.CurrentStatusModifiedTime = modifiedTime;
                                    targetJob.CurrentStatusId = statusChange?.Id ?? newStat;
                                    if (statusChange != null)
                                    {
                                        await AddEventHistorySql(task, HistoryEventType.JobStatusChanged, statusChange.Name ?? "");
                                    }
                                    jobHasChanges = true;
                                    jobStatusChanged = true;
                                }
                            }else
                            {
                                newValues.ItemValue.Value = $"{targetJob.CurrentStatusId}";
                            }
                        }
                    }
                    await RawSqlHelper.UpdateTaskItemRawSql(t, DbContext);
                }

                // The model's assignee applies only when no task item changed it. Unlike the item
                // path, an id that is not a cached user clears the assignment and records "Remove
                // Assigned User".
                if (jobAssigneesChanged == false && string.IsNullOrEmpty(jobItemModel.JobAssigneeId) == false)
                {
                    var assId = targetJob.AssignedUserId ?? "";
                    var newId = jobItemModel.JobAssigneeId ?? "";
                    if (assId.Equals(newId, StringComparison.OrdinalIgnoreCase) == false)
                    {
                        var assignedUser = users.FirstOrDefault(a => a.Id == newId);
                        if (assignedUser != null)
                        {
                            targetJob.AssignedUserId = newId;
                            await AddEventHistorySql(task, HistoryEventType.JobAssigneeChanged, $"{assignedUser.FirstName} {assignedUser.LastName}");
                        }
                        else
                        {
                            targetJob.AssignedUserId = null;
                            await AddEventHistorySql(task, HistoryEventType.JobAssigneeChanged, $"Remove Assigned User");
                        }
                        jobAssigneesChanged = true;
                        jobHasChanges = true;
                    }
                    
                }
                // A job given to someone else (or to no one) is no longer the user's: it leaves the cache.
                if (jobAssigneesChanged)
                {
                    CacheManager.AddOrRemoveAssignedJobId(targetJob.Id, true);
                }
                // The model's status applies only when no task item changed it and the id is in
                // AllowedStatuses. A disallowed id shows a dialog inside the open transaction and
                // resets the model to the current status, and the rest of the completion
                // continues.
                if (jobStatusChanged == false && string.IsNullOrWhiteSpace(jobItemModel.JobStatusId) == false)
                {
                    long.TryParse(jobItemModel.JobStatusId, out var newStat);
                    if (newStat > 0 && targetJob.CurrentStatusId != newStat)
                    {
                        if (jobItemModel.AllowedStatuses.Any(a => a.Id == newStat))
                        {
                            var statusChange = statuses.FirstOrDefault(a => a.Id == newStat);
                            targetJob.CurrentStatusModifiedTime = modifiedTime;
                            targetJob.CurrentStatusId = statusChange?.Id ?? newStat;
                            if (statusChange != null)
                            {
                                await AddEventHistorySql(task, HistoryEventType.JobStatusChanged, statusChange?.Name ?? "");
                            }
                            jobHasChanges = true;
                        }
                        else
                        {
                            await PageDialogService.DisplayAlertAsync("Task Rule Error", "Automated Action Failed (Status Change Not Allowed).", "OK");
                            jobItemModel.JobStatusId = $"{targetJob.CurrentStatusId}";
                        }

                    }
                }

                // The job row is written at most once, after all item and model changes, with the
                // same stamps as the task.
                if (jobHasChanges)
                {
                    targetJob.ModifiedTime = modifiedTime;
                    targetJob.ModifiedBy = modifiedBy;
                    await RawSqlHelper.UpdateJobRawSql(targetJob, DbContext);
                }
                AddTrace("After update targetJob");


                // The queue row and the task history are written before the commit, so they are
                // kept or rolled back together with the task.
                var queueChanged = await AddTaskQueueRawSql(jobItemModel.Id, modifiedBy, modifiedTime);
                AddTrace("After AddTaskQueueRawSql");
                await AddTaskHistoryRawSql(task, jobItemModel.State);

                AddTrace("After AddTaskHistory");

                DbContext.Database.CommitTransaction();
                AddTrace("After CommitTransaction");

                // The update notice is raised only after the commit succeeds.
                if (queueChanged)
                {
                    ShowHasUpdates();
                }

                // Copies the written state back onto both the model's task and the model itself.
                if (jobItemModel.Task is JobTask jm && task is JobTask jt1)
                {
                    jm.State = jt1.State;
                    jobItemModel.State = jt1.State;
                }

                // The model receives the untracked rows holding the values written in this call.
                jobItemModel.Task.TaskItems = taskItems;
                // The model's job links are refreshed from the caches. An assigned user or status
                // missing from its cache leaves the matching id in the model null.
                if (jobItemModel.Task.Job != null)
                {
                    jobItemModel.Task.Job.AssignedUser = users.FirstOrDefault(a => a.Id == targetJob.AssignedUserId);
                    jobItemModel.Task.Job.CurrentStatus = statuses.FirstOrDefault(a => a.Id == targetJob.CurrentStatusId);

                    jobItemModel.Task.Job.AssignedUserId = jobItemModel.Task.Job.AssignedUser?.Id;
                    jobItemModel.Task.Job.CurrentStatusId = jobItemModel.Task.Job.CurrentStatus?.Id;
                }
                // Refreshes the model's job-level fields. A job without a status gives an empty
                // JobStatusId and the color "ffffff".
                jobItemModel.JobStatusId = $"{jobItemModel.Task.Job?.CurrentStatus?.Id}";
                jobItemModel.JobAssigneeId = jobItemModel.Task.Job?.AssignedUser?.Id;
                jobItemModel.JobStatusName = jobItemModel.Task.Job?.CurrentStatus?.Name;
                jobItemModel.JobStatusColor = jobItemModel.Task.Job?.CurrentStatus?.MarkerColor ?? "ffffff";
                Logger.Debug($"CompleteTaskAsync DbContext.SaveChangesAsync(): END >> JOBID = {jobId}");
                // The task is no longer offline once completed, so its id leaves the shared
                // CacheManager.OfflineTasks set.
                CacheManager.OfflineTasks.Remove(jobItemModel.Task.Id);
                Notifier.ToastMessage("Task has been completed.");
                return true;

            }
            catch (Exception e)
            {
                // The error toast runs before the rollback, and the exception is rethrown, so
                // callers must handle it.
                Notifier.ToastMessage($"ERROR: Complete Task Failed :: {e.Message}. Please try again.", true);
                DbContext.Database.RollbackTransaction();
                throw;
            }
        }


        /// <summary>
        /// Writes only the task items whose value changed, plus the task's state when it differs,
        /// without touching the job row. Job outcome and status items only get their value filled
        /// from the job. Returns true when the task is missing or the save succeeds, and false
        /// after rollback, tracking and a toast on any error.
        /// </summary>
        public async Task<bool> SaveTaskOfflineAsync(JobTaskModel jobItemModel, ICollection<JobTaskItemModel> selectedTaskItems)
        {
            var hasChanges = false;
            try
            {
                var jobId = Guid.Parse(jobItemModel.JobId);
                var taskId = Guid.Parse(jobItemModel.Id);
                // Unlike CompleteTaskAsync, these reads happen before the transaction, and the job
                // may be null. The code below reads it only through ?. .
                var targetJob = await DbContext.Jobs.AsNoTracking().FirstOrDefaultAsync(t => t.Id == jobId);
                var task = await DbContext.JobItems.AsNoTracking().Include(a => a.GPS).FirstOrDefaultAsync(t => t.Id == taskId);
                if (task == null)
                {
                    // A missing task returns true with nothing written and no transaction opened.
                    return true;
                }

                // Guarantees a GeoPoint, so that jobItemModel.GPS, assigned below, is never null
                // after a change.
                if (task.GPS == null)
                {
                    task.GPS = new GeoPoint();
                }

                await DbContext.Database.BeginTransactionAsync();
                var taskItems = await DbContext.JobTaskItems.AsNoTracking().Where(t => t.JobItemId == taskId).ToListAsync();
                foreach (var t in taskItems)
                {
                    var newValues = selectedTaskItems.FirstOrDefault(x => x.TaskItem.Id == t.Id);
                    if (newValues != null)
                    {
                        // An item counts as changed when its value differs from OrigValue ignoring
                        // case. A flag already set to true by the caller stays true.
                        if ((newValues.OrigValue ?? "").Equals(newValues.ItemValue.Value, StringComparison.OrdinalIgnoreCase) == false)
                        {
                            newValues.ValueChanged = true;
                        }
                        if (newValues.ValueChanged)
                        {
                            hasChanges = true;
                        }
                        var controlTypeName = newValues.TaskItem.DisplayedControlType.Name.ToUpper();
                        switch (controlTypeName)
                        {
                            case "SIGNATUREBOX":
                            case "PHOTOCAPTURE":
                                // On change, the image string is stored when it is set and is not
                                // the DefaultPhoto, otherwise blank.
                                if (newValues.ValueChanged)
                                {
                                    newValues.ItemValue.Value = "";
                                    if (newValues.Photo != null && newValues.Photo.Equals(JobTaskItemModel.DefaultPhoto) == false)
                                    {
                                        newValues.ItemValue.Value = newValues.Photo;
                                    }
                                }

                                break;

                            case "TIMEPICKER 24HR":
                            case "TIMEPICKER 12HR":
                                // Unlike CompleteTaskAsync, the UTC time is built from TimeValue
                                // rather than from the text value.
                                if (newValues.ValueChanged)
                                {
                                    newValues.ItemValue.Value = DateValueConverter.ConvertToUtcTime($"{newValues.TimeValue}");
                                }
                                break;

                            case "NUMBER":
                                if (newValues.ValueChanged)
                                {
                                    if (!string.IsNullOrWhiteSpace(newValues.ItemValue.Value))
                                    {
                                        if (double.TryParse(newValues.ItemValue.Value, out var doubleVal))
                                        {
                                            // As in CompleteTaskAsync, the number is written in
                                            // invariant culture. For example, "3.50" becomes
                                            // "3.5".
                                            newValues.ItemValue.Value = doubleVal.ToString(CultureInfo.InvariantCulture);
                                        }
                                    }
                                    else
                                    {
                                        newValues.ItemValue.Value = "";
                                    }
                                }

                                break;

                            // This conversion runs even when the item is not flagged as changed.
                            // It can then raise hasChanges, but the row is still written only when
                            // ValueChanged is true.
                            case "DATEPICKER":
                                if (!string.IsNullOrWhiteSpace(newValues.DateDisplay))
                                {

                                    if (newValues.DateValue.HasValue)
                                    {
                                        newValues.ItemValue.Value = DateValueConverter.ConvertToUtcDateTime(newValues.DateValue.HasValue ? newValues.DateValue.ToString() : null);
                                    }
                                    else
                                    {
                                        var result = DateTime.TryParse(newValues.DateDisplay, out var forceDate);
                                        if (forceDate > DateTime.MinValue)
                                        {
                                            newValues.ItemValue.Value = DateValueConverter.ConvertToUtcDateTime(forceDate.ToString("o"));
                                        }
                                    }
                                    // The converted date counts as a change too, beside those of
                                    // earlier items.
                                    hasChanges |= (newValues.OrigValue ?? "").Equals(newValues.ItemValue.Value, StringComparison.OrdinalIgnoreCase) == false;
                                }
                                break;

                            case "CHECKBOX":
                                // A changed checkbox is lower-cased, for example "True" becomes
                                // "true".
                                if (newValues.ValueChanged)
                                {
                                    newValues.ItemValue.Value = newValues.ItemValue.Value?.ToLower();
                                }
                                break;

                            // Only the item's value is set here. An emptied outcome falls back to
                            // the job's current outcome, and the job row is not updated.
                            case "JOBOUTCOME":
                                if (newValues.ValueChanged)
                                {
                                    if (string.IsNullOrEmpty(newValues.ItemValue.Value ?? ""))
                                    {
                                        newValues.ItemValue.Value = targetJob?.Outcome;
                                    }
                                }
                                break;

                            // An emptied status item falls back to the job's current status id as
                            // text, or to empty text when the job was not found.
                            case "JOBSTATUS":
                                if (newValues.ValueChanged)
                                {
                                    if (string.IsNullOrEmpty(newValues.ItemValue.Value ?? ""))
                                    {
                                        newValues.ItemValue.Value = $"{targetJob?.CurrentStatusId}";
                                    }
                                }
                                break;

                            // Non-numeric text is cleared, so "12a" becomes "". Empty text and
                            // text that parses as a double are kept.
                            case "NUMERICREFERENCE":
                                if (newValues.ValueChanged)
                                {
                                    if (!string.IsNullOrEmpty(newValues.ItemValue.Value) && double.TryParse(newValues.ItemValue.Value, out double brVal) == false)
                                    {
                                        newValues.ItemValue.Value = "";
                                    }
                                }

                                break;
                        }

                        // Only changed items are written. The item's ModifiedTime and ModifiedBy
                        // are not set here.
                        if (newValues.ValueChanged)
                        {
                            if (newValues.ValidValueListItems.Any())
                            {
                                if ((newValues.ItemValue.Value ?? "").Equals("-"))
                                {
                                    newValues.ItemValue.Value = "";
                                }
                            }

                            t.Value = newValues.ItemValue.Value;

                            await RawSqlHelper.UpdateTaskItemRawSql(t, DbContext);
                        }
                    }

                }


                // A state change stamps time and GPS, queues the task and records history. Value
                // changes alone add no queue row, so queueChanged comes only from this path.
                var queueChanged = false;
                if (task is JobTask jt)
                {
                    if (jt.State != jobItemModel.State)
                    {
                        var lastLocation = LocationService.GetLastKnownLocation();

                        // Only the time is stamped on the task. ModifiedBy keeps its stored value,
                        // while the queue row carries CurrentUser.Id.
                        jt.State = jobItemModel.State;
                        jt.ModifiedTime = DateTime.UtcNow;
                        if (Math.Abs(lastLocation.Latitude) > 0d && Math.Abs(lastLocation.Longitude) > 0d)
                        {
                            jt.GPS = new GeoPoint
                            {
                                Longitude = lastLocation.Longitude,
                                Latitude = lastLocation.Latitude,
                                Hdop = LocationService.HdopValue
                            };
                        }
                        queueChanged = await AddTaskQueueRawSql($"{jt.Id}", CurrentUser.Id, jt.ModifiedTime);
                        await AddTaskHistoryRawSql(jt, jt.State);
                        await RawSqlHelper.UpdateTaskRawSql(jt, DbContext);
                        hasChanges = true;
                    }
                }

                Logger.Debug("SaveTaskOfflineAsync DbContext.SaveChangesAsync(): Started >> JOBID = " + jobItemModel.JobId);

                // The transaction is committed even when nothing was written.
                DbContext.Database.CommitTransaction();

                // The toast and the model's GPS and state update only happen when something
                // changed.
                if (hasChanges)
                {
                    Notifier.ToastMessage("Offline changes has been saved.");
                    jobItemModel.GPS = task.GPS;
                    if (jobItemModel.Task is JobTask jm)
                    {
                        if (task is JobTask jt1)
                        {
                            jm.State = jt1.State;
                            jobItemModel.State = jt1.State;
                        }
                    }
                }

                if (queueChanged)
                {
                    ShowHasUpdates();
                }

                jobItemModel.Task.TaskItems = taskItems;
                Logger.Debug("SaveTaskOfflineAsync DbContext.SaveChangesAsync(): End >> JOBID = " + jobItemModel.JobId);
                // Removes the task from the shared offline set, whether or not anything was saved.
                CacheManager.OfflineTasks.Remove(jobItemModel.Task.Id);
            }
            catch (Exception e)
            {
                Logger.Error($"SaveTaskOfflineAsync Failed {e}");
                DbContext.Database.RollbackTransaction();
                Logger.TrackError(e, new Dictionary<string, string>
                {
                    {"Method", "SaveTaskOfflineAsync"},
                    {"User", CurrentUser?.UserName },
                    {"Task", jobItemModel?.TaskKey} });
                Notifier.ToastMessage($"ERROR: Save Offline Task Failed :: {e.Message}. Please try again.", true);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Soft-deletes an item by setting IsDeleted and audit stamps, with raw SQL writes in one
        /// transaction. It covers the item's notes and asset, and for a task set also every child
        /// task and child asset. Each deleted task or set gets a queue row and a Deleted history
        /// entry. The caller's jobItem is stamped too. Returns false when the item is not found or
        /// on failure, which shows a dialog.
        /// </summary>
        public async Task<bool> DeleteItemAsync(JobItem jobItem)
        {
            try
            {
                await DbContext.Database.BeginTransactionAsync();
                jobItem.ModifiedTime = DateTime.UtcNow;
                jobItem.ModifiedBy = CurrentUser.Id;
                bool queueChanged;
                // A task set is reloaded with its asset, its child tasks with their assets, and
                // its notes.
                if (jobItem is JobTaskSet)
                {
                    var taskSet = await DbContext.JobTaskSets.AsNoTracking()
                       .Include(a => a.Asset)
                       .Include(t => t.JobTasks).ThenInclude(a => a.Asset)
                       .Include(a => a.Notes)
                       .FirstOrDefaultAsync(t => t.Id == jobItem.Id);

                    if (taskSet == null)
                    {
                        DbContext.Database.RollbackTransaction();
                        return false;
                    }
                    if (taskSet.JobTasks.Any())
                    {
                        foreach (var childTask in taskSet.JobTasks)
                        {
                            childTask.IsDeleted = true;
                            childTask.ModifiedTime = jobItem.ModifiedTime;
                            childTask.ModifiedBy = jobItem.ModifiedBy;
                            // When the loaded set has a GPS value, each child gets its own copy
                            // rather than a shared GeoPoint.
                            if (taskSet.GPS != null)
                            {
                                childTask.GPS = new GeoPoint
                                {
                                    Latitude = taskSet.GPS.Latitude,
                                    Longitude = taskSet.GPS.Longitude,
                                    Hdop = taskSet.GPS.Hdop
                                };
                            }
                            if (childTask.Asset != null)
                            {
                                childTask.Asset.IsDeleted = true;
                                childTask.Asset.ModifiedTime = jobItem.ModifiedTime;
                                childTask.Asset.ModifiedBy = jobItem.ModifiedBy;
                                await RawSqlHelper.UpdateAssetsRawSql(childTask.Asset, DbContext);
                            }
                            await RawSqlHelper.UpdateTaskRawSql(childTask, DbContext);
                            // The children's queue results are ignored, so the update notice
                            // depends on the set's own queue row below.
                            await AddTaskQueueRawSql($"{childTask.Id}", CurrentUser.Id, jobItem.ModifiedTime);
                            await AddTaskHistoryRawSql(childTask, TaskState.Deleted);
                        }
                    }
                    // Only the set's own notes are deleted. Child tasks' notes are not loaded in
                    // this query.
                    if (taskSet.Notes.Any())
                    {
                        foreach (var note in taskSet.Notes)
                        {
                            note.IsDeleted = true;
                            note.ModifiedTime = jobItem.ModifiedTime;
                            note.ModifiedBy = jobItem.ModifiedBy;
                            await RawSqlHelper.UpdateJobTaskNoteRawSql(note, DbContext);
                        }
                    }
                    if (taskSet.Asset != null)
                    {
                        taskSet.Asset.IsDeleted = true;
                        taskSet.Asset.ModifiedTime = jobItem.ModifiedTime;
                        taskSet.Asset.ModifiedBy = jobItem.ModifiedBy;
                        await RawSqlHelper.UpdateAssetsRawSql(taskSet.Asset, DbContext);
                    }

                    taskSet.IsDeleted = true;
                    taskSet.ModifiedTime = jobItem.ModifiedTime;
                    taskSet.ModifiedBy = jobItem.ModifiedBy;
                    await RawSqlHelper.UpdateTaskRawSql(taskSet, DbContext);
                    queueChanged = await AddTaskQueueRawSql($"{taskSet.Id}", CurrentUser.Id, jobItem.ModifiedTime);
                    await AddTaskHistoryRawSql(taskSet, TaskState.Deleted);
                }
                else
                {
                    // Any other item kind is reloaded by id with its notes and asset.
                    var task = await DbContext.JobItems.AsNoTracking()
                        .Include(a => a.Notes)
                        .Include(a => a.Asset)
                        .FirstOrDefaultAsync(t => t.Id == jobItem.Id);

                    if (task == null)
                    {
                        DbContext.Database.RollbackTransaction();
                        return false;
                    }

                    if (task.Notes.Any())
                    {
                        foreach (var note in task.Notes)
                        {
                            note.IsDeleted = true;
                            note.ModifiedTime = jobItem.ModifiedTime;
                            note.ModifiedBy = jobItem.ModifiedBy;
                            await RawSqlHelper.UpdateJobTaskNoteRawSql(note, DbContext);
                        }
                    }
                    if (task.Asset != null)
                    {
                        task.Asset.IsDeleted = true;
                        task.Asset.ModifiedTime = jobItem.ModifiedTime;
                        task.Asset.ModifiedBy = jobItem.ModifiedBy;
                        await RawSqlHelper.UpdateAssetsRawSql(task.Asset, DbContext);
                    }
                    task.IsDeleted = true;
                    task.ModifiedTime = jobItem.ModifiedTime;
                    task.ModifiedBy = jobItem.ModifiedBy;
                    await RawSqlHelper.UpdateTaskRawSql(task, DbContext);
                    queueChanged = await AddTaskQueueRawSql($"{task.Id}", CurrentUser.Id, jobItem.ModifiedTime);
                    await AddTaskHistoryRawSql(task, TaskState.Deleted);
                }

                DbContext.Database.CommitTransaction();
                // The notice and the toast come only after a successful commit.
                if (queueChanged)
                {
                    ShowHasUpdates();
                }
                Notifier.ToastMessage($"[{jobItem.Name}] has been deleted.");
                return true;
            }
            catch (Exception e)
            {
                Logger.Error($"DeleteItemAsync Failed {e}");
                await PageDialogService.DisplayAlertAsync("Error", $"Delete Item Failed :: {e.Message}", "OK");
                Logger.TrackError(e, new Dictionary<string, string>  { {"Method", "DeleteItemAsync"},
                    {"User", CurrentUser?.UserName},{"Task", jobItem?.TaskKey} });
                DbContext.Database.RollbackTransaction();
            }

            return false;
        }



        /// <summary>
        /// Copies the model's text, URL and name onto its Parent note and its first attachment. It
        /// then inserts the note and queues it in one transaction, and replaces the parent task's
        /// notes with the non-deleted notes reloaded from the database. Errors in the copy step are
        /// only logged, and the insert still runs. Returns false after rollback on a write failure.
        /// </summary>
        public async Task<bool> AddAttachmentAsync(TaskNoteModel model, JobTaskModel parentTask)
        {
            try
            {
                // Links the note to the parent task. A malformed task id makes Guid.Parse throw
                // into the first catch, which only logs.
                model.Parent.JobItemId = Guid.Parse(parentTask.Id);
                model.Url = model.NewUrl;
                model.Parent.Text = model.Text;
                if (model.Parent.Attachments.Any())
                {
                    var attachment = model.Parent.Attachments.First();
                    attachment.Url = model.Url;
                    attachment.Name = model.Name;
                }
            }
            catch (Exception e)
            {
                Logger.Error($"AddJobAttachment WITH sync API Failed : {e}");
            }
            try
            {
                await DbContext.Database.BeginTransactionAsync();
                // The queue key joins job, task and note ids with "##". It is written before the
                // note itself, inside the same transaction, with the note's creator as user.
                var success = await AddNoteQueueRawSql($"{parentTask.JobId}##{parentTask.Id}##{model.Id}", model.Parent.CreatedBy);
                await RawSqlHelper.AddJobTaskNoteRawSql(model.Parent, DbContext);
                DbContext.Database.CommitTransaction();
                if (success)
                {
                    ShowHasUpdates();
                }

                // Reloaded after the commit, so the task's note list mirrors the database, and
                // soft-deleted notes are dropped in memory.
                var taskNotes = await DbContext.JobTaskNotes.AsNoTracking().Include(a => a.Attachments).Where(a => a.JobItem.Id == parentTask.Task.Id).ToListAsync();
                parentTask.Task.Notes.Clear();
                if (taskNotes.Any())
                {
                    foreach (var item in taskNotes)
                    {
                        if (!item.IsDeleted)
                        {
                            parentTask.Task.Notes.Add(item);
                        }
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                Logger.Error($"AddAttachmentAsync Failed : {e}");
                DbContext.Database.RollbackTransaction();
            }

            return false;
        }

        /// <summary>
        /// Applies the model's text, URL and name to a stored note and its first attachment, or
        /// adds the model's first attachment when the note has none. It queues the note and swaps
        /// the updated note into the parent task's list. A model marked deleted is passed to
        /// DeleteAttachmentAsync, which runs its own transaction. Returns false for an unknown note
        /// or on failure.
        /// </summary>
        public async Task<bool> UpdateAttachmentAsync(TaskNoteModel model, JobTaskModel parentTask)
        {
            try
            {
                if (model.IsDeleted)
                {
                    return await DeleteAttachmentAsync(parentTask, model.Id);
                }
                var ts = DateTime.UtcNow;
                // IgnoreQueryFilters lets an already soft-deleted note be found and updated too.
                var oldNote = await DbContext.JobTaskNotes.AsNoTracking()
                     .IgnoreQueryFilters()
                     .Include(a => a.Attachments)
                     .Where(a => a.Id == model.Id)
                     .FirstOrDefaultAsync();

                // An unknown note returns false before a transaction is opened.
                if (oldNote == null)
                {
                    return false;
                }
                await DbContext.Database.BeginTransactionAsync();

                model.Url = model.NewUrl;
                oldNote.ModifiedTime = ts;
                oldNote.ModifiedBy = CurrentUser.Id;
                oldNote.Text = model.Text;

                if (oldNote.Attachments.Any())
                {
                    var attachment = oldNote.Attachments.First();
                    attachment.Url = model.Url;
                    attachment.Name = model.Name;
                    attachment.ModifiedTime = ts;
                    attachment.ModifiedBy = CurrentUser.Id;
                    await RawSqlHelper.UpdateAttachmentRawSql(attachment, DbContext, oldNote);
                }
                else if (model.Parent.Attachments.Any())
                {
                    var media = model.Parent.Attachments.First();
                    await RawSqlHelper.AddAttachmentRawSql(media, DbContext, oldNote);
                }

                await RawSqlHelper.UpdateJobTaskNoteRawSql(oldNote, DbContext);

                var queueChanged = await AddNoteQueueRawSql($"{parentTask.JobId}##{parentTask.Id}##{model.Id}", CurrentUser.Id);

                DbContext.Database.CommitTransaction();
                if (queueChanged)
                {
                    ShowHasUpdates();
                }
                var foundNote = parentTask.Task.Notes.FirstOrDefault(a => a.Id == oldNote.Id);
                if (foundNote != null)
                {
                    parentTask.Task.Notes.Remove(foundNote);
                    // The updated note is added at the end, so its position in the list changes. A
                    // note not already in the list is not added.
                    parentTask.Task.Notes.Add(oldNote);
                }

                return true;
            }
            catch (Exception e)
            {
                DbContext.Database.RollbackTransaction();
                Logger.Error($"UpdateAttachmentAsync Failed : {e}");
            }

            return false;
        }

        /// <summary>
        /// This soft-deletes the note, not its attachment rows, and queues the change for sync. A
        /// note that does not exist rolls the transaction back and returns false.
        /// </summary>
        private async Task<bool> DeleteAttachmentAsync(JobTaskModel parentTask, Guid noteId)
        {
            try
            {
                await DbContext.Database.BeginTransactionAsync();

                // This query is tracked and ignores query filters, so a note that is already
                // soft-deleted is found again and queued once more.
                var oldNote = await DbContext.JobTaskNotes
                    .IgnoreQueryFilters()
                    .Include(a => a.Attachments)
                    .Where(a => a.Id == noteId)
                    .FirstOrDefaultAsync();

                if (oldNote != null)
                {
                    var success = await AddNoteQueueRawSql($"{parentTask.JobId}##{parentTask.Id}##{noteId}", CurrentUser.Id);
                    oldNote.IsDeleted = true;
                    await RawSqlHelper.UpdateJobTaskNoteRawSql(oldNote, DbContext);

                    DbContext.Database.CommitTransaction();
                    if (success)
                    {
                        ShowHasUpdates();
                    }

                    var foundNote = parentTask.Task.Notes.FirstOrDefault(a => a.Id == oldNote.Id);
                    if (foundNote != null)
                    {
                        parentTask.Task.Notes.Remove(foundNote);
                    }

                    return true;
                }
                DbContext.Database.RollbackTransaction();
            }
            catch (Exception e)
            {
                DbContext.Database.RollbackTransaction();
                Logger.Error($"DeleteAttachmentAsync Failed : {e}");
            }

            return false;
        }


        /// <summary>
        /// Builds a new queue row with a fresh id, the attachment name, the given key and the
        /// current UTC time, and writes it through RawSqlHelper. It returns true whenever the write
        /// does not throw.
        /// </summary>
        private async Task<bool> AddNoteQueueRawSql(string key, string userId)
        {
            var newSyncSetting = new SyncSetting
            {
                Id = Guid.NewGuid(),
                Name = TaskAttachmentModified,
                Value = key,
                ModifiedTime = DateTime.UtcNow,
                ModifiedBy = userId,
            };
            await RawSqlHelper.AddTaskQueue(newSyncSetting, DbContext);
            return true;
        }

        /// <summary>
        /// A null modifiedTime becomes the current UTC time, so a call with only an id and a user
        /// stamps the queue row at call time. Returns true whenever the write does not throw.
        /// </summary>
        private async Task<bool> AddTaskQueueRawSql(string taskId, string userId, DateTime? modifiedTime = null)
        {
            if (modifiedTime == null)
            {
                modifiedTime = DateTime.UtcNow;
            }
            var newSyncSetting = new SyncSetting
            {
                Id = Guid.NewGuid(),
                Name = TaskModifiedEntry,
                Value = taskId,
                ModifiedTime = modifiedTime.Value,
                ModifiedBy = userId
            };
            await RawSqlHelper.AddTaskQueue(newSyncSetting, DbContext);
            return true;
        }

        private async Task<bool> UpdateTaskQueueRawSql(string taskId, string userId, DateTime? modifiedTime = null)
        {
            if (modifiedTime == null)
            {
                modifiedTime = DateTime.UtcNow;
            }
            var newSyncSetting = new SyncSetting
            {
                Id = Guid.NewGuid(),
                Name = TaskModifiedEntry,
                Value = taskId,
                ModifiedTime = modifiedTime.Value,
                ModifiedBy = userId
            };
            await RawSqlHelper.UpdateTaskQueue(newSyncSetting, DbContext);
            return true;
        }

        /// <summary>
        /// Passes this store's DbContext to the event store, so the history row goes through the
        /// same context that holds the open transaction.
        /// </summary>
        public async Task AddTaskHistoryRawSql(JobItem task, TaskState state)
        {
            await EventDataStore.AddTaskHistoryRawSql(task, state, DbContext);
        }

        /// <summary>
        /// Same as AddTaskHistoryRawSql for job events. The data text becomes the event's detail,
        /// such as a status name or an assignee's full name.
        /// </summary>
        public async Task AddEventHistorySql(JobItem task, HistoryEventType eventType, string data)
        {
            await EventDataStore.AddEventHistorySql(task, eventType, data, DbContext);
        }

        /// <summary>
        /// Sends the "ShowUpdateMessage" message with true and this store as sender, through the
        /// Xamarin.Forms MessagingCenter.
        /// </summary>
        private void ShowHasUpdates()
        {
            Xamarin.Forms.MessagingCenter.Send<object, bool>(this, "ShowUpdateMessage", true);
        }

        /// <summary>
        /// Inserts new job items with their assets, attribute rows, task items and GPS in one
        /// transaction, then returns the job's refreshed items from GetJobItems. Returns null when
        /// the job is missing or on failure, after rollback. Items without a WorkflowItem_Id are
        /// skipped without being written.
        /// </summary>
        public async Task<ICollection<JobItem>> AddJobItems(Job job, ICollection<JobItem> jobItems)
        {
            try
            {
                var targetJob = await DbContext.Jobs
                    .AsNoTracking()
                    .Include(j => j.Workflow).ThenInclude(w => w.Version)
                    .Include(j => j.JobItems)
                    .FirstOrDefaultAsync(a => a.Id == job.Id);

                if (targetJob == null)
                {
                    return null;
                }

                // The location is read once and stamped on every new item and child task in this
                // call.
                var location = LocationService.GetLastKnownLocation();
                await DbContext.Database.BeginTransactionAsync();
                bool hasChanges = false;
                foreach (var item in jobItems)
                {
                    // Navigation properties are cleared before the raw inserts. Each item's
                    // ModifiedTime is set here, but its ModifiedBy comes from the item, not from
                    // CurrentUser.
                    item.Job = null;
                    item.ModifiedTime = DateTime.UtcNow;
                    if (item.WorkflowItem_Id != null)
                    {

                        item.WorkflowItem = null;
                        if (item.Asset != null)
                        {
                            await RawSqlHelper.AddAssetsRawSql(item.Asset, DbContext);
                            if (item.Asset.Attributes != null && item.Asset.Attributes.Any())
                            {
                                foreach (var attribute in item.Asset.Attributes)
                                {
                                    await RawSqlHelper.AddAssetAttributesRawSql(attribute, DbContext);
                                }
                            }
                        }

                        var jt = item as JobTask;
                        if (jt != null)
                        {
                            if (jt.JobTaskSetId.HasValue)
                            {
                                // The parent set is found only among items stored with the job
                                // when targetJob was loaded, so a set added in the same call is
                                // not found. The asset gets the set's AssetId as parent only when
                                // both are present.
                                var parentJobTaskSet = targetJob.JobItems.FirstOrDefault(a => a.Id == jt.JobTaskSetId);
                                if (jt.Asset != null && parentJobTaskSet != null)
                                {
                                    if (parentJobTaskSet.AssetId.HasValue)
                                    {
                                        jt.Asset.ParentAssetId = parentJobTaskSet.AssetId;
                                    }
                                }
                                jt.JobTaskSet = null;
                            }
                            // A JobTask gets its history and queue row before its own row is
                            // inserted below, all in the same transaction. A JobTaskSet itself
                            // gets neither here, only its children do.
                            await AddTaskHistoryRawSql(item, TaskState.Created);

                            var hasChange = await AddTaskQueueRawSql($"{item.Id}", item.ModifiedBy, item.ModifiedTime);
                            if (hasChange)
                            {
                                hasChanges = true;
                            }                            
                        }

                        var taskSet = item as JobTaskSet;
                        // Each child task is inserted with its asset, attributes, GPS and task
                        // items, and gets its own queue row and history. The child queue rows use
                        // the parent item's ModifiedBy and ModifiedTime.
                        if (taskSet != null && taskSet.JobTasks.Any())
                        {
                            foreach (var task in taskSet.JobTasks)
                            {
                                task.WorkflowItem = null;
                                if (task.Asset != null)
                                {
                                    await RawSqlHelper.AddAssetsRawSql(task.Asset, DbContext);
                                    if (task.Asset.Attributes != null && task.Asset.Attributes.Any())
                                    {
                                        foreach (var attribute in task.Asset.Attributes)
                                        {
                                            await RawSqlHelper.AddAssetAttributesRawSql(attribute, DbContext);
                                        }
                                    }
                                }

                                if (Math.Abs(location.Latitude) > 0d && Math.Abs(location.Longitude) > 0d)
                                {
                                    task.GPS = new GeoPoint
                                    {
                                        Latitude = location.Latitude,
                                        Longitude = location.Longitude,
                                        Hdop = LocationService.HdopValue
                                    };
                                }
                                await RawSqlHelper.AddTaskRawSql(task, DbContext);

                                if (task.TaskItems != null && task.TaskItems.Any())
                                {
                                    foreach (var taskItem in task.TaskItems)
                                    {
                                        // Each task item is pointed at its task's id before
                                        // insert, whatever JobItemId it carried.
                                        taskItem.JobItemId = task.Id;
                                        await RawSqlHelper.AddTaskItemRawSql(taskItem, DbContext);
                                    }
                                }

                                var hasChange = await AddTaskQueueRawSql($"{task.Id}", item.ModifiedBy, item.ModifiedTime);
                                if (hasChange)
                                {
                                    hasChanges = true;
                                }
                                await AddTaskHistoryRawSql(task, TaskState.Created);
                            }
                        }

                        if (Math.Abs(location.Latitude) > 0d && Math.Abs(location.Longitude) > 0d)
                        {
                            item.GPS = new GeoPoint
                            {
                                Latitude = location.Latitude,
                                Longitude = location.Longitude,
                                Hdop = LocationService.HdopValue
                            };
                            Logger.Debug($"CURRENT LOCATION TASK ADD= Lat:{location.Latitude}, Lng:{location.Longitude}");
                        }
                        await RawSqlHelper.AddTaskRawSql(item, DbContext);

                        if (item.TaskItems != null && item.TaskItems.Any())
                        {
                            foreach (var taskItem in item.TaskItems)
                            {
                                taskItem.JobItemId = item.Id;
                                await RawSqlHelper.AddTaskItemRawSql(taskItem, DbContext);
                            }
                        }

                    }
                }

                DbContext.Database.CommitTransaction();
                Notifier.ToastMessage("Job Item/s has been added.");
                if (hasChanges)
                {
                    ShowHasUpdates();
                }

                // Reloads through GetJobItems so the caller gets the display-ready list, linked to
                // the job as loaded here.
                return await GetJobItems(targetJob);
                

            }
            catch (Exception e)
            {
                Logger.Error($"AddJobItems FAILED : {e}");
                DbContext.Database.RollbackTransaction();
            }

            return null;
        }

        /// <summary>
        /// Removes queue rows by id with a tracked query and SaveChangesAsync, not raw SQL, and
        /// without an explicit transaction. Rows in the temp database go only when isSyncRunning is
        /// false. Errors are tracked and not rethrown.
        /// </summary>
        public async Task DeleteSyncQueues(ICollection<Guid> idsToDelete, bool isSyncRunning)
        {
            try
            {
                var queues = await DbContext.SyncSettings.Where(a => idsToDelete.Contains(a.Id)).ToListAsync();
                if (queues.Any())
                {
                    DbContext.SyncSettings.RemoveRange(queues);
                    await DbContext.SaveChangesAsync();
                }
                if (!isSyncRunning)
                {
                    var tempQueues = await TempDbContext.Queues.Where(a => idsToDelete.Contains(a.Id)).ToListAsync();
                    if (tempQueues.Any())
                    {
                        TempDbContext.Queues.RemoveRange(tempQueues);
                        await TempDbContext.SaveChangesAsync();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.TrackError(e, new Dictionary<string, string>
                {
                    {"Method", "DeleteSyncQueues"},
                    {"User", CurrentUser.UserName }
                });
            }
        }

        /// <summary>
        /// Copies synced attachment URLs from processed offline notes onto Attachments rows in one
        /// transaction, then removes the processed offline rows from the temp database unless a
        /// sync is running. Returns true on success and false after tracking the error.
        /// </summary>
        public async Task<bool> ApplyNoteChanges(ICollection<TempOfflineModel> processedNotes, bool isSyncRunning)
        {
            try
            {
                var ids = processedNotes.Select(a => a.Id).ToList();
                var notes = await DbContext.MediaImages.AsNoTracking()
                    .Where(a => ids.Contains(a.Id))
                    .ToListAsync();

                // The {0} to {2} placeholders are passed to ExecuteSqlCommandAsync as SQL
                // parameters, not spliced into the text.
                var insertSql = "Update Attachments Set ModifiedTime = {0}, Url = {1} Where Id = {2};";
                try
                {
                    await DbContext.Database.BeginTransactionAsync();

                    foreach (var note in processedNotes)
                    {
                        var image = notes.FirstOrDefault(a => note.Id.Equals(a.Id));

                        if (image != null)
                        {
                            // A row is updated only when the offline change is at least as new as
                            // the stored row and the URL differs. With the row stored at 10:00, a
                            // change at 10:05 is applied and one at 09:55 is skipped.
                            if (note.ModifiedTime >= image.ModifiedTime)
                            {
                                if (note.Data != image.Url)
                                {
                                    await DbContext.Database.ExecuteSqlCommandAsync(insertSql, note.ModifiedTime, note.Data, image.Id);
                                }
                            }
                        }
                    }
                    DbContext.Database.CommitTransaction();
                }
                catch
                {
                    DbContext.Database.RollbackTransaction();
                    throw;
                }

                if (!isSyncRunning)
                {
                    var idsToDelete = processedNotes.Select(a => a.Id).ToList();
                    var tempNotes = await TempDbContext.OfflineChanges.Where(a => idsToDelete.Contains(a.Id)).ToListAsync();
                    if (tempNotes.Any())
                    {
                        TempDbContext.OfflineChanges.RemoveRange(tempNotes);
                        await TempDbContext.SaveChangesAsync();
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                Logger.TrackError(e, new Dictionary<string, string>
                {
                    {"Method", "ApplyNoteChanges"},
                    {"User", CurrentUser.UserName }
                });
            }

            return false;
        }

        /// <summary>
        /// Same flow as ApplyNoteChanges, applied to JobTaskItems values. A processed item updates
        /// its row only when it is at least as new as the row and its data differs from the stored
        /// value.
        /// </summary>
        public async Task<bool> ApplyTaskItemChanges(ICollection<TempOfflineModel> processedItems, bool isSyncRunning)
        {
            try
            {
                var ids = processedItems.Select(a => a.Id).ToList();
                var items = await DbContext.JobTaskItems.AsNoTracking()
                    .Where(a => ids.Contains(a.Id))
                    .ToListAsync();

                var insertSql = "Update JobTaskItems Set ModifiedTime = {0}, Value = {1} Where Id = {2};";
                try
                {
                    await DbContext.Database.BeginTransactionAsync();

                    foreach (var item in processedItems)
                    {
                        var taskItem = items.FirstOrDefault(a => item.Id.Equals(a.Id));

                        if (taskItem != null)
                        {
                            if (item.ModifiedTime >= taskItem.ModifiedTime)
                            {
                                if (item.Data != taskItem.Value)
                                {
                                    await DbContext.Database.ExecuteSqlCommandAsync(insertSql, item.ModifiedTime, item.Data, taskItem.Id);
                                }
                            }
                        }
                    }
                    DbContext.Database.CommitTransaction();
                }
                catch
                {
                    DbContext.Database.RollbackTransaction();
                    throw;
                }

                if (!isSyncRunning)
                {
                    var idsToDelete = processedItems.Select(a => a.Id).ToList();
                    var tempItems = await TempDbContext.OfflineChanges.Where(a => idsToDelete.Contains(a.Id)).ToListAsync();
                    if (tempItems.Any())
                    {
                        TempDbContext.OfflineChanges.RemoveRange(tempItems);
                        await TempDbContext.SaveChangesAsync();
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                Logger.TrackError(e, new Dictionary<string, string>
                {
                    {"Method", "ApplyTaskItemChanges"},
                    {"User", CurrentUser.UserName }
                });
            }

            return false;
        }

        public async Task<ICollection<TempOfflineModel>> GetTempNotes(ICollection<Guid> parentIds, int state)
        {
            // Returns offline note changes whose ParentId is among the given ids.
            return await TempDbContext.OfflineChanges.AsNoTracking().Where(a => a.Type == TempOfflineModel.Note && parentIds.Contains(a.ParentId.Value)).ToListAsync();
        }

        public async Task<ICollection<TempOfflineModel>> GetTempTaskItems(Guid taskId, int state)
        {
            // Returns offline task item changes whose ParentId equals the given task id.
            return await TempDbContext.OfflineChanges.AsNoTracking().Where(a => a.Type == TempOfflineModel.Task && a.ParentId.Equals(taskId)).ToListAsync();
        }

        /// <summary>
        /// Removes history rows from both databases. In the device database rows are matched by
        /// OfflineId, while in the temp database they are matched by Id. Temp rows are removed only
        /// when isSyncRunning is false, and errors are tracked, not rethrown.
        /// </summary>
        public async Task DeleteHistory(ICollection<Guid> idsToDelete, bool isSyncRunning)
        {
            try
            {
                var queues = await DbContext.JobHistory.Where(a => idsToDelete.Contains(a.OfflineId.Value))
                    .ToListAsync();

                if (queues.Any())
                {
                    DbContext.JobHistory.RemoveRange(queues);
                    await DbContext.SaveChangesAsync();
                }
                if (!isSyncRunning)
                {
                    var tempHistoryItems = await TempDbContext.History.Where(a => idsToDelete.Contains(a.Id)).ToListAsync();
                    if (tempHistoryItems.Any())
                    {
                        TempDbContext.History.RemoveRange(tempHistoryItems);
                        await TempDbContext.SaveChangesAsync();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.TrackError(e, new Dictionary<string, string>
                {
                    {"Method", "DeleteHistory"},
                    {"User", CurrentUser.UserName }
                });
            }
        }
    }
}
