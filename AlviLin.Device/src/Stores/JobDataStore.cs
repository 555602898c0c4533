/*
 * Copies job data staged in a temporary database into the device database, and reads jobs with
 * their related rows back out for the app. CheckJobUpdates and CheckItemUpdates run the private
 * CommitTemp methods in a fixed order and time each step into a dictionary of seconds. Each
 * CommitTemp method reads staged rows from TempDbContext and splits them by id into inserts and
 * updates against AppDb. It applies each group through DataStoreRawSqlHelper inside its own AppDb
 * transaction, and after a commit deletes that group's staged rows from TempDbContext. The read
 * methods query AppDb without change tracking and then stitch related entities onto the results in
 * memory.
 */
using AlviLin.Device.Foundation.Converters;
using AlviLin.Device.Interfaces;
using AlviLin.Device.Interfaces.DataStores;
using AlviLin.Device.Interfaces.Logging;
using AlviLin.Device.Models;
using AlviLin.Device.Services;
using AlviLin.DataDomain.Common.Enums;
using AlviLin.DataDomain.Common.Models;
using AlviLin.DataDomain.Common.Models.Abstract;
using AlviLin.DataDomain.Common.Models.Identity;
using AlviLin.DataDomain.Common.Models.JobModels;
using AlviLin.DataDomain.Common.Models.Spatial;
using AlviLin.DataDomain.DeviceDb;
using AlviLin.DataDomain.DeviceDb.Models;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using File = System.IO.File;

namespace AlviLin.Device.Stores
{
    /// <summary>
    /// All reads and writes go through two contexts supplied by IDeviceDbContextService: AppDb, the
    /// device store that is read and written, and TempDbContext, which holds staged rows as
    /// serialized JSON in a Data column alongside Id and ModifiedTime.
    /// </summary>
    public class JobDataStore : IJobDataStore
    {
        #region Properties

        #region Private

        /// <summary>
        /// Supplies the job items, statuses, workstreams and users that GetItemAsync and GetJobs
        /// attach to jobs.
        /// </summary>
        private readonly IJobItemDataStore _jobItemDataStore;
        /// <summary>
        /// Holds both contexts; this store only reaches them through this service, never through a
        /// context of its own.
        /// </summary>
        private readonly IDeviceDbContextService _deviceDbContextService;
        /// <summary>
        /// Performs every insert and update against AppDb; it is handed AppDb on each call, so it
        /// works inside the transaction opened on that context.
        /// </summary>
        private readonly DataStoreRawSqlHelper _rawSqlHelper;

        /// <summary>
        /// Expression-bodied, so each use asks the service again and follows whatever context
        /// instance the service holds at that moment.
        /// </summary>
        private DeviceDataContext AppDb => _deviceDbContextService.DbContext;

        #endregion Private

        #region Protected

        protected readonly IPlatformFilePath Platform;
        protected readonly AFileService FileService;
        protected readonly INLogger Logger;
        protected readonly IAuthenticationService AuthenticationService;

        #endregion Protected

        #endregion Properties

        #region Constructor

        public JobDataStore(IDeviceDbContextService deviceDbContextService, 
            IPlatformFilePath platform, AFileService fileService, 
            IJobItemDataStore jobItemDataStore, IAlviLinLoggingService logger, 
            IAuthenticationService authenticationService)
        {
            _deviceDbContextService = deviceDbContextService;
            _jobItemDataStore = jobItemDataStore;
            Platform = platform;
            FileService = fileService;
            _rawSqlHelper = new DataStoreRawSqlHelper();
            // The logger is keyed by the runtime type, so a subclass logs under its own name
            // rather than JobDataStore.
            Logger = logger.GetLogger(GetType());
            AuthenticationService = authenticationService;
        }

        #endregion Constructor

        #region Methods

        #region Public

        public void ResetHttpClient()
        {
            
        }

        #region Interface Methods

        public Task<bool> AddItemAsync(Job item)
        {
            throw new NotImplementedException();
        }

        public Task<bool> UpdateItemAsync(Job item)
        {
            throw new NotImplementedException();
        }

        public Task<bool> DeleteItemAsync(Job item)
        {
            throw new NotImplementedException();
        }

        //Get a job by id
        public async Task<Job> GetItemAsync(string jobId)
        {
            // jobId must be GUID text, because Guid.Parse throws on null or malformed input.
            // JobAssets and JobItems loaded here are replaced below, and the workcycle is fetched
            // separately so that its statuses' transitions can be included.
            var job = await AppDb.Jobs
                .AsNoTracking()
                .Include(a => a.JobLocations).ThenInclude(a => a.GPS)
                .Include(a => a.JobContacts)
                .Include(a => a.JobAttributes)
                .Include(a => a.JobAssets).AsNoTracking()
                .Include(a => a.JobAssets).ThenInclude(j => j.AssetType).AsNoTracking()
                .Include(a => a.JobAssets).ThenInclude(j => j.Attributes)
                .Include(a => a.JobItems).ThenInclude(a => a.GPS).AsNoTracking()
                .Include(a => a.CurrentStatus).AsNoTracking()
                .Include(a => a.AssignedUser).AsNoTracking()
                .Include(a => a.Workstream).ThenInclude(t => t.WorkstreamOrganisation).AsNoTracking()
                .Include(a => a.Workflow).AsNoTracking()
                .FirstOrDefaultAsync(t => t.Id == Guid.Parse(jobId));

            // The lifted comparison is false when the job, its workflow or the workcycle id is
            // null, so a missing job or workflow skips the extra query.
            if (job?.Workflow?.WorkcycleId > 0)
            {
                // The workcycle is loaded with its statuses and each status's transitions, which
                // the main query does not include.
                job.Workflow.Workcycle = await AppDb.WorkCycles.AsNoTracking()
                    .Include(a => a.WorkCycleStatuses).ThenInclude(a => a.Transitions)
                    .FirstOrDefaultAsync(a => a.Id == job.Workflow.WorkcycleId);
            }

            if (job != null)
            {
                // Replaces the eagerly loaded assets with top-level assets only, each carrying its
                // direct sub-assets and ordered by CreatedTime.
                job.JobAssets = await GetJobAssets(job);
                // Items come from the item store rather than the Include above, so whatever
                // loading that store does decides the final JobItems.
                job.JobItems = await _jobItemDataStore.GetJobItems(job);
            }

            return job;
        }

        //Get the top level assets of a job together with their sub assets
        public async Task<ICollection<Asset>> GetJobAssets(Job job)
        {
            // Goes two levels deep: top-level assets (ParentAssetId null) and then their direct
            // children. It runs one query for the parents plus one per parent, so a job with 3
            // top-level assets costs 4 queries, and grandchildren are not loaded.
            var assets = await AppDb.Assets
                .Include(a => a.Attributes)
                .Include(a => a.AssetType)
                .AsNoTracking()
                .Where(a => a.JobId != null && a.JobId.Value == job.Id && a.ParentAssetId == null)
                .OrderBy(a => a.CreatedTime)
                .ToListAsync();

            foreach (var asset in assets)
            {
                asset.SubAssets = await AppDb.Assets
                    .Include(a => a.Attributes)
                    .Include(a => a.AssetType)
                    .AsNoTracking()
                    .Where(a => a.ParentAssetId != null && a.ParentAssetId.Value == asset.Id)
                    .OrderBy(a => a.CreatedTime)
                    .ToListAsync();
            }

            return assets;
        }

        //Fetch list of Jobs from the device
        public async Task<IEnumerable<Job>> GetItemsAsync(bool forceRefresh = false)
        {
            // Returns every job on the device with no user filter, including workflow, workcycle
            // and statuses in one query; the forceRefresh argument is not read.
            return await AppDb.Jobs
                .AsNoTracking()
                .Include(a => a.JobLocations)
                .Include(a => a.JobAssets)
                .ThenInclude(j => j.Attributes)
                .Include(a => a.JobAssets)
                .ThenInclude(a => a.AssetType)
                .Include(a => a.JobContacts)
                .Include(a => a.JobAttributes)
                .Include(a => a.CurrentStatus)
                .Include(a => a.Workstream)
                .ThenInclude(t => t.WorkstreamOrganisation)
                .Include(a => a.Workflow)                
                    .ThenInclude(a => a.Workcycle)
                    .ThenInclude(a => a.WorkCycleStatuses)
                .Include(a => a.JobItems)
                .ThenInclude(a => a.GPS)
                .ToListAsync();
        }

        /// <summary>
        /// A null user yields an empty list. Otherwise it fills navigation properties from lookup
        /// lists loaded once, rather than joining them in the job query.
        /// </summary>
        public async Task<ICollection<Job>> GetJobs(AlviLinUser user)
        {
            if(user != null)
            {
                // These three lookups are loaded in full before the job query and matched by id in
                // memory below.
                var statuses = await _jobItemDataStore.GetStatuses();
                var workstreams = await _jobItemDataStore.GetWorkstreams();
                var users = await _jobItemDataStore.GetUsers();

                // Runs before the job query, so the update notice is sent even if loading jobs
                // later throws.
                await CheckSyncQueues(user.Id);

                // Only locations with GPS and attributes are included; status, workstream, user
                // and workflow are attached afterwards from the lookups.
                var results = await AppDb.Jobs
                    .AsNoTracking()
                    .Include(a => a.JobLocations).ThenInclude(a => a.GPS)
                    .Include(a => a.JobAttributes)
                    .Where(t => t.AssignedUser.Id == user.Id)
                    .ToListAsync();

                // Gathers the workflow ids in use so that all workflows, with workcycle and
                // statuses, load in a single Contains query instead of one per job.
                var wfIds = results.Where(a => a.WorkflowId.HasValue).Select(a => a.WorkflowId).ToList();
                var wfs = await AppDb.Workflows
                    .AsNoTracking()
                    .Include(a => a.Workcycle).ThenInclude(a => a.WorkCycleStatuses)
                    .Where(a => wfIds.Contains(a.Id)).ToListAsync();

                foreach (var job in results)
                {
                    // A lookup with no matching id leaves the property null instead of throwing,
                    // since FirstOrDefault is used.
                    job.AssignedUser = users.FirstOrDefault(a => a.Id == job.AssignedUserId);
                    job.CurrentStatus = statuses.FirstOrDefault(a => a.Id == job.CurrentStatusId);
                    job.Workstream = workstreams.FirstOrDefault(a => a.Id == job.WorkstreamId);

                    // Jobs without a workflow id keep whatever Workflow value they already had,
                    // which is null from the no-tracking query.
                    if (job.WorkflowId.HasValue)
                    {
                        job.Workflow = wfs.FirstOrDefault(a => a.Id == job.WorkflowId);
                    }
                }

                return results;
            }

            return new List<Job>();
        }

        /// <summary>
        /// Publishes a MessagingCenter "ShowUpdateMessage" with this store as sender, carrying true
        /// when the user has sync settings not yet recorded as processed, and false otherwise.
        /// </summary>
        private async Task CheckSyncQueues(string userId)
        {
            var syncQuesItems = await GetSyncQueue(userId);

            MessagingCenter.Send<object, bool>(this, "ShowUpdateMessage", syncQuesItems.Any());
        }

        /// <summary>
        /// Returns the user's sync settings, newest ModifiedTime first, minus those whose id
        /// already appears in the temporary Queues table.
        /// </summary>
        private async Task<ICollection<SyncSetting>> GetSyncQueue(string userId)
        {
            var processedQueues = await GetProcessedQueues();

            // Both sides are lowercased, so ModifiedBy matches the user id regardless of letter
            // case.
            var syncSettings = await AppDb.SyncSettings.AsNoTracking()
                .Where(a => a.ModifiedBy.ToLower() == userId.ToLower())
                .OrderByDescending(a => a.ModifiedTime).ToListAsync();

            // The exclusion runs in memory after both lists are loaded, because the processed ids
            // come from a different context than SyncSettings.
            return syncSettings.Where(a => !processedQueues.Contains(a.Id)).ToList();
        }

        private async Task<ICollection<Guid>> GetProcessedQueues()
        {
            // A queue entry whose Id equals a sync setting's Id marks that setting as processed.
            return await _deviceDbContextService.TempDbContext.Queues.Select(a => a.Id).ToListAsync();
        }

        /// <summary>
        /// Looks the asset up by key with attributes and type; returns null when no visible asset
        /// has that id.
        /// </summary>
        public async Task<Asset> GetJobAssetById(Guid assetId)
        {
            return await AppDb.Assets.AsNoTracking()
                .Include(a => a.Attributes)
                .Include(a => a.AssetType)
                .FirstOrDefaultAsync(a => a.Id == assetId);
        }

        /// <summary>
        /// Commits staged jobs, locations, contacts, attributes and assets, in that order. Any
        /// exception stops the remaining steps, is logged and is not rethrown, so the caller still
        /// receives the timings gathered so far plus "Total Duration", all in seconds.
        /// </summary>
        public async Task<Dictionary<string, string>> CheckJobUpdates(AlviLinUser user)
        {
            var result = new Dictionary<string, string>();
            var finalSW = Stopwatch.StartNew();
            var operationSW = Stopwatch.StartNew();
            try
            {
                // The user argument is passed on, though the job commit does not read it.
                await CommitTempJobChanges(user);
                operationSW.Stop();
                result.Add($"CheckJobUpdates: Jobs Duration", $"{operationSW.Elapsed.TotalSeconds}");

                operationSW.Restart();
                await CommitTempJobLocationChanges();
                operationSW.Stop();
                result.Add($"CheckJobUpdates: Jobs Locations", $"{operationSW.Elapsed.TotalSeconds}");

                operationSW.Restart();
                await CommitTempJobContactChanges();
                operationSW.Stop();
                result.Add($"CheckJobUpdates: Jobs Contacts", $"{operationSW.Elapsed.TotalSeconds}");

                operationSW.Restart();
                await CommitTempJobAttributesChanges();
                operationSW.Stop();
                result.Add($"CheckJobUpdates: Jobs Attributes", $"{operationSW.Elapsed.TotalSeconds}");

                // Processes every staged asset, not only those of the given user's jobs, because
                // this commit takes no scope.
                await CommitTempJobAssetChanges();
                operationSW.Stop();
                result.Add($"CheckJobUpdates: Jobs Assets", $"{operationSW.Elapsed.TotalSeconds}");
            }
            catch (Exception e)
            {
                Logger.Error($"{e}");
                // Records the method name and the current user name, with an empty string when
                // there is no authenticated user, so the error can be traced to a sync run.
                Logger.TrackError(e, new Dictionary<string, string> { { "Method", "CheckJobUpdates" }, { "User", AuthenticationService?.CurrentUser?.UserName ?? "" } });
            }
            finally
            {
                // Runs on both success and failure, so "Total Duration" is always the last entry
                // and covers the whole call.
                operationSW.Stop();
                finalSW.Stop();
                result.Add($"Total Duration", $"{finalSW.Elapsed.TotalSeconds}");
            }

            return result;
        }

        /// <summary>
        /// Commits staged rows that belong to one job: its items, its task notes, then all staged
        /// assets, then attributes of the job's assets, then task items of the job's tasks. Errors
        /// are handled as in CheckJobUpdates.
        /// </summary>
        public async Task<Dictionary<string, string>> CheckItemUpdates(Guid jobId)
        {
            var result = new Dictionary<string, string>();
            var finalSW = Stopwatch.StartNew();
            var operationSW = Stopwatch.StartNew();
            try
            {
                // Items go first, so the task ids read at the end of this method reflect items
                // inserted in this run.
                await CommitTempJobItemsChanges(jobId);
                operationSW.Stop();
                result.Add($"CheckItemUpdates: Jobs Items", $"{operationSW.Elapsed.TotalSeconds}");

                operationSW.Restart();
                await CommitTempJobNotesChanges(jobId);
                operationSW.Stop();
                result.Add($"CheckItemUpdates: Jobs Task Notes", $"{operationSW.Elapsed.TotalSeconds}");

                operationSW.Restart();
                await CommitTempJobAssetChanges();
                operationSW.Stop();
                result.Add($"CheckItemUpdates: Jobs Assets", $"{operationSW.Elapsed.TotalSeconds}");

                var assetIds = new List<Guid>();
                // IgnoreQueryFilters includes rows that global filters would hide. The ids are
                // gathered after the asset commit, so newly staged assets of this job are
                // included; the second query adds direct children of those assets.
                var parentAssets = await AppDb.Assets.AsNoTracking().IgnoreQueryFilters().Where(a => a.JobId == jobId).Select(a => a.Id).ToListAsync();
                assetIds.AddRange(parentAssets);
                assetIds.AddRange(await AppDb.Assets.AsNoTracking().IgnoreQueryFilters().Where(a => parentAssets.Contains(a.ParentAssetId.Value)).Select(a => a.Id).ToListAsync());

                // Skipped when the job has no assets, because passing null to the commit would
                // mean every staged attribute rather than none.
                if (assetIds.Any())
                {
                    await CommitTempAssetAttributeChanges(assetIds);
                }

                operationSW.Stop();
                result.Add($"CheckItemUpdates: Jobs Asset Attributes", $"{operationSW.Elapsed.TotalSeconds}");

                // Selects only JobTask rows of this job, since task items are keyed to a task's
                // id.
                var taskIds = await AppDb.JobItems.Where(a => a is JobTask).AsNoTracking().IgnoreQueryFilters().Where(a => a.JobId == jobId).Select(a => a.Id).ToListAsync();
                if (taskIds.Any())
                {
                    await CommitTempJobTaskItemsChanges(taskIds);
                }

                operationSW.Stop();
                result.Add($"CheckItemUpdates: Jobs Task Items", $"{operationSW.Elapsed.TotalSeconds}");

                operationSW.Restart();
            }
            catch (Exception e)
            {
                Logger.Error($"{e}");
                Logger.TrackError(e, new Dictionary<string, string> { { "Method", "CheckItemUpdates" }, { "User", AuthenticationService?.CurrentUser?.UserName ?? "" } });
            }
            finally
            {
                operationSW.Stop();
                finalSW.Stop();
                result.Add($"Total Duration", $"{finalSW.Elapsed.TotalSeconds}");
            }

            return result;
        }

        /// <summary>
        /// Rows whose id is absent from AppDb are inserted. Rows whose id is present replace the
        /// device row only when the staged ModifiedTime is later. Inserts and updates use separate
        /// transactions, and staged rows are removed only after their transaction commits.
        /// </summary>
        private async Task CommitTempJobChanges(AlviLinUser user)
        {
            #region Get Data

            var tempJobs = await _deviceDbContextService.TempDbContext.Jobs.AsNoTracking().ToListAsync();
            // Nothing staged means the full device table is never loaded.
            if (tempJobs.Count == 0) { return; }

            // Loads every job including filtered rows, so a staged job whose id matches a hidden
            // row counts as an update instead of being inserted twice.
            var allJobs = await AppDb.Jobs.AsNoTracking().IgnoreQueryFilters().ToListAsync();
            var allJobIds = allJobs.Select(a => a.Id).ToList();

            #endregion Get Data

            #region Get Adds

            // For example, staged ids {A, B} against device ids {B, C} give inserts {A} and
            // updates {B}.
            var adds = tempJobs.Where(a => !allJobIds.Contains(a.Id)).ToList();
            if (adds.Any())
            {
                try
                {
                    // All inserts commit or roll back together, so a failure on one staged job
                    // leaves none of this batch in AppDb.
                    await AppDb.Database.BeginTransactionAsync();

                    foreach (TempJobModel item in adds)
                    {
                        // Each job is rebuilt from its staged JSON, not from the staged row's
                        // other columns.
                        var job = JsonConvert.DeserializeObject<Job>(item.Data);
                        await _rawSqlHelper.AddJobRawSql(job, AppDb);
                    }

                    AppDb.Database.CommitTransaction();
                    // The staged-row delete uses TempDbContext and is outside the transaction. If
                    // it fails after the commit, those rows stay staged and are classed as updates
                    // next time, because their ids now exist in AppDb.
                    await DeleteTempJobs(adds);
                }
                catch
                {
                    // After a rollback the staged rows remain for the next run, and the rethrow
                    // skips the update phase and the later commit steps.
                    AppDb.Database.RollbackTransaction();
                    throw;
                }
            }

            #endregion Get Adds

            #region Get Updates

            // Uses the id snapshot taken before the inserts, so jobs inserted just above are not
            // handled again here.
            var updates = tempJobs.Where(a => allJobIds.Contains(a.Id)).ToList();
            if (updates.Any())
            {
                try
                {
                    await AppDb.Database.BeginTransactionAsync();

                    foreach (TempJobModel item in updates)
                    {
                        var oldData = allJobs.FirstOrDefault(j => j.Id == item.Id);

                        // Last write wins by ModifiedTime: a staged row at 12:05 replaces a device
                        // row at 12:00, while an equal or earlier time leaves the device row
                        // unchanged.
                        if (oldData != null && (item.ModifiedTime > oldData.ModifiedTime))
                        {
                            var job = JsonConvert.DeserializeObject<Job>(item.Data);
                            await _rawSqlHelper.UpdateJobRawSql(job, AppDb);
                        }
                    }

                    AppDb.Database.CommitTransaction();
                    // Every update candidate is removed from staging, including those skipped as
                    // not newer, so stale staged copies are discarded rather than retried.
                    await DeleteTempJobs(updates);
                }
                catch
                {
                    AppDb.Database.RollbackTransaction();
                    throw;
                }
            }

            #endregion Get Updates

            tempJobs.Clear();
            allJobs.Clear();
        }

        /// <summary>
        /// Same insert-or-newer-update flow as the job commit, applied to staged job locations.
        /// </summary>
        private async Task CommitTempJobLocationChanges()
        {
            #region Get Data

            var tempJobLocations = await _deviceDbContextService.TempDbContext.JobLocations.AsNoTracking().ToListAsync();
            if (tempJobLocations.Count == 0) { return; }

            // The full device location table is read, filtered rows included, to decide insert
            // versus update by id.
            var allJobLocations = await AppDb.JobLocations.AsNoTracking().IgnoreQueryFilters().ToListAsync();
            var allJobLocationIds = allJobLocations.Select(a => a.Id).ToList();

            #endregion Get Data

            #region Get Adds

            var addLocations = tempJobLocations.Where(a => !allJobLocationIds.Contains(a.Id)).ToList();
            if (addLocations.Any())
            {
                try
                {
                    await AppDb.Database.BeginTransactionAsync();

                    foreach (var item in addLocations)
                    {
                        var location = JsonConvert.DeserializeObject<JobLocation>(item.Data);
                        // Inserted one by one through the raw SQL helper inside the single insert
                        // transaction.
                        await _rawSqlHelper.AddLocationRawSql(location, AppDb);
                    }

                    AppDb.Database.CommitTransaction();
                    await DeleteTempJobLocations(addLocations);
                }
                catch
                {
                    AppDb.Database.RollbackTransaction();
                    throw;
                }
            }

            #endregion Get Adds

            #region Get Updates

            var updateLocations = tempJobLocations.Where(a => allJobLocationIds.Contains(a.Id)).ToList();
            if (updateLocations.Any())
            {
                try
                {
                    await AppDb.Database.BeginTransactionAsync();

                    foreach (var item in updateLocations)
                    {
                        var oldData = allJobLocations.FirstOrDefault(j => j.Id == item.Id);

                        // Applied only when the staged location is newer than the device copy.
                        if (oldData != null && (item.ModifiedTime > oldData.ModifiedTime))
                        {
                            var location = JsonConvert.DeserializeObject<JobLocation>(item.Data);
                            await _rawSqlHelper.UpdateLocationRawSql(location, AppDb);
                        }
                    }

                    AppDb.Database.CommitTransaction();
                    await DeleteTempJobLocations(updateLocations);
                }
                catch
                {
                    AppDb.Database.RollbackTransaction();
                    throw;
                }
            }

            #endregion Get Updates

            tempJobLocations.Clear();
            allJobLocations.Clear();
        }

        /// <summary>
        /// Same insert-or-newer-update flow, applied to staged job contacts.
        /// </summary>
        private async Task CommitTempJobContactChanges()
        {
            #region Get Data

            var tempJobContacts = await _deviceDbContextService.TempDbContext.JobContacts.AsNoTracking().ToListAsync();
            if (tempJobContacts.Count == 0) { return; }

            // Filtered contacts count as existing, so their ids go down the update path.
            var allJobContacts = await AppDb.JobContacts.AsNoTracking().IgnoreQueryFilters().ToListAsync();
            var allJobContactIds = allJobContacts.Select(a => a.Id).ToList();

            #endregion Get Data

            #region Get Adds

            var addContacts = tempJobContacts.Where(a => !allJobContactIds.Contains(a.Id)).ToList();
            if (addContacts.Any())
            {
                try
                {
                    await AppDb.Database.BeginTransactionAsync();

                    foreach (var item in addContacts)
                    {
                        var contact = JsonConvert.DeserializeObject<JobContact>(item.Data);
                        // Deserialized from the staged JSON and inserted inside the shared insert
                        // transaction.
                        await _rawSqlHelper.AddContactRawSql(contact, AppDb);
                    }

                    AppDb.Database.CommitTransaction();
                    await DeleteTempJobContacts(addContacts);
                }
                catch
                {
                    AppDb.Database.RollbackTransaction();
                    throw;
                }
            }

            #endregion Get Adds

            #region Get Updates

            var updateContacts = tempJobContacts.Where(a => allJobContactIds.Contains(a.Id)).ToList();
            if (updateContacts.Any())
            {
                try
                {
                    await AppDb.Database.BeginTransactionAsync();

                    foreach (var item in updateContacts)
                    {
                        var oldData = allJobContacts.FirstOrDefault(j => j.Id == item.Id);

                        if (oldData != null && (item.ModifiedTime > oldData.ModifiedTime))
                        {
                            var contact = JsonConvert.DeserializeObject<JobContact>(item.Data);
                            await _rawSqlHelper.UpdateContactRawSql(contact, AppDb);
                        }
                    }

                    AppDb.Database.CommitTransaction();
                    // Skipped and applied contacts are both removed from staging once the
                    // transaction commits.
                    await DeleteTempJobContacts(updateContacts);
                }
                catch
                {
                    AppDb.Database.RollbackTransaction();
                    throw;
                }
            }

            #endregion Get Updates

            tempJobContacts.Clear();
            allJobContacts.Clear();
        }

        /// <summary>
        /// Same flow for job attributes; staged rows come from the JobsAttributes set of the
        /// temporary context.
        /// </summary>
        private async Task CommitTempJobAttributesChanges()
        {
            #region Get Data

            var tempJobAttributes = await _deviceDbContextService.TempDbContext.JobsAttributes.AsNoTracking().ToListAsync();
            if (tempJobAttributes.Count == 0) { return; }

            // Device attributes are read with filters ignored, so ids hidden by filters still
            // count as existing.
            var allJobAttributes = await AppDb.JobAttributes.AsNoTracking().IgnoreQueryFilters().ToListAsync();
            var allJobAttributeIds = allJobAttributes.Select(a => a.Id).ToList();

            #endregion Get Data

            #region Get Adds

            var addAttributes = tempJobAttributes.Where(a => !allJobAttributeIds.Contains(a.Id)).ToList();
            if (addAttributes.Any())
            {
                try
                {
                    await AppDb.Database.BeginTransactionAsync();

                    foreach (var item in addAttributes)
                    {
                        var attribute = JsonConvert.DeserializeObject<JobAttribute>(item.Data);
                        await _rawSqlHelper.AddJobAttributesRawSql(attribute, AppDb);
                    }

                    AppDb.Database.CommitTransaction();
                    await DeleteTempJobAttributes(addAttributes);
                }
                catch
                {
                    AppDb.Database.RollbackTransaction();
                    throw;
                }
            }

            #endregion Get Adds

            #region Get Updates

            var updateAttributes = tempJobAttributes.Where(a => allJobAttributeIds.Contains(a.Id)).ToList();
            if (updateAttributes.Any())
            {
                try
                {
                    await AppDb.Database.BeginTransactionAsync();

                    foreach (var item in updateAttributes)
                    {
                        var oldData = allJobAttributes.FirstOrDefault(j => j.Id == item.Id);

                        // A staged attribute replaces the device one only when its ModifiedTime is
                        // strictly later.
                        if (oldData != null && (item.ModifiedTime > oldData.ModifiedTime))
                        {
                            var attribute = JsonConvert.DeserializeObject<JobAttribute>(item.Data);
                            await _rawSqlHelper.UpdateJobAttributesRawSql(attribute, AppDb);
                        }
                    }

                    AppDb.Database.CommitTransaction();
                    await DeleteTempJobAttributes(updateAttributes);
                }
                catch
                {
                    AppDb.Database.RollbackTransaction();
                    throw;
                }
            }

            #endregion Get Updates

            tempJobAttributes.Clear();
            allJobAttributes.Clear();
        }

        /// <summary>
        /// With a jobId, both staged and device items are limited to that job; with null, every
        /// staged item is processed against the whole device item table.
        /// </summary>
        private async Task CommitTempJobItemsChanges(Guid? jobId = null)
        {
            #region Get Data

            var dataInDb = new List<JobItem>();

            List<TempTaskModel> tempItems;
            if(jobId.HasValue)
            {
                tempItems = await _deviceDbContextService.TempDbContext.JobItems.AsNoTracking()
                .Where(a => a.JobId == jobId).ToListAsync();

                // The device items are only queried when something is staged; otherwise dataInDb
                // stays empty and the method returns below.
                if (tempItems.Any())
                {
                    dataInDb = await AppDb.JobItems.AsNoTracking().IgnoreQueryFilters()
                        .Where(a => a.JobId == jobId).ToListAsync();
                }
            }
            else
            {
                tempItems = await _deviceDbContextService.TempDbContext.JobItems.AsNoTracking().ToListAsync();

                if (tempItems.Any())
                {
                    dataInDb = await AppDb.JobItems.AsNoTracking().IgnoreQueryFilters().ToListAsync();
                }
            }

            // Checked after both branches, so either scope exits here when nothing is staged.
            if (tempItems.Count == 0) { return; }

            var allItemIds = dataInDb.Select(a => a.Id).ToList();
            // One converter instance is reused for all items in this call.
            var taskConverter = new JobItemConverter();

            #endregion Get Data

            #region Get Adds

            var addedItems = tempItems.Where(a => !allItemIds.Contains(a.Id)).ToList();
            if (addedItems.Any())
            {
                try
                {
                    await AppDb.Database.BeginTransactionAsync();

                    foreach (var item in addedItems)
                    {
                        // The JSON is read as JobItem with JobItemConverter supplied through the
                        // shared serializer settings, so each item is built the way that converter
                        // defines.
                        var data = JsonConvert.DeserializeObject<JobItem>(item.Data, GetSerializerSettings(new JsonConverter[] { taskConverter }));
                        await _rawSqlHelper.AddTaskRawSql(data, AppDb);
                    }

                    AppDb.Database.CommitTransaction();
                    await DeleteTempJobItems(addedItems);
                }
                catch
                {
                    AppDb.Database.RollbackTransaction();
                    throw;
                }
            }

            #endregion Get Adds

            #region Get Updates

            var updatedItems = tempItems.Where(a => allItemIds.Contains(a.Id)).ToList();
            if (updatedItems.Any())
            {
                try
                {
                    await AppDb.Database.BeginTransactionAsync();

                    foreach (var item in updatedItems)
                    {
                        var oldData = dataInDb.FirstOrDefault(j => j.Id == item.Id);

                        // Staged items whose time is not later than the device copy are skipped
                        // but still deleted from staging below.
                        if (oldData != null && (item.ModifiedTime > oldData.ModifiedTime))
                        {
                            var data = JsonConvert.DeserializeObject<JobItem>(item.Data, GetSerializerSettings(new JsonConverter[] { taskConverter }));
                            await _rawSqlHelper.UpdateTaskRawSql(data, AppDb);
                        }
                    }

                    AppDb.Database.CommitTransaction();
                    await DeleteTempJobItems(updatedItems);
                }
                catch
                {
                    AppDb.Database.RollbackTransaction();
                    throw;
                }
            }

            #endregion Get Updates

            tempItems.Clear();
            dataInDb.Clear();
        }

        /// <summary>
        /// With a jobId, notes are limited to those attached to that job's JobTask rows; with null,
        /// all staged notes are processed. Device notes are loaded with their attachments so that
        /// updates can tell a new attachment from an existing one.
        /// </summary>
        private async Task CommitTempJobNotesChanges(Guid? jobId = null)
        {
            #region Get Data

            var dataInDb = new List<JobTaskNote>();

            List<TempNoteModel> tempItems;
            if (jobId.HasValue)
            {
                // Task ids come from AppDb including filtered rows, so notes on hidden tasks of
                // this job are still committed.
                var taskIds = await AppDb.JobItems.OfType<JobTask>().AsNoTracking().IgnoreQueryFilters()
                    .Where(a => a.JobId == jobId).Select(a => a.Id).ToListAsync();

                tempItems = await _deviceDbContextService.TempDbContext.JobTaskNotes.AsNoTracking()
                    .Where(a => taskIds.Contains(a.JobItemId.Value)).ToListAsync();

                if (tempItems.Any())
                {
                    dataInDb = await AppDb.JobTaskNotes.AsNoTracking().IgnoreQueryFilters().Include(a => a.Attachments)
                        .Where(a => taskIds.Contains(a.JobItemId.Value)).ToListAsync();
                }
            }
            else
            {
                tempItems = await _deviceDbContextService.TempDbContext.JobTaskNotes.AsNoTracking().ToListAsync();

                if (tempItems.Any())
                {
                    dataInDb = await AppDb.JobTaskNotes.AsNoTracking().IgnoreQueryFilters().Include(a => a.Attachments).ToListAsync();
                }
            }

            // Reached with an empty staged list when the job has no tasks, because Contains over
            // an empty id list matches nothing.
            if (tempItems.Count == 0) { return; }

            var allItemIds = dataInDb.Select(a => a.Id).ToList();
            // These three converters are reused for each note's deserialization.
            var taskConverter = new JobItemConverter();
            var mediaConverter = new MediaConverter();
            var noteConverter = new NoteConverter();

            #endregion Get Data

            #region Get Adds

            var addedItems = tempItems.Where(a => !allItemIds.Contains(a.Id)).ToList();
            if (addedItems.Any())
            {
                try
                {
                    await AppDb.Database.BeginTransactionAsync();

                    foreach (var item in addedItems)
                    {
                        var data = JsonConvert.DeserializeObject<JobTaskNote>(item.Data, 
                            GetSerializerSettings(new JsonConverter[] { taskConverter, mediaConverter, noteConverter }));
                        await _rawSqlHelper.AddJobTaskNoteRawSql(data, AppDb);
                    }

                    AppDb.Database.CommitTransaction();
                    await DeleteTempTaskNotes(addedItems);
                }
                catch
                {
                    AppDb.Database.RollbackTransaction();
                    throw;
                }
            }

            #endregion Get Adds

            #region Get Updates

            var updatedItems = tempItems.Where(a => allItemIds.Contains(a.Id)).ToList();
            if (updatedItems.Any())
            {
                try
                {
                    await AppDb.Database.BeginTransactionAsync();

                    foreach (var item in updatedItems)
                    {
                        var oldData = dataInDb.FirstOrDefault(j => j.Id == item.Id);

                        if (oldData != null && (item.ModifiedTime > oldData.ModifiedTime))
                        {
                            var data = JsonConvert.DeserializeObject<JobTaskNote>(item.Data,
                                GetSerializerSettings(new JsonConverter[] { taskConverter, mediaConverter, noteConverter }));

                            // The note row is updated first; its attachment is then written
                            // against the device copy held in oldData.
                            await _rawSqlHelper.UpdateJobTaskNoteRawSql(data, AppDb);

                            // Only the first attachment of the staged note is considered. If the
                            // device note already has an attachment with that id it is updated,
                            // otherwise added; for example, staged attachment X with device
                            // attachments {X} updates X, and with {} inserts X.
                            var media = data.Attachments?.FirstOrDefault();
                            if (media != null)
                            {
                                if (oldData.Attachments?.FirstOrDefault(f => f.Id == media.Id) != null)
                                {
                                    await _rawSqlHelper.UpdateAttachmentRawSql(media, AppDb, oldData);
                                }
                                else
                                {
                                    await _rawSqlHelper.AddAttachmentRawSql(media, AppDb, oldData);
                                }
                            }
                        }
                    }

                    AppDb.Database.CommitTransaction();
                    await DeleteTempTaskNotes(updatedItems);
                }
                catch
                {
                    AppDb.Database.RollbackTransaction();
                    throw;
                }
            }

            #endregion Get Updates

            tempItems.Clear();
            dataInDb.Clear();
        }

        /// <summary>
        /// Has no scope parameter, so every staged asset, top-level or sub-asset, is processed on
        /// each call from either Check method.
        /// </summary>
        private async Task CommitTempJobAssetChanges()
        {
            #region Get Data

            var dataInDb = new List<Asset>();

            var tempItems = await _deviceDbContextService.TempDbContext.Assets.AsNoTracking().ToListAsync();
            if (tempItems.Any())
            {
                dataInDb = await AppDb.Assets.AsNoTracking().IgnoreQueryFilters().ToListAsync();
            }

            // The device asset table is loaded only when something is staged, and the method exits
            // here otherwise.
            if (tempItems.Count == 0) { return; }

            var allItemIds = dataInDb.Select(a => a.Id).ToList();

            #endregion Get Data

            #region Get Adds

            var addedItems = tempItems.Where(a => !allItemIds.Contains(a.Id)).ToList();
            if (addedItems.Any())
            {
                try
                {
                    await AppDb.Database.BeginTransactionAsync();

                    foreach (var item in addedItems)
                    {
                        // Assets deserialize with default settings; no converters are supplied.
                        var data = JsonConvert.DeserializeObject<Asset>(item.Data);
                        await _rawSqlHelper.AddAssetsRawSql(data, AppDb);
                    }

                    AppDb.Database.CommitTransaction();
                    await DeleteTempAssets(addedItems);
                }
                catch
                {
                    AppDb.Database.RollbackTransaction();
                    throw;
                }
            }

            #endregion Get Adds

            #region Get Updates

            var updatedItems = tempItems.Where(a => allItemIds.Contains(a.Id)).ToList();
            if (updatedItems.Any())
            {
                try
                {
                    await AppDb.Database.BeginTransactionAsync();

                    foreach (var item in updatedItems)
                    {
                        var oldData = dataInDb.FirstOrDefault(j => j.Id == item.Id);

                        // A staged asset replaces the device copy only when its ModifiedTime is
                        // later.
                        if (oldData != null && (item.ModifiedTime > oldData.ModifiedTime))
                        {
                            var data = JsonConvert.DeserializeObject<Asset>(item.Data);
                            await _rawSqlHelper.UpdateAssetsRawSql(data, AppDb);
                        }
                    }

                    AppDb.Database.CommitTransaction();
                    await DeleteTempAssets(updatedItems);
                }
                catch
                {
                    AppDb.Database.RollbackTransaction();
                    throw;
                }
            }

            #endregion Get Updates

            tempItems.Clear();
            dataInDb.Clear();
        }

        /// <summary>
        /// With task ids, staged and device task items are limited to items whose JobItemId is in
        /// that list; with null, all are processed. Unlike the other commits, the device rows are
        /// queried even when nothing is staged.
        /// </summary>
        private async Task CommitTempJobTaskItemsChanges(ICollection<Guid> taskIds = null)
        {
            #region Get Data

            List<TempTaskItemModel> tempItems;
            List<JobTaskItem> dataInDb;
            if(taskIds != null)
            {
                tempItems = await _deviceDbContextService.TempDbContext.JobTaskItems.AsNoTracking()
                .Where(a => taskIds.Contains(a.JobItemId.Value)).ToListAsync();

                dataInDb = await AppDb.JobTaskItems.AsNoTracking().IgnoreQueryFilters()
                    .Where(a => taskIds.Contains(a.JobItemId.Value)).ToListAsync();
            }
            else
            {
                tempItems = await _deviceDbContextService.TempDbContext.JobTaskItems.AsNoTracking().ToListAsync();
                dataInDb = await AppDb.JobTaskItems.AsNoTracking().IgnoreQueryFilters().ToListAsync();
            }

            // An empty id list reaches here with no staged rows and returns, since Contains over
            // it matches nothing.
            if (tempItems.Count == 0) { return; }

            var allItemIds = dataInDb.Select(a => a.Id).ToList();

            #endregion Get Data

            #region Get Adds

            var addedItems = tempItems.Where(a => !allItemIds.Contains(a.Id)).ToList();
            if (addedItems.Any())
            {
                try
                {
                    await AppDb.Database.BeginTransactionAsync();

                    foreach (var item in addedItems)
                    {
                        // Task items deserialize with default settings and insert inside the
                        // shared transaction.
                        var data = JsonConvert.DeserializeObject<JobTaskItem>(item.Data);
                        await _rawSqlHelper.AddTaskItemRawSql(data, AppDb);
                    }

                    AppDb.Database.CommitTransaction();
                    await DeleteTempJobTaskItems(addedItems);
                }
                catch
                {
                    AppDb.Database.RollbackTransaction();
                    throw;
                }
            }

            #endregion Get Adds

            #region Get Updates

            var updatedItems = tempItems.Where(a => allItemIds.Contains(a.Id)).ToList();
            if (updatedItems.Any())
            {
                try
                {
                    await AppDb.Database.BeginTransactionAsync();

                    foreach (var item in updatedItems)
                    {
                        var oldData = dataInDb.FirstOrDefault(j => j.Id == item.Id);

                        // Staged task items that are not newer are dropped from staging without
                        // changing AppDb.
                        if (oldData != null && (item.ModifiedTime > oldData.ModifiedTime))
                        {
                            var data = JsonConvert.DeserializeObject<JobTaskItem>(item.Data);
                            await _rawSqlHelper.UpdateTaskItemRawSql(data, AppDb);
                        }
                    }

                    AppDb.Database.CommitTransaction();
                    await DeleteTempJobTaskItems(updatedItems);
                }
                catch
                {
                    AppDb.Database.RollbackTransaction();
                    throw;
                }
            }

            #endregion Get Updates

            tempItems.Clear();
            dataInDb.Clear();
        }

        /// <summary>
        /// With asset ids, staged and device attributes are limited to those assets; with null, all
        /// are processed. CheckItemUpdates always passes a non-empty list.
        /// </summary>
        private async Task CommitTempAssetAttributeChanges(ICollection<Guid> assetIds = null)
        {
            #region Get Data

            var dataInDb = new List<AssetAttribute>();

            List<TempJobAssetAttributesModel> tempItems;
            if (assetIds != null)
            {
                tempItems = await _deviceDbContextService.TempDbContext.AssetAttributes.AsNoTracking()
                .Where(a => assetIds.Contains(a.AssetId.Value)).ToListAsync();

                if (tempItems.Any())
                {
                    dataInDb = await AppDb.AssetAttributes.AsNoTracking().IgnoreQueryFilters()
                        .Where(a => assetIds.Contains(a.AssetId.Value)).ToListAsync();
                }
            }
            else
            {
                tempItems = await _deviceDbContextService.TempDbContext.AssetAttributes.AsNoTracking().ToListAsync();

                if (tempItems.Any())
                {
                    dataInDb = await AppDb.AssetAttributes.AsNoTracking().IgnoreQueryFilters().ToListAsync();
                }
            }

            // The device attributes are only read when something is staged, and the method exits
            // here otherwise.
            if (tempItems.Count == 0) { return; }

            var allItemIds = dataInDb.Select(a => a.Id).ToList();

            #endregion Get Data

            #region Get Adds

            var addedItems = tempItems.Where(a => !allItemIds.Contains(a.Id)).ToList();
            if (addedItems.Any())
            {
                try
                {
                    await AppDb.Database.BeginTransactionAsync();

                    foreach (var item in addedItems)
                    {
                        var data = JsonConvert.DeserializeObject<AssetAttribute>(item.Data);
                        await _rawSqlHelper.AddAssetAttributesRawSql(data, AppDb);
                    }

                    AppDb.Database.CommitTransaction();
                    await DeleteTempAssetAttributes(addedItems);
                }
                catch
                {
                    AppDb.Database.RollbackTransaction();
                    throw;
                }
            }

            #endregion Get Adds

            #region Get Updates

            var updatedItems = tempItems.Where(a => allItemIds.Contains(a.Id)).ToList();
            if (updatedItems.Any())
            {
                try
                {
                    await AppDb.Database.BeginTransactionAsync();

                    foreach (var item in updatedItems)
                    {
                        var oldData = dataInDb.FirstOrDefault(j => j.Id == item.Id);

                        // The newer-ModifiedTime check decides whether the staged attribute
                        // overwrites the device row.
                        if (oldData != null && (item.ModifiedTime > oldData.ModifiedTime))
                        {
                            var data = JsonConvert.DeserializeObject<AssetAttribute>(item.Data);
                            await _rawSqlHelper.UpdateAssetAttributesRawSql(data, AppDb);
                        }
                    }

                    AppDb.Database.CommitTransaction();
                    await DeleteTempAssetAttributes(updatedItems);
                }
                catch
                {
                    AppDb.Database.RollbackTransaction();
                    throw;
                }
            }

            #endregion Get Updates

            tempItems.Clear();
            dataInDb.Clear();
        }

        #endregion Interface Methods

        #region Temp Deletion

        /// <summary>
        /// The staged rows were read without tracking; RemoveRange attaches them as Deleted by key
        /// and SaveChangesAsync issues the deletes. If a row is already gone, EF Core reports a
        /// concurrency exception, which propagates to the Check method's catch.
        /// </summary>
        private async Task DeleteTempJobs(ICollection<TempJobModel> data)
        {
            _deviceDbContextService.TempDbContext.RemoveRange(data);
            await _deviceDbContextService.TempDbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Same key-based removal for staged job items, saved immediately on TempDbContext.
        /// </summary>
        private async Task DeleteTempJobItems(ICollection<TempTaskModel> data)
        {
            _deviceDbContextService.TempDbContext.RemoveRange(data);
            await _deviceDbContextService.TempDbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Same key-based removal for staged task items.
        /// </summary>
        private async Task DeleteTempJobTaskItems(ICollection<TempTaskItemModel> data)
        {
            _deviceDbContextService.TempDbContext.RemoveRange(data);
            await _deviceDbContextService.TempDbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Same key-based removal for staged locations.
        /// </summary>
        private async Task DeleteTempJobLocations(ICollection<TempJobLocationModel> data)
        {
            _deviceDbContextService.TempDbContext.RemoveRange(data);
            await _deviceDbContextService.TempDbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Same key-based removal for staged contacts.
        /// </summary>
        private async Task DeleteTempJobContacts(ICollection<TempJobContactModel> data)
        {
            _deviceDbContextService.TempDbContext.RemoveRange(data);
            await _deviceDbContextService.TempDbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Same key-based removal for staged job attributes.
        /// </summary>
        private async Task DeleteTempJobAttributes(ICollection<TempJobAttributeModel> data)
        {
            _deviceDbContextService.TempDbContext.RemoveRange(data);
            await _deviceDbContextService.TempDbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Same key-based removal for staged task notes.
        /// </summary>
        private async Task DeleteTempTaskNotes(ICollection<TempNoteModel> data)
        {
            _deviceDbContextService.TempDbContext.RemoveRange(data);
            await _deviceDbContextService.TempDbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Same key-based removal for staged assets.
        /// </summary>
        private async Task DeleteTempAssets(ICollection<TempJobAssetModel> data)
        {
            _deviceDbContextService.TempDbContext.RemoveRange(data);
            await _deviceDbContextService.TempDbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Same key-based removal for staged asset attributes.
        /// </summary>
        private async Task DeleteTempAssetAttributes(ICollection<TempJobAssetAttributesModel> data)
        {
            _deviceDbContextService.TempDbContext.RemoveRange(data);
            await _deviceDbContextService.TempDbContext.SaveChangesAsync();
        }
        #endregion Temp Deletion

        /// <summary>
        /// Defers to the static AFileService settings so that staged JSON is read with the same
        /// options used by the file service; converters may be null.
        /// </summary>
        public JsonSerializerSettings GetSerializerSettings(JsonConverter[] converters = null)
        {
            return AFileService.GetSerializerSettings(converters);
        }

        #endregion Public

        #endregion Methods
    }
}
