/*
 * Pulls configuration reference data from the API into the device's local Entity Framework
 * database and reconciles it with what is already stored. Each delta method finds the newest
 * ModifiedTime in its local table and asks the API client for records changed since then.
 * SyncHelper splits the reply into adds, removals and updates against an untracked view of the
 * table, and the method applies them in that order, saving after each stage. SyncAll runs the
 * steps one after another on the context supplied by the device DB service and stops at the first
 * exception that reaches it. UpdateSyncMessage logs progress and, when the shared _toUpdateMessage
 * flag is set, also broadcasts it through MessagingCenter. On error each sync step logs, passes
 * the context to SyncHelper.RevertChanges and rethrows, while the two read helpers at the end log
 * and return quietly.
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
using AlviLin.DataDomain.Common.Models;
using AlviLin.DataDomain.Common.Sync;
using AlviLin.DataDomain.DeviceDb;
using Microsoft.EntityFrameworkCore;

using Xamarin.Forms;

namespace AlviLin.Device.Stores
{
    public partial class ConfigurationDataStore : IConfigurationDataStore
    {
        /// <summary>
        /// Inserts new rows through raw SQL when EnableSqlUpdates is on. It is created in the
        /// constructor rather than injected, so each store instance has its own.
        /// </summary>
        private readonly DataStoreRawSqlHelper _rawSqlHelper;
        private readonly IApiClientService _apiClientService;
        private readonly INLogger _logger;
        private readonly IAlviLinSettings _settings;
        private readonly IDeviceDbContextService _deviceDbContextService;
        /// <summary>
        /// Decides whether UpdateSyncMessage also broadcasts to subscribers. It starts true, and
        /// SyncAll overwrites it with its isManualSync argument, so a later direct call to any sync
        /// method keeps whatever value the last SyncAll left.
        /// </summary>
        private bool _toUpdateMessage = true;

        /// <summary>
        /// Takes the API client, the context provider, logging and settings. It builds a logger for
        /// this type and hands that same logger to the context service, so the service's messages
        /// appear under this class.
        /// </summary>
        public ConfigurationDataStore(IApiClientService apiClientService, IDeviceDbContextService deviceDbContextService,
            IAlviLinLoggingService logger, IAlviLinSettings settings)
        {
            _deviceDbContextService = deviceDbContextService;
            _apiClientService = apiClientService;
            _logger = logger.GetLogger(GetType());
            _deviceDbContextService.Logger = _logger;
            _rawSqlHelper = new DataStoreRawSqlHelper();
            _settings = settings;
        }

        /// <summary>
        /// The context is read from the service on every use rather than cached. The find, detach
        /// and update sequences below only line up when consecutive accesses return the same
        /// instance.
        /// </summary>
        private DeviceDataContext AppDb => _deviceDbContextService.DbContext;

        /// <summary>
        /// Brings local work cycles in line with the API delta. New work cycles go in through
        /// either the change tracker or raw SQL. Queued work cycles are then deleted. Each updated
        /// work cycle has its statuses, their transitions and its own row reconciled.
        /// </summary>
        public async Task SyncDeltaWorkCycleAsync()
        {
            var sw = Stopwatch.StartNew();

            try
            {
                // MinValue stands in for an empty table, so a first sync passes the earliest
                // possible DateTime as the cut-off.
                var lastModified = DateTime.MinValue;

                // IgnoreQueryFilters makes rows hidden by the model's global query filters count
                // toward the cut-off as well. Every timestamp is loaded into memory before the
                // latest one is picked.
                var modifiedTimes = await AppDb.WorkCycles.AsNoTracking().IgnoreQueryFilters().Select(a => a.ModifiedTime)
                    .ToListAsync();
                if (modifiedTimes.Any())
                {
                    // Sorting ascending and taking the last element yields the latest time. With
                    // stored times t1 < t3 < t2, the cut-off becomes t2.
                    lastModified = modifiedTimes.OrderBy(a => a).Last();
                }

                var dataFromApi = await _apiClientService.GetWorkCycles(lastModified);

                // A null or empty reply ends the method with nothing written and without the
                // timing log at the end.
                if (dataFromApi == null || !dataFromApi.Any())
                {
                    return;
                }

                // All three sets are computed before anything is written, each from an untracked
                // view of the whole table including filtered rows. Later stages therefore work
                // from this snapshot, apart from items appended to deletes by the add branch.
                var adds = await SyncHelper.GetAdded<WorkCycle, long>(AppDb.WorkCycles.AsNoTracking().IgnoreQueryFilters(), dataFromApi);

                var deletes = await SyncHelper.GetRemoved<WorkCycle, long>(AppDb.WorkCycles.AsNoTracking().IgnoreQueryFilters(), dataFromApi);

                var updates = await SyncHelper.GetUpdated<WorkCycle, long>(AppDb.WorkCycles.AsNoTracking().IgnoreQueryFilters(), dataFromApi);

                // At most one of the two add branches runs, depending on EnableSqlUpdates. This
                // one inserts through the change tracker and saves once after the loop.
                if (adds.Any() && !_settings.EnableSqlUpdates)
                {
                    await UpdateSyncMessage($"Adding {adds.Count} Work Cycle/s");

                    foreach (WorkCycle item in adds)
                    {
                        // Statuses flagged deleted are dropped before the insert, so only live
                        // statuses are written as part of the work cycle's graph. A null
                        // collection stays null.
                        item.WorkCycleStatuses = item.WorkCycleStatuses?.Where(a => !a.IsDeleted).ToList();
                        
                        // A work cycle that arrives already flagged deleted is still inserted
                        // here. It is then queued on deletes, so the delete stage removes it in
                        // this same run.
                        if (item.IsDeleted)
                        {
                            deletes.Add(item);
                        }

                        await AppDb.AddAsync(item);
                    }

                    await AppDb.SaveChangesAsync();
                }

                // This branch runs every insert inside one explicit transaction. All adds commit
                // together, and any exception rolls them all back before being rethrown to the
                // outer catch.
                if (adds.Any() && _settings.EnableSqlUpdates)
                {
                    try
                    {
                        AppDb.Database.BeginTransaction();

                        await UpdateSyncMessage($"Adding {adds.Count} Work Cycle/s");

                        foreach (WorkCycle item in adds)
                        {
                            await _rawSqlHelper.AddWorkCycleRawSql(item, AppDb);
                        }

                        AppDb.Database.CommitTransaction();

                        _logger.Debug($"SyncDeltaWorkCycle After ADD {sw.Elapsed.TotalSeconds} secs");
                    }
                    catch
                    {
                        AppDb.Database.RollbackTransaction();
                        throw;
                    }
                }

                // Removes the local row for each queued item by key. Items with no local row are
                // skipped, and one SaveChanges after the loop deletes the rest together.
                if (deletes.Any())
                {
                    await UpdateSyncMessage($"Deleting {deletes.Count} Work Cycle/s");

                    foreach (WorkCycle item in deletes)
                    {
                        // Find
                        WorkCycle entity = await AppDb.WorkCycles.FindAsync(item.Id);

                        // Detaching the found instance and then passing it to Remove attaches it
                        // again in the Deleted state, so SaveChanges issues a delete for that key.
                        if (entity != null)
                        {
                            // Detach
                            AppDb.Entry(entity).State = EntityState.Detached;

                            // Delete
                            AppDb.Remove(entity);
                        }
                    }

                    await AppDb.SaveChangesAsync();
                }

                // Each updated work cycle goes through up to four separately saved steps: new
                // statuses, changed statuses with their transitions, statuses no longer sent, and
                // finally the work cycle row itself.
                if (updates.Any())
                {
                    await UpdateSyncMessage($"Updating {updates.Count} Work Cycle/s");

                    foreach (WorkCycle workCycle in updates)
                    {
                        // A null or empty status collection skips the status steps. Local statuses
                        // are then left as they are, and only the work cycle row is updated.
                        if (workCycle.WorkCycleStatuses != null && workCycle.WorkCycleStatuses.Any())
                        {
                            // Only statuses not flagged deleted take part in the add and update
                            // deltas. They also form the keep list for the status delete step
                            // below.
                            var notDeleted = workCycle.WorkCycleStatuses.Where(a => !a.IsDeleted).ToList();

                            // We need to manually do a delta for workcyclestatus' here as its a parent to a completely different sub-delta in the transitions
                            var wcAdds = await SyncHelper.GetAdded<WorkCycleStatus, long>(AppDb.WorkCycleStatuses.AsNoTracking().IgnoreQueryFilters(), notDeleted);
                            if (wcAdds.Any())
                            {
                                // New statuses join the collection of a tracked parent loaded with
                                // its statuses and with filters ignored, so EF links them to this
                                // work cycle on save. If the parent has no local row, the new
                                // statuses are skipped.
                                var parent = await AppDb.WorkCycles
                                    .IgnoreQueryFilters()
                                    .Include(a => a.WorkCycleStatuses)
                                    .FirstOrDefaultAsync(a => a.Id == workCycle.Id);
                                
                                if (parent != null)
                                {
                                    foreach (WorkCycleStatus item in wcAdds)
                                    {
                                        parent.WorkCycleStatuses.Add(item);
                                    }
                                    await AppDb.SaveChangesAsync();
                                }
                            }
                            
                            // The changed-status delta is computed after the new statuses have
                            // been saved, so it runs against the updated table.
                            var wcUpdates = await SyncHelper.GetUpdated<WorkCycleStatus, long>(AppDb.WorkCycleStatuses.AsNoTracking().IgnoreQueryFilters(), notDeleted);
                            if (wcUpdates.Any())
                            {
                                foreach (WorkCycleStatus update in wcUpdates)
                                {
                                    // Transitions of a changed status are replaced wholesale.
                                    // Existing local rows for that status are deleted and saved
                                    // first, and the incoming ones are inserted afterwards.
                                    var transitionsToDelete = await AppDb.WorkCycleTransitions
                                        .Where(a=> a.WorkCycleStatusId == update.Id)
                                        .ToListAsync();
                                    
                                    if (transitionsToDelete.Any())
                                    {
                                        AppDb.RemoveRange(transitionsToDelete);
                                        await AppDb.SaveChangesAsync();
                                    }

                                    // The incoming transitions are taken off the status before
                                    // Update. Update then marks only the status row as modified
                                    // instead of treating the transitions as existing rows. They
                                    // are inserted as new rows below.
                                    var transitions = update.Transitions;
                                    update.Transitions = null;
                                    
                                    // Find object
                                    WorkCycleStatus tracked = await AppDb.WorkCycleStatuses.FindAsync(update.Id);
                                    // The status is written only when a local row with its key
                                    // exists. The tracked copy is detached first so Update can
                                    // attach the incoming instance with the same key without a
                                    // tracking conflict.
                                    if (tracked != null)
                                    {
                                        AppDb.Entry(tracked).State = EntityState.Detached;
                                        AppDb.Update(update);

                                        // A status sent with an empty transition list ends up with
                                        // none locally, since its old transitions were already
                                        // removed above.
                                        if (transitions.Any())
                                        {
                                            await AppDb.AddRangeAsync(transitions);
                                        }
                                        await AppDb.SaveChangesAsync();
                                    }
                                }
                            }
                            
                            // Delete status
                            var notToDelete = notDeleted.Select(x => x.Id).ToList();
                            // Local live statuses of this work cycle whose Id is missing from the
                            // keep list are removed. With local statuses 1, 2 and 3 and incoming
                            // live statuses 1 and 3, the keep list is {1, 3} and status 2 is
                            // deleted. Contains on the list is translated into a SQL IN test.
                            var statusdeletes = await AppDb.WorkCycles
                                .AsNoTracking()
                                .IgnoreQueryFilters()
                                .Include(a => a.WorkCycleStatuses)
                                .Where(a => a.Id == workCycle.Id)
                                .SelectMany(a => a.WorkCycleStatuses)
                                .Where(a => !a.IsDeleted && !notToDelete.Contains(a.Id))
                                .ToListAsync();

                            if (statusdeletes.Any())
                            {
                                foreach (WorkCycleStatus item in statusdeletes)
                                {
                                    // Find
                                    WorkCycleStatus entity = await AppDb.WorkCycleStatuses.FindAsync(item.Id);

                                    // The tracked copy is detached, and the untracked query result
                                    // is then passed to Remove. Remove attaches that result as
                                    // Deleted without clashing with another tracked instance of
                                    // the same key.
                                    if (entity != null)
                                    {
                                        // Detach
                                        AppDb.Entry(entity).State = EntityState.Detached;

                                        // Delete
                                        AppDb.WorkCycleStatuses.Remove(item);
                                    }
                                }

                                await AppDb.SaveChangesAsync();
                            }
                        }

                        // Find object
                        WorkCycle tracked2 = await AppDb.WorkCycles
                            .Include(a => a.WorkCycleStatuses)
                            .FirstOrDefaultAsync(a => a.Id == workCycle.Id);
                        
                        // This lookup keeps the global query filters, unlike the status queries
                        // above, so a work cycle hidden by them is not updated. When found, the
                        // tracked copy is detached so the incoming instance can be attached in its
                        // place.
                        if (tracked2 != null)
                        {
                            AppDb.Entry(tracked2).State = EntityState.Detached;
                            
                            // Clearing the statuses limits Update to the work cycle row, since the
                            // statuses were already reconciled in the steps above.
                            workCycle.WorkCycleStatuses = null;
                            AppDb.Update(workCycle);
                            await AppDb.SaveChangesAsync();
                        }
                    }
                }

                // Stopping here means the debug line reports only runs that got this far. The
                // finally block stops the stopwatch again, which has no further effect.
                sw.Stop();
                _logger.Debug($"SyncDeltaWorkCycleAsync from API {sw.Elapsed.TotalSeconds} secs");
            }
            catch (Exception e)
            {
                // Every failure in any stage is logged with its full exception text. The context
                // is then passed to SyncHelper.RevertChanges, and the same exception is rethrown
                // to the caller.
                _logger.Error($"SyncDeltaWorkCycleAsync failed with -> {e}");
                SyncHelper.RevertChanges(AppDb);
                throw;
            }
            finally
            {
                sw.Stop();
            }
        }

        /// <summary>
        /// Brings local asset types and their attributes in line with the API delta. It follows the
        /// same cut-off, add, delete and update sequence as the work cycle sync, with attributes in
        /// place of statuses.
        /// </summary>
        public async Task SyncAssetTypeDeltaAsync()
        {
            var sw = Stopwatch.StartNew();

            try
            {
                var lastModified = DateTime.MinValue;

                var modifiedTimes = await AppDb.AssetTypes.AsNoTracking().IgnoreQueryFilters().Select(a => a.ModifiedTime)
                    .ToListAsync();
                if (modifiedTimes.Any())
                {
                    lastModified = modifiedTimes.OrderBy(a => a).Last();
                }

                var dataFromApi = await _apiClientService.GetAssetTypes(lastModified);

                // Only emptiness is tested here, and an empty reply returns without writing
                // anything.
                if (!dataFromApi.Any())
                {
                    return;
                }

                var adds = await SyncHelper.GetAdded<AssetType, long>(AppDb.AssetTypes.AsNoTracking().IgnoreQueryFilters(), dataFromApi);

                // The removal query loads each local asset type together with its attributes.
                var deletes = await SyncHelper.GetRemoved<AssetType, long>(AppDb.AssetTypes.Include(a => a.Attributes).AsNoTracking()
                    .IgnoreQueryFilters(), dataFromApi);

                var updates = await SyncHelper.GetUpdated<AssetType, long>(AppDb.AssetTypes.AsNoTracking().IgnoreQueryFilters(), dataFromApi);

                if (adds.Any() && !_settings.EnableSqlUpdates)
                {
                    await UpdateSyncMessage($"Adding {adds.Count} Asset Type/s");

                    foreach (AssetType item in adds)
                    {
                        // The parent link is cleared so the insert does not also add or attach a
                        // parent asset type from the payload. Attributes flagged deleted are
                        // dropped, and each kept attribute loses its back-reference before being
                        // inserted with the asset type through the collection.
                        item.ParentAssetType = null;
                        item.Attributes = item.Attributes?.Where(a => !a.IsDeleted).ToList();
                        if (item.Attributes != null)
                        {
                            foreach (AssetTypeAttribute child in item.Attributes)
                            {
                                child.AssetType = null;
                            }
                        }

                        // As with work cycles, an asset type flagged deleted is inserted and then
                        // queued for the delete stage of this run.
                        if (item.IsDeleted)
                        {
                            deletes.Add(item);
                        }

                        await AppDb.AddAsync(item);
                    }

                    await AppDb.SaveChangesAsync();
                }

                // The raw SQL branch inserts each asset type through the helper in one
                // transaction. It is committed once all inserts succeed, or rolled back and
                // rethrown on any exception.
                if (adds.Any() && _settings.EnableSqlUpdates)
                {
                    try
                    {
                        AppDb.Database.BeginTransaction();

                        await UpdateSyncMessage($"Adding {adds.Count} Asset Type/s");

                        foreach (AssetType item in adds)
                        {
                            await _rawSqlHelper.AddAssetTypeRawSql(item, AppDb);
                        }

                        AppDb.Database.CommitTransaction();

                        _logger.Debug($"SyncAssetTypes After ADD {sw.Elapsed.TotalSeconds} secs");
                    }
                    catch
                    {
                        AppDb.Database.RollbackTransaction();
                        throw;
                    }
                }

                // Deletes each queued asset type that still has a local row, saving once after the
                // loop.
                if (deletes.Any())
                {
                    await UpdateSyncMessage($"Deleting {deletes.Count} Asset Type/s");

                    foreach (AssetType item in deletes)
                    {
                        // Find
                        AssetType entity = await AppDb.AssetTypes.FindAsync(item.Id);

                        if (entity != null)
                        {
                            // Detach
                            AppDb.Entry(entity).State = EntityState.Detached;

                            // Delete
                            AppDb.Remove(entity);
                        }
                    }

                    await AppDb.SaveChangesAsync();
                }

                if (updates.Any())
                {
                    await UpdateSyncMessage($"Updating {updates.Count} Asset Type/s");
                    foreach (AssetType assetType in updates)
                    {
                        // Attributes are copied to a list before the navigations are cleared
                        // further down. An asset type sent with no attributes leaves its local
                        // attributes untouched.
                        var attributes = assetType.Attributes.ToList();
                        
                        if (attributes.Any())
                        {
                            var notDeleted = attributes.Where(a => !a.IsDeleted).ToList();

                            AssetTypeAttribute att;
                            // New attributes are inserted straight into the attribute set. Their
                            // AssetType navigation is cleared first, so the insert does not pull a
                            // payload asset type into the change tracker.
                            var attributeAdds = await SyncHelper.GetAdded<AssetTypeAttribute, long>(AppDb.AssetTypeAttributes.AsNoTracking().IgnoreQueryFilters(), notDeleted);
                            if (attributeAdds != null && attributeAdds.Any())
                            {
                                foreach (AssetTypeAttribute item in attributeAdds)
                                {
                                    item.AssetType = null;
                                }

                                await AppDb.AssetTypeAttributes.AddRangeAsync(attributeAdds);
                                await AppDb.SaveChangesAsync();
                            }

                            var attributeUpdates = await SyncHelper.GetUpdated<AssetTypeAttribute, long>(AppDb.AssetTypeAttributes.AsNoTracking().IgnoreQueryFilters(), notDeleted);
                            if (attributeUpdates != null && attributeUpdates.Any())
                            {
                                // Each changed attribute with a local row has its tracked copy
                                // detached. The incoming instance, without its asset type link, is
                                // then marked modified, and one save follows the loop.
                                foreach (AssetTypeAttribute item in attributeUpdates)
                                {
                                    // Find
                                    att = await AppDb.AssetTypeAttributes.FindAsync(item.Id);

                                    if (att != null)
                                    {
                                        // Detach
                                        AppDb.Entry(att).State = EntityState.Detached;

                                        // Clearing the navigation keeps Update, which walks the
                                        // reachable graph, from marking an asset type as modified
                                        // along with the attribute.
                                        item.AssetType = null;

                                        // Update
                                        AppDb.Update(item);
                                    }
                                }

                                await AppDb.SaveChangesAsync();
                            }

                            // Delete items
                            var notToDelete = notDeleted.Select(x => x.Id).ToList();
                            // Removes this asset type's local live attributes that the payload no
                            // longer keeps live. If local attributes 10 and 11 are live and the
                            // payload keeps only 10, attribute 11 is deleted.
                            var attributeDeletes = await AppDb.AssetTypeAttributes
                                .AsNoTracking()
                                .IgnoreQueryFilters()
                                .Where(a => a.AssetTypeId == assetType.Id && !a.IsDeleted && !notToDelete.Contains(a.Id))
                                .ToListAsync();

                            if (attributeDeletes.Any())
                            {
                                foreach (AssetTypeAttribute item in attributeDeletes)
                                {
                                    // Find
                                    att = await AppDb.AssetTypeAttributes.FindAsync(item.Id);

                                    if (att != null)
                                    {
                                        // Detach
                                        AppDb.Entry(att).State = EntityState.Detached;
                                        item.AssetType = null;

                                        // Delete
                                        AppDb.Remove(item);
                                    }
                                }

                                await AppDb.SaveChangesAsync();
                            }
                        }

                        // With parent, attributes and child asset types cleared, the Update below
                        // marks only the asset type row as modified.
                        assetType.ParentAssetType = null;
                        assetType.Attributes = null;
                        assetType.ChildAssetTypes = null;

                        // A synchronous Find is used here. When no local row has the key, the
                        // update is skipped.
                        var item2 = AppDb.AssetTypes.Find(assetType.Id);
                        if (item2 != null)
                        {
                            AppDb.Entry(item2).State = EntityState.Detached;

                            AppDb.Update(assetType);
                            await AppDb.SaveChangesAsync();
                        }
                    }
                }

                sw.Stop();
                _logger.Debug($"SyncAssetTypeDeltaAsync from API {sw.Elapsed.TotalSeconds} secs");
            }
            catch (Exception e)
            {
                _logger.Error($"SyncAssetTypeDeltaAsync failed with -> {e}");
                SyncHelper.RevertChanges(AppDb);
                throw;
            }
            finally
            {
                sw.Stop();
            }
        }

        /// <summary>
        /// Brings local option lists and their items in line with the API delta. The sequence
        /// matches the other delta methods, and items are reconciled per list inside the update
        /// stage.
        /// </summary>
        public async Task SyncOptionListDeltaAsync()
        {
            var sw = Stopwatch.StartNew();

            try
            {
                var lastModified = DateTime.MinValue;

                var modifiedTimes = await AppDb.ValidValueLists.AsNoTracking().IgnoreQueryFilters().Select(a => a.ModifiedTime)
                    .ToListAsync();
                if (modifiedTimes.Any())
                {
                    lastModified = modifiedTimes.OrderBy(a => a).Last();
                }

                var dataFromApi = await _apiClientService.GetOptionLists(lastModified);

                if (!dataFromApi.Any())
                {
                    return;
                }

                var adds = await SyncHelper.GetAdded<ValidValueList, long>(AppDb.ValidValueLists.AsNoTracking().IgnoreQueryFilters(),
                    dataFromApi);

                // The removal query loads each local list together with its items.
                var deletes = await SyncHelper.GetRemoved<ValidValueList, long>(AppDb.ValidValueLists.Include(a => a.ValidValueListItems)
                    .AsNoTracking().IgnoreQueryFilters(),
                    dataFromApi);

                var updates = await SyncHelper.GetUpdated<ValidValueList, long>(AppDb.ValidValueLists.AsNoTracking().IgnoreQueryFilters(),
                    dataFromApi);

                // Here the lists are prepared in the loop and then all added in a single
                // AddRangeAsync call. Lists flagged deleted are queued on deletes as well.
                if (adds.Any() && !_settings.EnableSqlUpdates)
                {
                    await UpdateSyncMessage($"Adding {adds.Count} Option List/s");

                    foreach (var vvl in adds)
                    {
                        // Parent and child list links are cleared, and each live item loses its
                        // links to its list and to its parent item. The insert therefore writes
                        // each list with its own items only.
                        vvl.ParentValidValueList = null;

                        if (vvl.ValidValueListItems != null)
                        {
                            vvl.ValidValueListItems =
                                vvl.ValidValueListItems.Where(a => !a.IsDeleted).ToList();
                            foreach (ValidValueListItem vvll in vvl.ValidValueListItems)
                            {
                                vvll.ValidValueList = null;
                                vvll.ParentValidValueListItem = null;
                            }
                        }

                        vvl.ChildValidValueLists = null;

                        if (vvl.IsDeleted)
                        {
                            deletes.Add(vvl);
                        }
                    }

                    await AppDb.AddRangeAsync(adds);

                    await AppDb.SaveChangesAsync();
                }

                if (adds.Any() && _settings.EnableSqlUpdates)
                {
                    try
                    {
                        AppDb.Database.BeginTransaction();

                        await UpdateSyncMessage($"Adding {adds.Count} Option List/s");

                        foreach (ValidValueList item in adds)
                        {
                            await _rawSqlHelper.AddOptionListRawSql(item, AppDb);
                        }

                        AppDb.Database.CommitTransaction();

                        _logger.Debug($"SyncOptionList After ADD {sw.Elapsed.TotalSeconds} secs");
                    }
                    catch
                    {
                        AppDb.Database.RollbackTransaction();
                        throw;
                    }
                }

                if (deletes.Any())
                {
                    await UpdateSyncMessage($"Deleting {deletes.Count} Option List/s");
                    foreach (ValidValueList vvl in deletes)
                    {
                        // Find
                        ValidValueList entity = await AppDb.ValidValueLists.FirstOrDefaultAsync(a => a.Id == vvl.Id);

                        // This lookup uses FirstOrDefaultAsync with the global query filters in
                        // place, so a list they hide is not found and stays as it is.
                        if (entity != null)
                        {
                            // Detach
                            AppDb.Entry(entity).State = EntityState.Detached;

                            // Delete
                            AppDb.Remove(entity);
                        }
                    }

                    await AppDb.SaveChangesAsync();
                }

                if (updates.Any())
                {
                    await UpdateSyncMessage($"Updating {updates.Count} Option List/s");

                    foreach (ValidValueList validValueList in updates)
                    {
                        // Items are copied out before the navigations are cleared on the next
                        // lines. The cleared list instance is what the final Update writes, so
                        // only the option list row changes there.
                        var items = validValueList.ValidValueListItems.ToList();

                        validValueList.ParentValidValueList = null;
                        validValueList.ValidValueListItems = null;
                        validValueList.ChildValidValueLists = null;

                        if (items.Any())
                        {
                            var itemsNotDeleted = items.Where(a => !a.IsDeleted).ToList();

                            // New items are inserted directly into the item set after their list,
                            // parent item and child item links are cleared. They are saved before
                            // the update delta is computed.
                            var listItemAdds = await SyncHelper.GetAdded<ValidValueListItem, long>(AppDb.ValidValueListItems.AsNoTracking().IgnoreQueryFilters(), itemsNotDeleted);
                            if (listItemAdds != null && listItemAdds.Any())
                            {
                                foreach (ValidValueListItem item in listItemAdds)
                                {
                                    item.ValidValueList = null;
                                    item.ParentValidValueListItem = null;
                                    item.ChildValidValueListItems = null;
                                }

                                await AppDb.ValidValueListItems.AddRangeAsync(listItemAdds);
                                await AppDb.SaveChangesAsync();
                            }

                            var listItemUpdates = await SyncHelper.GetUpdated<ValidValueListItem, long>(AppDb.ValidValueListItems.AsNoTracking().IgnoreQueryFilters(), itemsNotDeleted);
                            // Each changed item with a local row has its tracked copy detached.
                            // Its navigations are cleared and the item is marked modified, with
                            // one save after the loop.
                            if (listItemUpdates != null && listItemUpdates.Any())
                            {
                                foreach (ValidValueListItem item in listItemUpdates)
                                {
                                    // Find
                                    ValidValueListItem entity =
                                        await AppDb.ValidValueListItems.FindAsync(item.Id);

                                    if (entity != null)
                                    {
                                        // Detach
                                        AppDb.Entry(entity).State = EntityState.Detached;

                                        item.ValidValueList = null;
                                        item.ParentValidValueListItem = null;
                                        item.ChildValidValueListItems = null;

                                        // Update
                                        AppDb.ValidValueListItems.Update(item);
                                    }
                                }

                                await AppDb.SaveChangesAsync();
                            }
                            
                            // Removes this list's local live items missing from the incoming live
                            // set. If local items 5, 6 and 7 are live and items 5 and 7 arrive
                            // live, item 6 is deleted.
                            var notToDelete = itemsNotDeleted.Select(x => x.Id).ToList();
                            var listItemDeletes = await AppDb.ValidValueListItems
                                .AsNoTracking()
                                .IgnoreQueryFilters()
                                .Where(a => a.ValidValueListId == validValueList.Id && !a.IsDeleted && !notToDelete.Contains(a.Id))
                                .ToListAsync();

                            if (listItemDeletes != null && listItemDeletes.Any())
                            {
                                foreach (ValidValueListItem item in listItemDeletes)
                                {
                                    // Find
                                    ValidValueListItem entity =
                                        await AppDb.ValidValueListItems.FindAsync(item.Id);

                                    if (entity != null)
                                    {
                                        // Detach
                                        AppDb.Entry(entity).State = EntityState.Detached;

                                        // Delete
                                        AppDb.ValidValueListItems.Remove(item);
                                    }
                                }

                                await AppDb.SaveChangesAsync();
                            }
                        }
                        
                        // Find object
                        ValidValueList tracked = await AppDb.ValidValueLists
                            .Include(a => a.ValidValueListItems)
                            .FirstOrDefaultAsync(a => a.Id == validValueList.Id);
                        
                        // The tracked list and its loaded items are found by key. The list's own
                        // entry is detached so the incoming list, already stripped of navigations,
                        // can be attached and saved as modified.
                        if (tracked != null)
                        {
                            AppDb.Entry(tracked).State = EntityState.Detached;

                            AppDb.Update(validValueList);
                            await AppDb.SaveChangesAsync();
                        }
                    }
                }

                sw.Stop();
                _logger.Debug($"SyncOptionListDeltaAsync from API {sw.Elapsed.TotalSeconds} secs");
            }
            catch (Exception e)
            {
                _logger.Error($"SyncOptionListDeltaAsync failed with -> {e}");
                SyncHelper.RevertChanges(AppDb);
                throw;
            }
            finally
            {
                sw.Stop();
            }
        }

        /// <summary>
        /// Brings local organisations in line with the API delta. Contacts are reconciled for
        /// updated organisations, while locations and organisation types are written only when an
        /// organisation is first added.
        /// </summary>
        public async Task SyncOrganisationsDeltaAsync()
        {
            var sw = Stopwatch.StartNew();

            try
            {
                var lastModified = DateTime.MinValue;

                var modifiedTimes = await AppDb.Organisations.AsNoTracking().IgnoreQueryFilters().Select(a => a.ModifiedTime)
                    .ToListAsync();
                if (modifiedTimes.Any())
                {
                    lastModified = modifiedTimes.OrderBy(a => a).Last();
                }

                var dataFromApi = await _apiClientService.GetOrganisations(lastModified);

                if (!dataFromApi.Any())
                {
                    return;
                }

                var adds = await SyncHelper.GetAdded<Organisation, long>(AppDb.Organisations.AsNoTracking().IgnoreQueryFilters(),
                    dataFromApi);

                var deletes = await SyncHelper.GetRemoved<Organisation, long>(AppDb.Organisations.AsNoTracking().IgnoreQueryFilters(),
                    dataFromApi);

                var updates = await SyncHelper.GetUpdated<Organisation, long>(AppDb.Organisations.AsNoTracking().IgnoreQueryFilters(),
                    dataFromApi);

                // Organisations have no raw SQL branch, so adds always go through the change
                // tracker.
                if (adds.Any())
                {
                    await UpdateSyncMessage($"Adding {adds.Count} Organisation/s");

                    foreach (Organisation org in adds)
                    {
                        // Contacts and locations flagged deleted are filtered out, so the
                        // organisation graph inserts only live children.
                        org.OrganisationContacts = org.OrganisationContacts?
                            .Where(a => !a.IsDeleted)
                            .ToList();
                        org.OrganisationLocations = org.OrganisationLocations?
                            .Where(a => !a.IsDeleted)
                            .ToList();

                        if (org.IsDeleted)
                        {
                            deletes.Add(org);
                        }

                        await AppDb.AddAsync(org);
                    }

                    await AppDb.SaveChangesAsync();
                }

                if (deletes.Any())
                {
                    await UpdateSyncMessage($"Deleting {deletes.Count} Organisation/s");
                    foreach (Organisation org in deletes)
                    {
                        // Find
                        Organisation entity = await AppDb.Organisations.FindAsync(org.Id);

                        if (entity != null)
                        {
                            // Detach
                            AppDb.Entry(entity).State = EntityState.Detached;

                            // Delete
                            AppDb.Remove(entity);
                        }
                    }

                    await AppDb.SaveChangesAsync();
                }

                if (updates.Any())
                {
                    await UpdateSyncMessage($"Updating {updates.Count} Organisation/s");

                    foreach (Organisation org in updates)
                    {
                         // CONTACTS
                        var itemDeletes = new List<OrganisationContact>();
                        // Contacts use Guid keys. They are compared with the whole contact table
                        // using the organisation's full contact list, including contacts flagged
                        // deleted.
                        var itemsToAdd = await SyncHelper.GetAdded<OrganisationContact, Guid>(AppDb.OrganisationContacts.AsNoTracking().IgnoreQueryFilters(), org.OrganisationContacts);
                        
                        if (itemsToAdd.Any())
                        {
                            foreach (OrganisationContact item in itemsToAdd)
                            {
                                item.Organisation = null;
                                // A new contact already flagged deleted is inserted and then
                                // queued in itemDeletes, so it is removed later in this same
                                // iteration.
                                if (item.IsDeleted)
                                {
                                    itemDeletes.Add(item);
                                }
                                await AppDb.AddAsync(item);
                            }
                            await AppDb.SaveChangesAsync();
                        }
                        
                        var itemUpdates = await SyncHelper.GetUpdated<OrganisationContact, Guid>(AppDb.OrganisationContacts.AsNoTracking().IgnoreQueryFilters(), org.OrganisationContacts);
                        
                        // Each changed contact with a local row has its tracked copy detached and
                        // the incoming instance marked modified, with one save after the loop.
                        if (itemUpdates.Any())
                        {
                            foreach (OrganisationContact item in itemUpdates)
                            {
                                // Find
                                OrganisationContact entity = await AppDb.OrganisationContacts.FindAsync(item.Id);

                                if (entity != null)
                                {
                                    // Detach
                                    AppDb.Entry(entity).State = EntityState.Detached;

                                    AppDb.Update(item);
                                }
                            }
                            await AppDb.SaveChangesAsync();
                        }
                        
                        // Removals reported by SyncHelper are merged with the queued contacts, so
                        // a single pass deletes both kinds.
                        var itemDeletes2 = await SyncHelper.GetRemoved<OrganisationContact, Guid>(AppDb.OrganisationContacts.AsNoTracking().IgnoreQueryFilters(), org.OrganisationContacts);
                        if (itemDeletes2.Any())
                        {
                            itemDeletes.AddRange(itemDeletes2);
                        }

                        if (itemDeletes.Any())
                        {
                            // For each contact to delete, the tracked copy is detached and the
                            // payload instance is passed to Remove, which attaches it as Deleted.
                            foreach (OrganisationContact item in itemDeletes)
                            {
                                // Find
                                OrganisationContact entity = await AppDb.OrganisationContacts.FindAsync(item.Id);

                                if (entity != null)
                                {
                                    // Detach
                                    AppDb.Entry(entity).State = EntityState.Detached;

                                    // Delete
                                    AppDb.Remove(item);
                                }
                            }
                            await AppDb.SaveChangesAsync();
                        }

                        Organisation parent = await AppDb.Organisations.FindAsync(org.Id);

                        if (parent != null)
                        {
                            // Detach
                            AppDb.Entry(parent).State = EntityState.Detached;

                            // Locations and organisation types are not reconciled on update. They
                            // are cleared along with contacts so that Update writes only the
                            // organisation row.
                            org.OrganisationContacts = null;
                            org.OrganisationLocations = null;
                            org.OrganisationOrganisationTypes = null;
                            AppDb.Update(org);
                            await AppDb.SaveChangesAsync();
                        }
                    }
                }

                sw.Stop();
                _logger.Debug($"SyncOrganisationsDeltaAsync from API {sw.Elapsed.TotalSeconds} secs");
            }
            catch (Exception e)
            {
                _logger.Error($"SyncOrganisationsDeltaAsync failed with -> {e}");
                SyncHelper.RevertChanges(AppDb);
                throw;
            }
            finally
            {
                sw.Stop();
            }
        }

        /// <summary>
        /// Brings local global attributes in line with the API delta. These are flat rows with no
        /// child collections, so each stage is a plain add, delete or key-for-key replace.
        /// </summary>
        public async Task SyncGlobalAttributesDeltaAsync()
        {
            var sw = Stopwatch.StartNew();

            try
            {
                var lastModified = DateTime.MinValue;

                var modifiedTimes = await AppDb.GlobalAttributes.AsNoTracking().IgnoreQueryFilters().Select(a => a.ModifiedTime)
                    .ToListAsync();
                if (modifiedTimes.Any())
                {
                    lastModified = modifiedTimes.OrderBy(a => a).Last();
                }

                var dataFromApi = await _apiClientService.GetGlobalAttributes(lastModified);

                if (!dataFromApi.Any())
                {
                    return;
                }

                var adds = await SyncHelper.GetAdded<GlobalAttribute, long>(AppDb.GlobalAttributes.AsNoTracking().IgnoreQueryFilters(),
                    dataFromApi);

                var deletes = await SyncHelper.GetRemoved<GlobalAttribute, long>(AppDb.GlobalAttributes.AsNoTracking().IgnoreQueryFilters(),
                    dataFromApi);

                var updates = await SyncHelper.GetUpdated<GlobalAttribute, long>(AppDb.GlobalAttributes.AsNoTracking().IgnoreQueryFilters(),
                    dataFromApi);

                if (adds.Any())
                {
                    await UpdateSyncMessage($"Adding {adds.Count} Global Attribute/s");

                    foreach (GlobalAttribute item in adds)
                    {
                        // An attribute that arrives flagged deleted is inserted and queued, so the
                        // delete stage removes it in this same run.
                        if (item.IsDeleted)
                        {
                            deletes.Add(item);
                        }

                        await AppDb.AddAsync(item);
                    }

                    await AppDb.SaveChangesAsync();
                }

                if (deletes.Any())
                {
                    await UpdateSyncMessage($"Deleting {deletes.Count} Global Attribute/s");
                    foreach (GlobalAttribute item in deletes)
                    {
                        // Find
                        GlobalAttribute entity = await AppDb.GlobalAttributes.FindAsync(item.Id);

                        if (entity != null)
                        {
                            // Detach
                            AppDb.Entry(entity).State = EntityState.Detached;

                            // Delete
                            AppDb.Remove(entity);
                        }
                    }

                    await AppDb.SaveChangesAsync();
                }

                if (updates.Any())
                {
                    await UpdateSyncMessage($"Updating {updates.Count} Global Attribute/s");

                    // Updated attributes replace their local rows key for key after the tracked
                    // copy is detached. An attribute with no local row is skipped, and one save
                    // follows the loop.
                    foreach (GlobalAttribute item in updates)
                    {
                        // Find
                        GlobalAttribute entity = await AppDb.GlobalAttributes.FindAsync(item.Id);

                        if (entity != null)
                        {
                            // Detach
                            AppDb.Entry(entity).State = EntityState.Detached;

                            AppDb.Update(item);
                        }
                    }

                    await AppDb.SaveChangesAsync();
                }

                sw.Stop();
                _logger.Debug($"SyncGlobalAttributesDeltaAsync from API {sw.Elapsed.TotalSeconds} secs");
            }
            catch (Exception e)
            {
                _logger.Error($"SyncGlobalAttributesDeltaAsync failed with -> {e}");
                SyncHelper.RevertChanges(AppDb);
                throw;
            }
            finally
            {
                sw.Stop();
            }
        }

        /// <summary>
        /// Passes straight through to the API client service.
        /// </summary>
        public void ResetHttpClient()
        {
            _apiClientService.ResetHttpClient();
        }

        /// <summary>
        /// Upserts the full control type list from the API. There is no modified-time cut-off, and
        /// no local control type is ever deleted.
        /// </summary>
        public async Task SyncControlTypesAsync()
        {
            try
            {
                var items = await _apiClientService.GetControlTypes();
                
                if (items.Any())
                {
                    foreach (ControlType item in items)
                    {
                        // Each lookup is untracked. When the stored name differs other than by
                        // letter case, the untracked match is renamed and Update attaches it as
                        // modified; a change of letter case alone is not written.
                        var match = await AppDb.ControlTypes.AsNoTracking().FirstOrDefaultAsync(x => x.Id == item.Id);
                        if (match != null)
                        {
                            if (!match.Name.Equals(item.Name, StringComparison.OrdinalIgnoreCase))
                            {
                                match.Name = item.Name;
                                AppDb.Update(match);
                            }
                        }
                        else
                        {
                            // Unknown Ids are inserted as sent. Renames and inserts are all saved
                            // in one call after the loop.
                            await AppDb.AddAsync(item);
                        }
                    }
                    
                    await AppDb.SaveChangesAsync();
                }
            }
            catch (Exception e)
            {
                _logger.Error($"SyncControlTypesAsync failed with -> {e}");
                SyncHelper.RevertChanges(AppDb);
                // An exception whose message starts with "401" is logged and swallowed instead of
                // rethrown, so SyncAll carries on with asset types.
                if (!e.Message.StartsWith("401")) throw;
            }
        }

        /// <summary>
        /// Runs every configuration sync in a fixed order. isManualSync decides whether progress
        /// messages are broadcast as well as logged.
        /// </summary>
        public async Task<bool> SyncAll(bool isManualSync)
        {
            // Setting the shared flag first makes every UpdateSyncMessage call in the steps below,
            // including those inside each sync method, follow this run's setting.
            _toUpdateMessage = isManualSync;
            var sw = Stopwatch.StartNew();

            try
            {

                // The steps run strictly one after another. An exception from any of them skips
                // every later step and reaches the catch below.
                await UpdateSyncMessage("Syncing Control Types");
                await SyncControlTypesAsync();

                await UpdateSyncMessage("Syncing Asset Types");
                await SyncAssetTypeDeltaAsync();

                await UpdateSyncMessage("Syncing Option Lists");
                await SyncOptionListDeltaAsync();

                await UpdateSyncMessage("Syncing Workcycles");
                await SyncDeltaWorkCycleAsync();

                await UpdateSyncMessage("Syncing Organisations");
                await SyncOrganisationsDeltaAsync();

                await UpdateSyncMessage("Syncing Global Attributes");
                await SyncGlobalAttributesDeltaAsync();

                await UpdateSyncMessage("Syncing Device Profiles");
                await SyncDeviceProfilesAsync();
            }
            catch (Exception ex)
            {
                // The failure is logged, the context is passed to SyncHelper.RevertChanges, and
                // the exception is rethrown to the caller.
                _logger.Error($"Configuration SyncAll() Failed.. {ex}");
                SyncHelper.RevertChanges(AppDb);
                throw;
            }
            finally
            {
                // The duration is logged in the finally block, so it is written whether the run
                // succeeded or failed.
                sw.Stop();
                _logger.Debug($"Configuration SyncAll() done ... Duration {sw.Elapsed.TotalSeconds} seconds");
            }

            // Failures surface as exceptions, so true is the only value this method returns.
            return true;
        }

        /// <summary>
        /// Every message is written to the debug log. It is broadcast only while _toUpdateMessage
        /// is true.
        /// </summary>
        private async Task UpdateSyncMessage(string message)
        {
            _logger.Debug(message);

            if (_toUpdateMessage)
            {
                // Subscribers receive the text upper-cased under the message key
                // "UpdateSyncMessage", with this store as sender. The 5 ms delay then suspends the
                // caller briefly before the sync continues.
                MessagingCenter.Send<object, string>(this, "UpdateSyncMessage", message.ToUpper());
                await Task.Delay(5);
            }
        }

        /// <summary>
        /// Returns every global attribute visible through the query filters, untracked. On failure
        /// the error is logged and the empty list created up front is returned, so an error looks
        /// the same as an empty table to the caller.
        /// </summary>
        public async Task<ICollection<GlobalAttribute>> GetGlobalAttributes()
        {
            ICollection<GlobalAttribute> data = new List<GlobalAttribute>();

            try
            {
                data = await AppDb.GlobalAttributes.AsNoTracking().ToListAsync();
            }
            catch (Exception e)
            {
                _logger.Error($"GetGlobalAttributes() : Error: {e}");
            }

            return data;
        }

        /// <summary>
        /// Reloads all device profiles untracked, passes them to CacheManager.GetOrSetProfiles and
        /// then broadcasts SelectMenuIndex with RefreshProfile. If the query or the cache call
        /// throws, the error is logged, no message is sent and nothing is rethrown.
        /// </summary>
        public async Task RefreshDeviceProfiles()
        {
            try
            {
                var itms = await AppDb.DeviceProfiles.AsNoTracking().ToListAsync();

                CacheManager.GetOrSetProfiles(itms);

                MessagingCenter.Send<object, NavigationIndexes>(this, "SelectMenuIndex", NavigationIndexes.RefreshProfile);
            }
            catch (Exception e)
            {
                _logger.Error($"GetDeviceProfiles() : Error: {e}");
            }
        }
    }
}
