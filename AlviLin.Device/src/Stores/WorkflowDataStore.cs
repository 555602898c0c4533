/*
 * Keeps the device's local workflow database in step with the server API and reads workflows and
 * task rules back for the app. Each delta sync reads the stored rows through the shared DbContext
 * and asks the API client for rows changed since a derived start time. It then splits the result
 * into adds, deletes and updates with the sync comparers, and writes them with raw SQL helpers
 * inside explicit transactions. SyncAll runs the six syncs in a fixed order, and that order
 * matters because the workflow, workflow item and task rule syncs pass timestamps to each other
 * through the LastWorkflowSync and LastWorkflowItemSync settings. Progress text goes to the logger
 * and, when enabled, to MessagingCenter subscribers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using AlviLin.Device.Foundation;
using AlviLin.Device.Interfaces;
using AlviLin.Device.Interfaces.DataStores;
using AlviLin.Device.Interfaces.Logging;
using AlviLin.Device.Services;
using Microsoft.EntityFrameworkCore;
using AlviLin.DataDomain.Common.Models;
using AlviLin.DataDomain.Common.Models.Abstract;
using AlviLin.DataDomain.Common.Models.Auditing;
using AlviLin.DataDomain.Common.Models.RuleActions;
using AlviLin.DataDomain.Common.Sync;
using AlviLin.DataDomain.DeviceDb;
using Xamarin.Forms;

namespace AlviLin.Device.Stores
{

    public class WorkflowDataStore : IWorkflowDataStore
    {
        /// <summary>
        /// Performs the raw SQL inserts and updates used by the sync methods; created once in the
        /// constructor and shared by every sync run of this store.
        /// </summary>
        private readonly DataStoreRawSqlHelper _rawSqlHelper;
        private readonly IApiClientService _apiClient;
        private readonly INLogger _logger;
        private readonly IDeviceDbContextService _deviceDbContextService;
        private readonly IAlviLinSettings _settings;
        /// <summary>
        /// Gates progress broadcasts in UpdateSyncMessage and the output of LogDebug. It starts
        /// true, so sync methods called directly show progress. SyncAll overwrites it with its
        /// isManualSync argument, and it keeps that value after SyncAll returns.
        /// </summary>
        bool _toUpdateMessage = true;

        /// <summary>
        /// The logger is created for this type first and then handed to the context service, so
        /// from here on the shared service logs through this store's logger.
        /// </summary>
        public WorkflowDataStore(IDeviceDbContextService ctx,IApiClientService apiClient, IAlviLinLoggingService logger, IAlviLinSettings settings)
        {
            _deviceDbContextService = ctx;
            _apiClient = apiClient;
            _logger = logger.GetLogger(GetType());
            _deviceDbContextService.Logger = _logger;
            _settings = settings;
            _rawSqlHelper = new DataStoreRawSqlHelper();
        }
        /// <summary>
        /// Read through the service on each access, so every query and transaction in this class
        /// uses whatever context the service currently holds. A transaction begun through
        /// AppDb.Database belongs to that context, which is why commit and rollback calls later
        /// reach it again through this property.
        /// </summary>
        private DeviceDataContext AppDb => _deviceDbContextService.DbContext;

        /// <summary>
        /// Delegates to the API client; no local state changes.
        /// </summary>
        public void ResetHttpClient()
        {
            _apiClient.ResetHttpClient();
        }

        /// <summary>
        /// Adds through EF change tracking and saves at once. True means SaveChanges reported at
        /// least one written row. Any other pending changes in the shared context are saved by the
        /// same call.
        /// </summary>
        public async Task<bool> AddItemAsync(Workflow item)
        {
            await AppDb.Workflows.AddAsync(item);
            return await AppDb.SaveChangesAsync() > 0;
        }

        /// <summary>
        /// Remove marks the entity for deletion, attaching it first if the context does not track
        /// it. The result is true when the save wrote at least one row.
        /// </summary>
        public async Task<bool> DeleteItemAsync(Workflow item)
        {
            AppDb.Workflows.Remove(item);
            return await AppDb.SaveChangesAsync() > 0;
        }

        /// <summary>
        /// Returns an untracked graph, so edits to it are not saved by later SaveChanges calls. A
        /// null id gives null; an id that is not a number throws from long.Parse.
        /// </summary>
        public async Task<Workflow> GetItemAsync(string id)
        {
            if (id == null) return null;
            var wf = await AppDb.Workflows.AsNoTracking()
                .FirstOrDefaultAsync(a => a.Id == long.Parse(id));

            if (wf == null) return null;

            // Items are loaded in a second query with their task items' control types and value
            // lists, and with their asset type filter's attributes and parent type. Include is
            // repeated before each ThenInclude because that is how EF Core reaches two branches
            // under the same navigation.
            wf.WorkflowItems = await AppDb.WorkflowItems.AsNoTracking()
                .Include(i => i.WorkflowTaskItems)
                .ThenInclude(i => i.DisplayedControlType)
                .Include(i => i.WorkflowTaskItems)
                .ThenInclude(i => i.ValidValueList)
                .Include(i => i.AssetTypeFilter)
                .ThenInclude(i => i.Attributes)
                .Include(i => i.AssetTypeFilter)
                .ThenInclude(i => i.ParentAssetType)
                .Where(a => a.WorkflowId == wf.Id).ToListAsync();

            // Task sets get their Tasks rebuilt from the same flat list: a WorkflowTask belongs to
            // a set when its WorkflowTaskSetId equals the set's Id. Example: set 5, task 8 with
            // set 5 and task 9 with set 7 give set 5 the Tasks [task 8]. The tasks also stay in
            // WorkflowItems.
            if (wf.WorkflowItems != null && wf.WorkflowItems.Any())
            {
                foreach (var taskSet in wf.WorkflowItems.OfType<WorkflowTaskSet>())
                {
                    // Every task set gets a non-null list, which stays empty when no task points
                    // at it.
                    taskSet.Tasks = new List<WorkflowTask>();
                    var childItems = wf.WorkflowItems.OfType<WorkflowTask>().Where(a => a.WorkflowTaskSetId == taskSet.Id).ToList();
                    if (childItems.Any())
                    {
                        taskSet.Tasks = childItems;
                    }
                }
            }

            return wf;
        }

        /// <summary>
        /// Returns the workflows visible through the context's query filters, untracked. A failing
        /// query is logged and rethrown unchanged.
        /// </summary>
        public async Task<IEnumerable<Workflow>> GetItemsAsync(bool forceRefresh = false)
        {
            try
            {
                var toReturn = await AppDb.Workflows.AsNoTracking().ToListAsync();

                _logger.Debug($"Workflows.GetItemsAsync() = {toReturn.Count} Workflow items ");
                return toReturn;
            }
            catch (Exception e)
            {
                _logger.Error($"Workflows.GetItemsAsync() exception: {e.Message}", e);
                throw;
            }
        }

        /// <summary>
        /// Reports false without touching the database.
        /// </summary>
        public Task<bool> UpdateItemAsync(Workflow item)
        {
            return Task.FromResult(false);
        }

        #region Sync Methods

        /// <summary>
        /// Adds Workflows to the Data store
        /// </summary>
        public async Task SyncWorkflowsDeltaSync()
        {
            // sw times each phase and is restarted before each write pass; mainTimer times the
            // whole run for the final log line.
            var sw = Stopwatch.StartNew();

            var mainTimer = Stopwatch.StartNew();

            try
            {
                // Query filters are ignored so that rows hidden by them still count as existing
                // and are matched rather than inserted again.
                var existingItems = await AppDb.Workflows.AsNoTracking().IgnoreQueryFilters().ToListAsync();

                ICollection<Workflow> dataFromApi;

                // In active mode the API receives each stored workflow's sync metadata and returns
                // what differs. Otherwise it returns workflows changed after the newest stored
                // ModifiedTime, or after DateTime.MinValue when the table is empty, which asks for
                // everything.
                if (_settings.DoSyncActiveWorkflow)
                {
                    var syncData = existingItems.Select(a => a.GetSyncMetaData()).ToList();
                    dataFromApi = await _apiClient.GetWorkflowsDelta(syncData);
                }
                else
                {

                    var defDate = DateTime.MinValue;
                    var modifiedTimes = existingItems.Select(a => a.ModifiedTime).ToList();
                    if (modifiedTimes.Any())
                    {
                        // An ascending sort followed by Last gives the maximum. Example: 3 Jan, 1
                        // Jan and 5 Jan yield 5 Jan.
                        defDate = modifiedTimes.OrderBy(a => a).Last();
                    }

                    dataFromApi = await _apiClient.GetWorkflows(defDate);
                }

                sw.Stop();
                _logger.Debug($"SyncWorkflowItems API Call {sw.Elapsed.TotalSeconds} secs : Count={dataFromApi.Count}");

                // An empty API result skips all writes and leaves LastWorkflowSync untouched.
                if (dataFromApi.Any())
                {
                    var updates = new List<Workflow>();
                    // Deletes are every API workflow flagged IsDeleted, whether or not it is
                    // stored locally. They are soft deletes, written as updates.
                    var deletes = dataFromApi.Where(a => a.IsDeleted).ToList();

                    List<Workflow> adds;
                    if (existingItems.Any())
                    {
                        // Adds are the API workflows that match no stored workflow under
                        // SyncComparer. Except also drops duplicates within the API result under
                        // that comparer.
                        adds = dataFromApi.Except(existingItems, new SyncComparer<Workflow>()).ToList();

                        // Intersect yields stored workflows that match an API workflow under
                        // SyncUpdateComparer. Their Ids then select the API copies, which carry
                        // the new values to write.
                        var updatedIds = existingItems.Intersect(dataFromApi, new SyncUpdateComparer<Workflow>()).Select(a => a.Id).ToList();
                        if (updatedIds.Any())
                        {
                            updates = dataFromApi.Where(a => updatedIds.Contains(a.Id)).ToList();
                        }
                    }
                    else
                    {
                        // With an empty table every API workflow is an add, so no comparison is
                        // made.
                        adds = dataFromApi.ToList();
                    }

                    if (adds.Any())
                    {
                        sw.Restart();

                        // Each write pass runs in its own transaction. If a later pass throws, the
                        // catch rolls back only the open one, so passes already committed stay in
                        // the database.
                        AppDb.Database.BeginTransaction();

                        await UpdateSyncMessage($"Adding {adds.Count} workflows");

                        foreach (var wf in adds)
                        {
                            // A workflow that arrives already deleted is still inserted here. It
                            // is also queued for the delete pass, which then writes its IsDeleted
                            // flag through an update.
                            if (wf.IsDeleted)
                            {
                                deletes.Add(wf);
                            }

                            // The raw SQL insert needs a Version, so a missing one is replaced
                            // with a default AlviLinVersion.
                            if (wf.Version == null)
                            {
                                wf.Version = new AlviLinVersion();
                            }

                            await _rawSqlHelper.AddWorkflowRawSql(wf, AppDb);
                        }

                        AppDb.Database.CommitTransaction();

                        _logger.Debug($"SyncWorkflowsDeltaSync After ADD {sw.Elapsed.TotalSeconds} secs");
                    }

                    // Deletes run after adds so that rows inserted above exist when their deleted
                    // state is written.
                    if (deletes.Any())
                    {
                        sw.Stop();
                        sw.Restart();

                        AppDb.Database.BeginTransaction();

                        await UpdateSyncMessage($"Deleting {deletes.Count} workflows");

                        foreach (var wf in deletes)
                        {
                            if (wf.Version == null)
                            {
                                wf.Version = new AlviLinVersion();
                            }

                            // These are the same object instances held in dataFromApi. An update
                            // pass that writes one of them later therefore also writes it as
                            // deleted.
                            wf.IsDeleted = true;

                            await _rawSqlHelper.UpdateWorkflowRawSql(wf, AppDb);
                        }

                        AppDb.Database.CommitTransaction();

                        _logger.Debug($"SyncWorkflowsDeltaSync After DELETE {sw.Elapsed.TotalSeconds} secs");
                    }

                    // Updates run last; each writes the API copy over the stored row.
                    if (updates.Any())
                    {

                        sw.Stop();
                        sw.Restart();

                        AppDb.Database.BeginTransaction();

                        await UpdateSyncMessage($"Updating {updates.Count} workflows");

                        foreach (var wf in updates)
                        {
                            if (wf.Version == null)
                            {
                                wf.Version = new AlviLinVersion();
                            }

                            await _rawSqlHelper.UpdateWorkflowRawSql(wf, AppDb);
                        }

                        AppDb.Database.CommitTransaction();

                        _logger.Debug($"SyncWorkflowsDeltaSync After UPDATE {sw.Elapsed.TotalSeconds} secs");

                    }

                    // LastWorkflowSync becomes the earliest CreatedTime among non-deleted API
                    // workflows, in round-trip "o" format. When every API workflow is deleted,
                    // FirstOrDefault gives DateTime.MinValue. SyncWorkflowItemsDeltaSync reads
                    // this value and lowers its own start time to it when it is earlier.
                    var wfLastModified = dataFromApi.Where(a => !a.IsDeleted).Select(a => a.CreatedTime).OrderBy(a => a).FirstOrDefault();
                    _settings.LastWorkflowSync = wfLastModified.ToString("o");

                }

                sw.Stop();
                _logger.Debug($"SyncWorkflows Completed in {mainTimer.Elapsed.TotalSeconds} secs");

                return;
            }
            catch (Exception e)
            {
                // The rollback targets the transaction open on the context, so only the failing
                // pass is undone. The exception is rethrown for SyncAll to wrap.
                _logger.Error($"SyncWorkflow failed with -> {e}");
                AppDb.Database.RollbackTransaction();
                throw;
            }
            finally
            {
                sw.Stop();
                mainTimer.Stop();
            }
        }

        /// <summary>
        /// Adds WorkflowItems to the Data store
        /// </summary>
        public async Task SyncWorkflowItemsDeltaSync()
        {
            var sw = Stopwatch.StartNew();

            var mainTimer = Stopwatch.StartNew();

            try
            {
                // Start time for the API query. It stays MinValue, asking for all items, when no
                // date is found.
                var lastModified = DateTime.MinValue;
                var existingItems = await AppDb.WorkflowItems.IgnoreQueryFilters().AsNoTracking().ToListAsync();

                ICollection<WorkflowItem> dataFromApi;

                if (_settings.DoSyncActiveWorkflow)
                {
                    // In active mode only items whose WorkflowId belongs to a stored workflow set
                    // the start time, and the same Id list limits the API query. The workflow Id
                    // list honours the query filters, while the item dates ignore them.
                    var wfIds = await AppDb.Workflows.AsNoTracking().Select(a => a.Id).ToListAsync();
                    var dates = await AppDb.WorkflowItems.AsNoTracking().IgnoreQueryFilters()
                                .Where(a => wfIds.Contains(a.WorkflowId))
                                .OrderBy(a => a.ModifiedTime)
                                .Select(a => a.ModifiedTime)
                                .ToListAsync();

                    if (dates.Any())
                    {
                        lastModified = dates.Last();

                        // LastWorkflowSync here is the value the workflow sync just wrote: the
                        // earliest creation time of the workflows it received.
                        var lastWfItemSync = SyncHelper.ParseDate(_settings.LastWorkflowSync);

                        // The start time is pulled back to just before that value only when the
                        // value is set and earlier. Example: newest stored item at 10:00 and
                        // LastWorkflowSync at 09:30 give a query from just before 09:30, so items
                        // of a workflow created at 09:30 and modified before 10:00 are returned.
                        // With LastWorkflowSync at 11:00, 10:00 stays.
                        if (lastWfItemSync > DateTime.MinValue && lastWfItemSync < lastModified)
                        {
                            lastModified = lastWfItemSync.AddSeconds(-.0001);
                        }

                    }

                    dataFromApi = await _apiClient.GetActiveWorkflowItems(lastModified, wfIds);

                }
                else
                {
                    // Without active mode the start time is the newest ModifiedTime over all
                    // stored items, filters ignored.
                    var dates = existingItems.OrderBy(a => a.ModifiedTime).Select(a => a.ModifiedTime).ToList();
                    if (dates.Any())
                    {
                        lastModified = dates.Last();
                    }

                    dataFromApi = await _apiClient.GetWorkflowItems(lastModified);
                }

                sw.Stop();
                _logger.Debug($"SyncWorkflowItems API Call {sw.Elapsed.TotalSeconds} secs : Count={dataFromApi.Count}");

                if (dataFromApi.Any())
                {
                    var updates = new List<WorkflowItem>();
                    // Same add, delete and update split as the workflow sync, using the comparers
                    // for WorkflowItem.
                    var deletes = dataFromApi.Where(a => a.IsDeleted).ToList();

                    List<WorkflowItem> adds;
                    if (existingItems.Any())
                    {
                        adds = dataFromApi.Except(existingItems, new SyncComparer<WorkflowItem>()).ToList();

                        var updatedIds = existingItems.Intersect(dataFromApi, new SyncUpdateComparer<WorkflowItem>()).Select(a => a.Id).ToList();
                        if (updatedIds.Any())
                        {
                            updates = dataFromApi.Where(a => updatedIds.Contains(a.Id)).ToList();
                        }
                    }
                    else
                    {
                        adds = dataFromApi.ToList();
                    }

                    if (adds.Any())
                    {
                        sw.Restart();

                        AppDb.Database.BeginTransaction();

                        await UpdateSyncMessage($"Adding {adds.Count} workflow items");

                        foreach (var wfi in adds)
                        {
                            await _rawSqlHelper.AddWfItemRawSql(wfi, AppDb);
                        }

                        AppDb.Database.CommitTransaction();

                        _logger.Debug($"SyncWorkflowItems After ADD {sw.Elapsed.TotalSeconds} secs");
                    }

                    if (deletes.Any())
                    {
                        sw.Stop();
                        sw.Restart();


                        AppDb.Database.BeginTransaction();

                        await UpdateSyncMessage($"Deleting {deletes.Count} workflow items");

                        // Deleted items are soft-deleted by writing IsDeleted through the row
                        // update. This loop calls nothing for their statuses or task items.
                        foreach (var del in deletes)
                        {
                            del.IsDeleted = true;

                            await _rawSqlHelper.UpdateWorkflowItem(del, AppDb);
                        }

                        AppDb.Database.CommitTransaction();

                        _logger.Debug($"SyncWorkflowItems After Delete {sw.Elapsed.TotalSeconds} secs");
                    }

                    // Updates go through UpdateWorkflowItemRawSql, which opens transactions per
                    // item instead of one for the whole pass.
                    if (updates.Any())
                    {
                        sw.Stop();

                        sw.Restart();
                        await UpdateWorkflowItemRawSql(updates);
                        _logger.Debug($"SyncWorkflowItems After Updates {sw.Elapsed.TotalSeconds} secs");

                    }

                    // LastWorkflowSync is overwritten with the newest item ModifiedTime and
                    // LastWorkflowItemSync with the earliest; the task rule sync reads the latter.
                    // Example: items modified at 08:00, 09:15 and 10:40 give 10:40 and 08:00. Both
                    // are written only after all passes finished without throwing.
                    var wfItemModLastest = dataFromApi.Select(a => a.ModifiedTime).OrderBy(a => a).Last();
                    var wfItemModEarliest = dataFromApi.Select(a => a.ModifiedTime).OrderBy(a => a).First();
                    _settings.LastWorkflowSync = wfItemModLastest.ToString("o");
                    _settings.LastWorkflowItemSync = wfItemModEarliest.ToString("o");
                }

                sw.Stop();
                _logger.Debug($"SyncWorkflowItems Completed in {mainTimer.Elapsed.TotalSeconds} secs");

                return;
            }
            catch (Exception e)
            {
                _logger.Error($"SyncWorkflowItems failed with -> {e}");
                AppDb.Database.RollbackTransaction();
                throw;
            }
            finally
            {
                sw.Stop();
                mainTimer.Stop();
            }
        }

        /// <summary>
        /// Updates each workflow item one at a time, each in its own transaction. An exception is
        /// logged, rolled back and rethrown, so the caller fails without moving its sync markers.
        /// </summary>
        private async Task UpdateWorkflowItemRawSql(ICollection<WorkflowItem> updates)
        {
            try
            {
                await UpdateSyncMessage($"Updating {updates.Count} workflow items");

                foreach (var item in updates)
                {
                    // The stored copy is read with its work-cycle status links so that those link
                    // rows can be deleted before the new ones go in.
                    var oldItem = await AppDb.WorkflowItems.AsNoTracking()
                        .Include(a => a.WorkflowItemWorkCycleStatuses)
                        .FirstOrDefaultAsync(a => a.Id == item.Id);

                    // Stored status links are deleted in a transaction of their own, committed
                    // before the item's update transaction opens. Example: stored {A, B} and API
                    // {B, C} end as {B, C}: both old rows are deleted and both API rows inserted.
                    if (oldItem.WorkflowItemWorkCycleStatuses.Any())
                    {
                        // The {0} and {1} placeholders are sent as SQL parameters by
                        // ExecuteSqlCommandAsync, not pasted into the text.
                        const string sqlDelQ = "Delete From WorkflowItemWorkCycleStatuses Where WorkCycleStatusId ={0} and WorkflowItemId ={1};";
                        await AppDb.Database.BeginTransactionAsync();

                        foreach (var status in oldItem.WorkflowItemWorkCycleStatuses)
                        {
                            await AppDb.Database.ExecuteSqlCommandAsync(sqlDelQ, status.WorkCycleStatusId, status.WorkflowItemId);
                        }

                        AppDb.Database.CommitTransaction();
                    }

                    // This second transaction covers the item row, its statuses and its task
                    // items, and is committed once per item.
                    await AppDb.Database.BeginTransactionAsync();


                    await _rawSqlHelper.UpdateWorkflowItem(item, AppDb);

                    // Every API status is inserted, since the stored links were removed above.
                    if (item.WorkflowItemWorkCycleStatuses.Any())
                    {
                        foreach (var status in item.WorkflowItemWorkCycleStatuses)
                        {
                            await _rawSqlHelper.AddWorkflowItemStatus(status, AppDb);
                        }
                    }

                    // Task items are compared against every stored task item, query filters
                    // ignored. Those SyncHelper returns as added are inserted, those returned as
                    // updated are updated, and those returned as removed are flagged IsDeleted and
                    // updated. An item whose API copy has no task items skips this step and keeps
                    // its stored ones.
                    if (item.WorkflowTaskItems.Any())
                    {
                        var addTaskItems = await SyncHelper.GetAdded<WorkflowTaskItem, long>(AppDb.WorkflowTaskItems.IgnoreQueryFilters().AsNoTracking(), item.WorkflowTaskItems);
                        if (addTaskItems.Any())
                        {

                            foreach (var task in addTaskItems)
                            {
                                await _rawSqlHelper.AddWorkflowTaskItem(task, AppDb);
                            }
                        }

                        var updatedTaskItems = await SyncHelper.GetUpdated<WorkflowTaskItem, long>(AppDb.WorkflowTaskItems.IgnoreQueryFilters().AsNoTracking(), item.WorkflowTaskItems);
                        if (updatedTaskItems.Any())
                        {
                            foreach (var task in updatedTaskItems)
                            {
                                await _rawSqlHelper.UpdateWorkflowTaskItem(task, AppDb);
                            }
                        }

                        var removedTaskItems = await SyncHelper.GetRemoved<WorkflowTaskItem, long>(AppDb.WorkflowTaskItems.IgnoreQueryFilters().AsNoTracking(), item.WorkflowTaskItems);
                        if (removedTaskItems.Any())
                        {
                            foreach (var task in removedTaskItems)
                            {
                                task.IsDeleted = true;
                                await _rawSqlHelper.UpdateWorkflowTaskItem(task, AppDb);
                            }
                        }
                    }

                    // Commit per item: an exception on a later item rolls back only that item's
                    // open transaction and leaves earlier items written.
                    AppDb.Database.CommitTransaction();

                }

            }
            catch (Exception e)
            {
                _logger.Error($"SyncWorkflowItems : UpdateWorkflowItemRawSql failed with -> {e}");
                AppDb.Database.RollbackTransaction();
                throw;
            }
        }

        public async Task SyncWorkflowTaskRulesDeltaSync()
        {
            var sw = Stopwatch.StartNew();

            var mainTimer = Stopwatch.StartNew();

            try
            {

                var lastModified = DateTime.MinValue;
                // All stored rules, query filters ignored, are the comparison base for the add and
                // update split.
                var existingItems = await AppDb.WorkflowTaskRules.AsNoTracking().IgnoreQueryFilters().ToListAsync();
                ICollection<WorkflowTaskRule> dataFromApi;

                if (_settings.DoSyncActiveWorkflow)
                {
                    var wfIds = await AppDb.Workflows.AsNoTracking().Select(a => a.Id).ToListAsync();
                    // In active mode only rules whose task belongs to a stored workflow set the
                    // start time; the filter runs through the WorkflowTask navigation inside the
                    // query.
                    var dates = await AppDb.WorkflowTaskRules.AsNoTracking().IgnoreQueryFilters()
                                .Where(a => wfIds.Contains(a.WorkflowTask.WorkflowId))
                                .OrderBy(a => a.ModifiedTime)
                                .Select(a => a.ModifiedTime)
                                .ToListAsync();

                    if (dates.Any())
                    {
                        lastModified = dates.Last();

                        // LastWorkflowItemSync at this point is the earliest item ModifiedTime
                        // written by the item sync, and the same pull-back rule as in the item
                        // sync applies to it.
                        var lastWfItemSync = SyncHelper.ParseDate(_settings.LastWorkflowItemSync);

                        if (lastWfItemSync > DateTime.MinValue && lastWfItemSync < lastModified)
                        {
                            lastModified = lastWfItemSync.AddSeconds(-.0001);
                        }

                    }

                    dataFromApi = await _apiClient.GetActiveWorkflowTaskRules(lastModified, wfIds);
                }
                else
                {

                    // Without active mode the newest ModifiedTime over all stored rules is the
                    // start time.
                    var modifiedTimes = existingItems.OrderBy(a => a.ModifiedTime).Select(a => a.ModifiedTime).ToList();
                    if (modifiedTimes.Any())
                    {
                        lastModified = modifiedTimes.Last();
                    }

                    dataFromApi = await _apiClient.GetWorkflowTaskRules(lastModified);
                }

                sw.Stop();
                _logger.Debug($"SyncWorkflowTaskRules API Call {sw.Elapsed.TotalSeconds} secs : Count={dataFromApi.Count}");

                if (dataFromApi.Any())
                {
                    var updates = new List<WorkflowTaskRule>();
                    // Same add, delete and update split as the other syncs, using the comparers
                    // for WorkflowTaskRule.
                    var deletes = dataFromApi.Where(a => a.IsDeleted).ToList();

                    List<WorkflowTaskRule> adds;
                    if (existingItems.Any())
                    {
                        adds = dataFromApi.Except(existingItems, new SyncComparer<WorkflowTaskRule>()).ToList();

                        var updatedIds = existingItems.Intersect(dataFromApi, new SyncUpdateComparer<WorkflowTaskRule>()).Select(a => a.Id).ToList();
                        if (updatedIds.Any())
                        {
                            updates = dataFromApi.Where(a => updatedIds.Contains(a.Id)).ToList();
                        }
                    }
                    else
                    {
                        adds = dataFromApi.ToList();
                    }

                    if (adds.Any())
                    {
                        sw.Restart();

                        AppDb.Database.BeginTransaction();

                        await UpdateSyncMessage($"Adding {adds.Count} workflow task rules");

                        foreach (var wfr in adds)
                        {
                            await _rawSqlHelper.AddWfTaskRulesRawSql(wfr, AppDb);
                        }

                        AppDb.Database.CommitTransaction();

                        _logger.Debug($"SyncWorkflowTaskRules After ADD {sw.Elapsed.TotalSeconds} secs");
                    }

                    if (deletes.Any())
                    {
                        sw.Stop();
                        sw.Restart();

                        AppDb.Database.BeginTransaction();

                        await UpdateSyncMessage($"Deleting {deletes.Count} workflow task rules");

                        foreach (var del in deletes)
                        {
                            // Deleted rules are soft-deleted by writing IsDeleted through the rule
                            // update; their actions are left as stored.
                            del.IsDeleted = true;
                            await _rawSqlHelper.UpdateWfTaskRulesRawSql(del, AppDb);
                        }

                        AppDb.Database.CommitTransaction();

                        _logger.Debug($"SyncWorkflowTaskRules After Delete {sw.Elapsed.TotalSeconds} secs");
                    }

                    if (updates.Any())
                    {
                        sw.Stop();

                        sw.Restart();
                        // Updates go through UpdateWorkflowTaskRulesRawSql, which writes only
                        // rules already stored.
                        await UpdateWorkflowTaskRulesRawSql(updates);
                        _logger.Debug($"SyncWorkflowTaskRules After Update {sw.Elapsed.TotalSeconds} secs");

                    }

                    // LastWorkflowItemSync is overwritten with the newest rule ModifiedTime,
                    // replacing the earliest item time that the item sync wrote.
                    var wfTaskRuleMod = dataFromApi.Select(a => a.ModifiedTime).OrderBy(a => a).Last();
                    _settings.LastWorkflowItemSync = wfTaskRuleMod.ToString("o");
                }

                sw.Stop();
                _logger.Debug($"SyncWorkflowTaskRule Completed in {mainTimer.Elapsed.TotalSeconds} secs");

                return;
            }
            catch (Exception e)
            {
                _logger.Error($"SyncWorkflowTaskRules failed with -> {e}");
                AppDb.Database.RollbackTransaction();
                throw;
            }
            finally
            {
                sw.Stop();
                mainTimer.Stop();
            }
        }

        /// <summary>
        /// Writes rule updates with one transaction per rule. A rule whose Id is not stored is
        /// skipped, so it is neither inserted nor updated here. Errors are logged, the open
        /// transaction is rolled back and the exception rethrown.
        /// </summary>
        private async Task UpdateWorkflowTaskRulesRawSql(ICollection<WorkflowTaskRule> updates)
        {
            try
            {
                await UpdateSyncMessage($"Updating {updates.Count} workflow task rules");

                foreach (var item in updates)
                {
                    if ((await AppDb.WorkflowTaskRules.AsNoTracking()
                            .FirstOrDefaultAsync(a => a.Id == item.Id)) != null)
                    {
                        await AppDb.Database.BeginTransactionAsync();

                        await _rawSqlHelper.UpdateWfTaskRulesRawSql(item, AppDb);

                        // Actions are reconciled only when the API rule has some; an empty list
                        // leaves the stored actions as they are.
                        if (item.Actions.Any())
                        {
                            var toDelete = new List<WorkflowTaskRuleAction>();

                            var actionsAdds = await SyncHelper.GetAdded<WorkflowTaskRuleAction, long>(AppDb.WorkflowTaskRuleActions.IgnoreQueryFilters().AsNoTracking(), item.Actions);
                            if (actionsAdds.Any())
                            {
                                foreach (var actionAdd in actionsAdds)
                                {
                                    // An action that arrives deleted is inserted first and then
                                    // queued, so the final loop writes its IsDeleted flag.
                                    if (actionAdd.IsDeleted == true)
                                    {
                                        toDelete.Add(actionAdd);
                                    }

                                    await _rawSqlHelper.AddTaskRuleAction(actionAdd, AppDb);
                                }
                            }


                            var actionsUpdated = await SyncHelper.GetUpdated<WorkflowTaskRuleAction, long>(AppDb.WorkflowTaskRuleActions.IgnoreQueryFilters().AsNoTracking(), item.Actions);
                            if (actionsUpdated.Any())
                            {
                                foreach (var actionAdd in actionsUpdated)
                                {
                                    await _rawSqlHelper.UpdateTaskRuleAction(actionAdd, AppDb);
                                }
                            }

                            // Stored actions that SyncHelper reports as removed join the same
                            // queue. Every queued action is written back with IsDeleted set to
                            // true.
                            var actionsRemoved = await SyncHelper.GetRemoved<WorkflowTaskRuleAction, long>(AppDb.WorkflowTaskRuleActions.IgnoreQueryFilters().AsNoTracking(), item.Actions);
                            if (actionsRemoved.Any())
                            {
                                toDelete.AddRange(actionsRemoved);
                            }

                            if (toDelete.Any())
                            {
                                foreach (var actionAdd in toDelete)
                                {
                                    actionAdd.IsDeleted = true;
                                    await _rawSqlHelper.UpdateTaskRuleAction(actionAdd, AppDb);
                                }
                            }
                        }

                        AppDb.Database.CommitTransaction();
                    }

                }

            }
            catch (Exception e)
            {
                _logger.Error($"SyncWorkflowTaskRules : UpdateWorkflowTaskRulesRawSql failed with -> {e}");
                AppDb.Database.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Full-table delta sync for pre-population attributes. The start time is the newest stored
        /// ModifiedTime, and the API result is split with the sync comparers and written in add,
        /// delete and update passes, each in one transaction. It writes no settings markers and has
        /// no active-workflow mode.
        /// </summary>
        public async Task SyncPrePopulationAttributesDeltaSync()
        {
            var sw = Stopwatch.StartNew();

            try
            {
                var existingItems = await AppDb.PrePopulationAttributes.AsNoTracking().IgnoreQueryFilters().ToListAsync();

                //Check last updated time to get deltas
                var defDate = DateTime.MinValue;
                var modifiedTimes = existingItems.Select(a => a.ModifiedTime).ToList();
                if (modifiedTimes.Any())
                {
                    defDate = modifiedTimes.OrderBy(a => a).Last();
                }

                var dataFromApi = await _apiClient.GetPrePopulationAttributes(defDate);

                // An empty API result returns at once; the finally block still stops the timer.
                if (!dataFromApi.Any())
                {
                    return;
                }

                var updates = new List<PrePopulationAttribute>();
                // Every API attribute flagged IsDeleted is soft-deleted in the delete pass, stored
                // or not.
                var deletes = dataFromApi.Where(a => a.IsDeleted).ToList();

                List<PrePopulationAttribute> adds;
                if (existingItems.Any())
                {
                    // Adds and updates come from the same Except and Intersect split used for
                    // workflows.
                    adds = dataFromApi.Except(existingItems, new SyncComparer<PrePopulationAttribute>()).ToList();

                    var updatedIds = existingItems.Intersect(dataFromApi, new SyncUpdateComparer<PrePopulationAttribute>()).Select(a => a.Id).ToList();
                    if (updatedIds.Any())
                    {
                        updates = dataFromApi.Where(a => updatedIds.Contains(a.Id)).ToList();
                    }
                }
                else
                {
                    adds = dataFromApi.ToList();
                }

                if (adds.Any())
                {
                    await AppDb.Database.BeginTransactionAsync();

                    await UpdateSyncMessage($"Adding {adds.Count} pre-population attributes");

                    foreach (var item in adds)
                    {
                        await _rawSqlHelper.AddPrepopAttributesRawSql(item, AppDb);
                    }

                    AppDb.Database.CommitTransaction();
                }

                if (deletes.Any())
                {
                    await AppDb.Database.BeginTransactionAsync();

                    await UpdateSyncMessage($"Deleting {deletes.Count} pre-population attributes");

                    foreach (var item in deletes)
                    {
                        item.IsDeleted = true;
                        await _rawSqlHelper.UpdatePrepopAttributesRawSql(item, AppDb);
                    }

                    AppDb.Database.CommitTransaction();
                }

                if (updates.Any())
                {
                    await AppDb.Database.BeginTransactionAsync();

                    await UpdateSyncMessage($"Updating {updates.Count} pre-population attributes");

                    foreach (var item in updates)
                    {
                        await _rawSqlHelper.UpdatePrepopAttributesRawSql(item, AppDb);
                    }

                    AppDb.Database.CommitTransaction();
                }

                sw.Stop();
                _logger.Debug($"SyncPrePopulationAttributes from API {sw.Elapsed.TotalSeconds} secs");

                return;

            }
            catch (Exception e)
            {
                _logger.Error($"SyncPrePopulationAttributes failed with -> {e}");
                AppDb.Database.RollbackTransaction();
                throw;
            }
            finally
            {
                sw.Stop();
            }
        }

        /// <summary>
        /// Same delta pattern as the pre-population sync, but the passes run as adds, updates, then
        /// deletes, and workstream attributes are written together with their workstreams.
        /// </summary>
        public async Task SyncWorkstreamsDeltaSync()
        {
            var sw = Stopwatch.StartNew();
            try
            {
                // The start time is the newest ModifiedTime over all stored workstreams, filters
                // ignored, or MinValue when none are stored.
                var existingItems = await AppDb.Workstreams.AsNoTracking().IgnoreQueryFilters().ToListAsync();

                var defDate = DateTime.MinValue;
                var modifiedTimes = existingItems.Select(a => a.ModifiedTime).ToList();
                if (modifiedTimes.Any())
                {
                    defDate = modifiedTimes.OrderBy(a => a).Last();
                }

                var dataFromApi = await _apiClient.GetWorkstreams(defDate);

                if (!dataFromApi.Any())
                {
                    return;
                }

                var updates = new List<Workstream>();
                var deletes = dataFromApi.Where(a => a.IsDeleted).ToList();

                List<Workstream> adds;
                if (existingItems.Any())
                {
                    adds = dataFromApi.Except(existingItems, new SyncComparer<Workstream>()).ToList();

                    var updatedIds = existingItems.Intersect(dataFromApi, new SyncUpdateComparer<Workstream>()).Select(a => a.Id).ToList();
                    if (updatedIds.Any())
                    {
                        updates = dataFromApi.Where(a => updatedIds.Contains(a.Id)).ToList();
                    }
                }
                else
                {
                    adds = dataFromApi.ToList();
                }

                if (adds.Any())
                {
                    await UpdateSyncMessage($"Adding {adds.Count} workstreams");
                    await AppDb.Database.BeginTransactionAsync();


                    foreach (var wst in adds)
                    {
                        await _rawSqlHelper.AddWorkstreamRawSql(wst, AppDb);

                        // A null attribute collection inserts the workstream alone.
                        if (wst.WorkstreamAttributes != null)
                        {
                            foreach (var attr in wst.WorkstreamAttributes)
                            {
                                await _rawSqlHelper.AddWsAttributesRawSql(attr, AppDb);
                            }

                        }

                    }

                    AppDb.Database.CommitTransaction();



                }

                if (updates.Any())
                {
                    await UpdateSyncMessage($"Updating {updates.Count} workstreams");
                    // Each update gets its own transaction and is written only when the workstream
                    // already exists locally; unknown Ids are skipped without an insert.
                    foreach (var update in updates)
                    {
                        if ((await AppDb.Workstreams.AsNoTracking()
                                .FirstOrDefaultAsync(a => a.Id == update.Id)) != null)
                        {
                            await AppDb.Database.BeginTransactionAsync();

                            await _rawSqlHelper.UpdateWorkstreamRawSql(update, AppDb);
                            // Attributes are reconciled only when the API copy has some. A null or
                            // empty collection leaves the stored attributes unchanged.
                            if (update.WorkstreamAttributes?.Any() == true)
                            {
                                var addWsAttributes = await SyncHelper.GetAdded<WorkstreamAttribute, long>(AppDb.WorkstreamAttributes.IgnoreQueryFilters().AsNoTracking(), update.WorkstreamAttributes);
                                if (addWsAttributes.Any())
                                {

                                    foreach (var attr in addWsAttributes)
                                    {
                                        await _rawSqlHelper.AddWsAttributesRawSql(attr, AppDb);
                                    }
                                }

                                var updatedWsAttributes = await SyncHelper.GetUpdated<WorkstreamAttribute, long>(AppDb.WorkstreamAttributes.IgnoreQueryFilters().AsNoTracking(), update.WorkstreamAttributes);
                                if (updatedWsAttributes.Any())
                                {
                                    foreach (var attr in updatedWsAttributes)
                                    {
                                        await _rawSqlHelper.UpdateWsAttributesRawSql(attr, AppDb);
                                    }
                                }

                                var removedWsAttributes = await SyncHelper.GetRemoved<WorkstreamAttribute, long>(AppDb.WorkstreamAttributes.IgnoreQueryFilters(), update.WorkstreamAttributes);
                                if (removedWsAttributes.Any())
                                {
                                    foreach (var attr in removedWsAttributes)
                                    {
                                        attr.IsDeleted = true;
                                        await _rawSqlHelper.UpdateWsAttributesRawSql(attr, AppDb);
                                    }
                                }
                            }

                            AppDb.Database.CommitTransaction();

                        }
                    }
                }

                // Deletes run last, so a workstream that is both flagged deleted and matched as an
                // update is updated first and then written again with IsDeleted set.
                if (deletes.Any())
                {
                    await UpdateSyncMessage($"Deleting {deletes.Count} workstreams");
                    await AppDb.Database.BeginTransactionAsync();

                    foreach (var wst in deletes)
                    {
                        wst.IsDeleted = true;
                        await _rawSqlHelper.UpdateWorkstreamRawSql(wst, AppDb);
                    }

                    AppDb.Database.CommitTransaction();
                }

                sw.Stop();
                _logger.Debug($"SyncWorkstreams Completed in {sw.Elapsed.TotalSeconds} secs");
                return;

            }
            catch (Exception e)
            {
                _logger.Error($"SyncWorkstreams from API failed with -> {e}");
                AppDb.Database.RollbackTransaction();

                throw;
            }
            finally
            {
                sw.Stop();
            }
        }

        /// <summary>
        /// Same pattern as the pre-population sync, for input validation rules: newest stored
        /// ModifiedTime as the start time, then add, delete and update passes, each in one
        /// transaction, with no settings written.
        /// </summary>
        public async Task SyncInputValidationRulesDeltaAsync()
        {
            var sw = Stopwatch.StartNew();

            try
            {
                var lastModified = DateTime.MinValue;
                var existingItems = await AppDb.InputValidationRules.AsNoTracking().IgnoreQueryFilters().ToListAsync();
                var dates = existingItems.Select(a => a.ModifiedTime).ToList();
                if (dates.Any())
                {
                    lastModified = dates.OrderBy(a => a).Last();
                }

                var dataFromApi = await _apiClient.GetInputValidationRules(lastModified);

                if (!dataFromApi.Any())
                {
                    return;
                }

                var updates = new List<InputValidationRule>();
                // Every API rule flagged IsDeleted is soft-deleted in the delete pass.
                var deletes = dataFromApi.Where(a => a.IsDeleted).ToList();

                List<InputValidationRule> adds;
                if (existingItems.Any())
                {
                    adds = dataFromApi.Except(existingItems, new SyncComparer<InputValidationRule>()).ToList();

                    var updatedIds = existingItems.Intersect(dataFromApi, new SyncUpdateComparer<InputValidationRule>()).Select(a => a.Id).ToList();
                    if (updatedIds.Any())
                    {
                        updates = dataFromApi.Where(a => updatedIds.Contains(a.Id)).ToList();
                    }
                }
                else
                {
                    adds = dataFromApi.ToList();
                }

                if (adds.Any())
                {
                    await AppDb.Database.BeginTransactionAsync();
                    await UpdateSyncMessage($"Adding {adds.Count} input validation rules");
                    foreach (var item in adds)
                    {
                        await _rawSqlHelper.AddValidationRulesRawSql(item, AppDb);
                    }

                    AppDb.Database.CommitTransaction();
                }

                if (deletes.Any())
                {
                    await AppDb.Database.BeginTransactionAsync();
                    await UpdateSyncMessage($"Deleting {deletes.Count} input validation rules");
                    foreach (var item in deletes)
                    {
                        item.IsDeleted = true;
                        await _rawSqlHelper.UpdateValidationRulesRawSql(item, AppDb);
                    }

                    AppDb.Database.CommitTransaction();
                }

                if (updates.Any())
                {
                    await AppDb.Database.BeginTransactionAsync();
                    await UpdateSyncMessage($"Updating {updates.Count} input validation rules");
                    foreach (var item in updates)
                    {
                        await _rawSqlHelper.UpdateValidationRulesRawSql(item, AppDb);
                    }

                    AppDb.Database.CommitTransaction();
                }

                sw.Stop();

                _logger.Debug($"SyncInputValidationRulesDeltaAsync Completed in {sw.Elapsed.TotalSeconds} secs");
                return;

            }
            catch (Exception e)
            {
                _logger.Error($"SyncInputValidationRulesDeltaAsync failed with -> {e}");
                AppDb.Database.RollbackTransaction();
                throw;
            }
            finally
            {
                sw.Stop();
            }


        }


        /// <summary>
        /// Runs the six syncs in order: workflows, workstreams, workflow items, task rules, input
        /// validation rules, pre-population attributes. Items must follow workflows, and task rules
        /// must follow items, because each reads the settings marker the earlier one wrote. The
        /// first failure stops the run and is logged and rethrown, so true is returned only when
        /// every step finished.
        /// </summary>
        public async Task<bool> SyncAll(bool isManualSync)
        {
            // Manual syncs broadcast progress messages and log step durations; automatic ones only
            // log the messages. The flag stays on the store after this call.
            _toUpdateMessage = isManualSync;

            // sw times each step and is restarted between steps; sw2 times the whole run and is
            // logged in the finally block even when a step fails.
            var sw = Stopwatch.StartNew();
            var sw2 = Stopwatch.StartNew();

            try
            {
                try
                {
                    await UpdateSyncMessage("Syncing Workflows");
                    await SyncWorkflowsDeltaSync();
                    sw.Stop();
                    LogDebug($"Sync Workflows done ... Duration {sw.Elapsed.TotalSeconds} seconds");
                }
                catch (Exception e)
                {
                    // Each wrapper names the failed step. The original exception is carried only
                    // as its ToString text, not as InnerException.
                    throw new Exception($"SyncWorkflows Failed.. {e}");
                }


                try
                {
                    sw.Restart();
                    await UpdateSyncMessage("Syncing WorkStreams");
                    await SyncWorkstreamsDeltaSync();
                    sw.Stop();
                    LogDebug($"Sync Workstream done ... Duration {sw.Elapsed.TotalSeconds} seconds");
                }
                catch (Exception e)
                {
                    throw new Exception($"SyncWorkstreams Failed.. {e}");
                }

                try
                {
                    sw.Restart();
                    await UpdateSyncMessage("Syncing WorkflowItems");
                    await SyncWorkflowItemsDeltaSync();
                    sw.Stop();
                    LogDebug($"Sync WorkflowItems done ... Duration {sw.Elapsed.TotalSeconds} seconds");
                }
                catch (Exception e)
                {

                    throw new Exception($"SyncWorkflowItems Failed.. {e}");
                }

                try
                {
                    sw.Restart();
                    await UpdateSyncMessage("Syncing WorkflowTaskRules");
                    await SyncWorkflowTaskRulesDeltaSync();
                    sw.Stop();
                    LogDebug($"Sync Workflow TaskRules done ... Duration {sw.Elapsed.TotalSeconds} seconds");
                }
                catch (Exception e)
                {
                    throw new Exception($"SyncWorkflowTaskRules Failed.. {e}");
                }




                try
                {
                    sw.Restart();
                    await UpdateSyncMessage("Syncing Input Validation Rules");
                    await SyncInputValidationRulesDeltaAsync();
                    sw.Stop();
                    LogDebug($"Sync Input Validation Rules done ... Duration {sw.Elapsed.TotalSeconds} seconds");
                }
                catch (Exception e)
                {
                    throw new Exception($"SyncInputValidationRules Failed.. {e}");
                }

                try
                {
                    sw.Restart();
                    await UpdateSyncMessage("Syncing PrePopulation Attributes");
                    await SyncPrePopulationAttributesDeltaSync();
                    sw.Stop();
                    LogDebug($"Sync PrePopulation Attributes done ... Duration {sw.Elapsed.TotalSeconds} seconds");
                }
                catch (Exception e)
                {
                    throw new Exception($"SyncPrePopulationAttributes Failed.. {e}");
                }

            }
            catch (Exception e)
            {
                _logger.Error($"{e}");
                throw;
            }
            finally
            {
                sw.Stop();
                sw2.Stop();
                _logger.Debug($"Workflow & WorkStream Sync done ... Duration {sw2.Elapsed.TotalSeconds} seconds");
            }

            return true;
        }

        /// <summary>
        /// Always logs the message. When _toUpdateMessage is set, it also sends the text in upper
        /// case through Xamarin.Forms MessagingCenter under the "UpdateSyncMessage" key with this
        /// store as sender, then waits 5 ms before returning.
        /// </summary>
        private async Task UpdateSyncMessage(string message)
        {
            _logger.Debug(message);

            if (_toUpdateMessage)
            {
                MessagingCenter.Send<object, string>(this, "UpdateSyncMessage", message.ToUpper() ?? "");
                await Task.Delay(5);
            }

        }

        /// <summary>
        /// Unlike UpdateSyncMessage, this writes to the log only when _toUpdateMessage is set, so
        /// automatic syncs drop the step-duration lines.
        /// </summary>
        private void LogDebug(string msg)
        {
            if (_toUpdateMessage)
            {
                _logger.Debug(msg);
            }
        }

        /// <summary>
        /// Returns the rules of one workflow task with their actions, and fills in the attribute
        /// references that the action types carry. A null id returns an empty list without a query.
        /// </summary>
        public async Task<ICollection<WorkflowTaskRule>> GetTaskRules(long? wfItemId)
        {
            if (!wfItemId.HasValue)
            {
                return new List<WorkflowTaskRule>();
            }

            // Rules and actions are untracked; rules are matched on WorkflowTask_Id.
            var rules = await AppDb.WorkflowTaskRules.AsNoTracking()
                .Include(w => w.Actions)
                .Where(a => a.WorkflowTask_Id == wfItemId.Value)
                .ToArrayAsync();


            if (rules.Any())
            {
                var actions = rules.SelectMany(a => a.Actions).ToList();

                // Populate actions get both source and target attributes. FindAsync looks among
                // the context's tracked entities before querying, and an Id with no row leaves the
                // reference null.
                foreach (var action in actions.OfType<PopulateWorkflowTaskRuleAction>())
                {
                    if (action.SourceAttributeId.HasValue)
                    {
                        action.SourceAttribute = await AppDb.PrePopulationAttributes.FindAsync(action.SourceAttributeId);
                    }

                    if (action.TargetAttributeId.HasValue)
                    {
                        action.TargetAttribute = await AppDb.PrePopulationAttributes.FindAsync(action.TargetAttributeId);
                    }
                }

                // Toggle-visibility actions resolve only their source attribute.
                foreach (var action in actions.OfType<ToggleVisibilityWorkflowTaskRuleAction>())
                {
                    if (action.SourceAttributeId.HasValue)
                    {
                        action.SourceAttribute = await AppDb.PrePopulationAttributes.FindAsync(action.SourceAttributeId);
                    }
                }
            }

            // The array itself is returned as the ICollection, so it is read-only and an Add call
            // on it throws.
            return rules;
        }

        #endregion


    }
}
