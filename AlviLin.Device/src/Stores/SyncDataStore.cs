/*
 * Pushes changes recorded on the device to the server through the API client, and records what was
 * sent in a second, temporary database so later runs can skip it. Sync queue rows (SyncSetting)
 * point at job items or notes. The push methods load each target with its related data and upload
 * any local image files first. They cache each returned URL in the temp store's offline-changes
 * table, send the batch, and on success mark the queue rows as processed. History events follow
 * the same push-then-record pattern. A cleanup path purges other users' old jobs from both
 * databases with raw SQL and deletes stale local images, and the class also offers basic
 * SyncSetting CRUD that posts an update message after each change.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AlviLin.DataDomain.Common.Models;
using AlviLin.DataDomain.Common.Models.Abstract;
using AlviLin.DataDomain.Common.Models.Auditing;
using AlviLin.DataDomain.Common.Models.Enums;
using AlviLin.DataDomain.Common.Models.Identity;
using AlviLin.DataDomain.Common.Models.JobModels;
using AlviLin.DataDomain.Common.Models.MediaTypes;
using AlviLin.DataDomain.DeviceDb;
using AlviLin.DataDomain.DeviceDb.Models;
using AlviLin.Device.Foundation;
using AlviLin.Device.Interfaces;
using AlviLin.Device.Interfaces.DataStores;
using AlviLin.Device.Interfaces.Logging;
using AlviLin.Device.Models;
using AlviLin.Device.Services;
using Microsoft.AspNetCore.Cryptography.KeyDerivation;
using Microsoft.EntityFrameworkCore;
using Xamarin.Forms;

namespace AlviLin.Device.Stores
{
    /// <summary>
    /// Serves both as the sync engine and as the generic store for SyncSetting rows. The two
    /// database contexts are taken once from the context service and shared by every method for the
    /// life of the instance.
    /// </summary>
    public class SyncDataStore:  ISyncDataStore, IDataStore<SyncSetting>
    {
        /// <summary>
        /// Main device database holding jobs, items, notes, assets and the sync queue. Almost every
        /// read here uses AsNoTracking, so changes made to loaded entities, such as replaced image
        /// URLs, are not saved back to it.
        /// </summary>
        protected readonly DeviceDataContext SyncDbContext;
        protected readonly IApiClientService ApiClientService;
        protected readonly INLogger Logger;
        protected readonly IFileUploadService FileUploader;
        protected readonly AFileService FileService;
        protected readonly IPlatformFilePath Platform;

        /// <summary>
        /// Read once from the authentication service when the store is built; it is not refreshed
        /// afterwards.
        /// </summary>
        public AlviLinUser CurrentUser { get; } 

        public SyncDataStore(IApiClientService apiClientService,
                             IDeviceDbContextService deviceDbContextService,
                             IPlatformFilePath platform,
                            AFileService fileService, 
                             IAlviLinLoggingService logger,
                             IFileUploadService fileUploader, 
                             IAuthenticationService authenticationService)
        {
            SyncDbContext = deviceDbContextService.DbContext;
            // The temp context is assigned here although its field is declared at the bottom of
            // the class.
            TempDbContext = deviceDbContextService.TempDbContext;
            ApiClientService = apiClientService;
            Logger = logger.GetLogger(GetType());
            FileUploader = fileUploader;
            CurrentUser = authenticationService.CurrentUser;
            FileService = fileService;
            Platform = platform;
            // The raw SQL helper is created directly rather than injected, and it is only used by
            // AddOrUpdateOfflineData.
            RawSqlHelper = new DataStoreRawSqlHelper();
        }

        /// <summary>
        /// Gets a list of all unprocessed queues
        /// </summary>
        /// <returns></returns>
        public async Task<ICollection<SyncSetting>> GetSyncQueue( string  userId)
        {
            // The processed ids come from the temp database, so the exclusion cannot be done in
            // the same query and is applied in memory after the main rows are loaded.
            var processedQueues = await GetProcessedQueues();

            // The user match is case-insensitive, and results are newest first. For example, with
            // queue rows A, B and C for the user and B already recorded in the temp Queues table,
            // the result is A and C in descending ModifiedTime order.
            return (await SyncDbContext.SyncSettings.AsNoTracking().Where(a => a.ModifiedBy.ToLower() == userId.ToLower()).OrderByDescending(a => a.ModifiedTime).ToListAsync())
                .Where(a => !processedQueues.Contains(a.Id)).ToList();
        }

        /// <summary>
        /// Gets all items from this table
        /// </summary>
        /// <returns></returns>
        public async Task<ICollection<Guid>> GetProcessedQueues()
        {
            // Every queue id ever marked processed, regardless of user; GetSyncQueue uses this
            // list to filter.
            return await TempDbContext.Queues.AsNoTracking().Select(a => a.Id).ToListAsync();
        }

        public async Task<ICollection<TempOfflineModel>> GetProcessedNotes()
        {
            // Offline-change rows of the note type, which cache the uploaded URL of a note
            // attachment keyed by the attachment id.
            return await TempDbContext.OfflineChanges.Where(a => a.Type == TempOfflineModel.Note).AsNoTracking().ToListAsync();
        }

        public async Task<ICollection<TempOfflineModel>> GetProcessedTaskItems()
        {
            // Offline-change rows of the task type, which cache the uploaded URL of a photo or
            // signature task item keyed by the task item id.
            return await TempDbContext.OfflineChanges.Where(a => a.Type == TempOfflineModel.Task).AsNoTracking().ToListAsync();
        }
        
        /// <summary>
        /// Update task changes
        /// </summary>
        /// <param name="modifiedTasksQ"></param>
        /// <param name="processed"></param>
        /// <returns></returns>
        public async Task<int> PushTaskChangesByBulk(ICollection<SyncSetting> modifiedTasksQ, ICollection<SyncSetting> processed)
        {
            // Times the whole push, including image uploads inside ProcessTask; the finally block
            // logs the elapsed time even when the push throws.
            var timer = Stopwatch.StartNew();
            
            var jobItems = new List<JobItem>();
            
            try
            {
                foreach (var setting in modifiedTasksQ)
                {
                    // Each queue row's Value holds a job item id as text; ProcessTask parses it as
                    // a Guid.
                    var itemId = setting.Value;

                    // The processed collection is supplied and kept by the caller, so an item
                    // already handled earlier in the run, even from another queue row, is loaded
                    // and sent only once. The row is added to processed even when the item is not
                    // found, so it is not tried again in this run.
                    if (!processed.Any(a => a.Value == itemId))
                    {
                        var item = await ProcessTask(itemId, setting.ModifiedBy);

                        if (item != null)
                        {
                            jobItems.Add(item);
                        }

                        processed.Add(setting);
                    }
                }

                // When no item could be loaded, nothing is sent and the queue rows are not marked
                // processed, so they stay in the queue.
                if (jobItems.Any())
                {
                    var result = await ApiClientService.UpdateJobTasksByBatch(jobItems);

                    if (result)
                    {
                        // Marks every row of the incoming queue as processed, including rows
                        // skipped above as duplicates. A false result from the server leaves them
                        // all pending.
                        await AddProcessedQueues(modifiedTasksQ);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error($@"{nameof(PushTaskChangesByBulk)} Failed :
 {e}");
                // Any failure, including a failed image upload thrown from ProcessTask, discards
                // tracked changes on the main context and is rethrown, so no queue row of this
                // batch is marked processed.
                SyncHelper.RevertChanges(SyncDbContext);
                throw;
            }
            finally
            {
                timer.Stop();
                
                Logger.Debug($@"{nameof(PushTaskChangesByBulk)} Timing :
 {timer.Elapsed.TotalSeconds} secs for {jobItems.Count} jobs");
            }

            // Returns the number of distinct jobs touched rather than items. For example, three
            // items spread over two jobs returns 2. The count is returned even when the server
            // call reported failure.
            return jobItems.Select(a => a.JobId).Distinct().Count();
        }

        /// <summary>
        /// Writes one processed marker per queue row, reusing the row's Id so GetSyncQueue can
        /// filter it out. Errors are logged and the temp context's pending changes are reverted,
        /// but nothing is rethrown, so callers cannot tell the markers were not saved.
        /// </summary>
        public async Task AddProcessedQueues(ICollection<SyncSetting> queues)
        {
            try
            {
                foreach (var setting in queues)
                {
                    await TempDbContext.Queues.AddAsync(new TempQueueModel
                    {
                        Id = setting.Id,
                        ModifiedTime = setting.ModifiedTime,
                        ModifiedBy = setting.ModifiedBy,
                        State = AbstractTempModel.Processed
                    });
                }

                await TempDbContext.SaveChangesAsync();
            }
            catch (Exception e)
            {
                Logger.Error($@"{nameof(AddProcessedQueues)}(ICollection<{nameof(SyncSetting)}> queues) Failed :
 {e}");
                SyncHelper.RevertChanges(TempDbContext);
            }
        }
        
        /// <summary>
        /// Builds the full job item graph the server update needs: GPS, task items, uploaded image
        /// URLs, notes, asset, job and, for ad hoc tasks, the task set. Query filters are ignored
        /// so deleted items are still found and sent with their deleted state. Returns null when no
        /// item has the id.
        /// </summary>
        private async Task<JobItem> ProcessTask(string itemId, string modifiedBy)
        {
            var item = await SyncDbContext.JobItems
                .IgnoreQueryFilters()// ignore this filter for db dev purposes
                .AsNoTracking()
                .Include(a=>a.GPS)
                .FirstOrDefaultAsync(a => a.Id == Guid.Parse(itemId));

            if (item != null)
            {
                // Control types are included because the image check below matches on the control
                // type name.
                item.TaskItems = await SyncDbContext.JobTaskItems.AsNoTracking()
                    .Include(a=>a.DisplayedControlType)
                    .Include(a => a.ValidValueList)
                    .Where(a => a.JobItemId.Equals(item.Id)).ToListAsync();
                
                if (!item.IsDeleted)
                {
                    // Images are only uploaded for completed tasks (Passed or Failed, or as the task
                    // view completes them: completed, with warnings, with errors), and never for
                    // deleted items.
                    if (item is JobTask completedTask && (completedTask.State == TaskState.Passed || completedTask.State == TaskState.Failed
                        || completedTask.State == TaskState.TaskCompleted || completedTask.State == TaskState.TaskWarning || completedTask.State == TaskState.TaskError))
                    {
                        // Only photo-capture and signature-box task items can hold a local image
                        // file path.
                        var taskWithImages = item.TaskItems.Where(a => a.DisplayedControlType != null)
                            .Where(a => a.DisplayedControlType.Name.Equals("PHOTOCAPTURE",
                                            StringComparison.OrdinalIgnoreCase) ||
                                        a.DisplayedControlType.Name.Equals("SIGNATUREBOX",
                                            StringComparison.OrdinalIgnoreCase)).ToList();

                        if (taskWithImages.Any())
                        {
                            foreach (var ti in taskWithImages)
                            {
                                // Skips items with no image, items whose value is already a remote
                                // URL, and the default placeholder photo.
                                if (string.IsNullOrEmpty(ti.Value) || ti.Value.StartsWith("http", StringComparison.OrdinalIgnoreCase)||
                                    ti.Value.Equals(JobTaskItemModel.DefaultPhoto, StringComparison.OrdinalIgnoreCase))
                                {
                                    continue;
                                }

                                // A cached upload for this task item may exist from an earlier run
                                // whose batch failed after the upload succeeded.
                                var tempTaskItemExist = await TempDbContext.OfflineChanges.AsNoTracking()
                                    .FirstOrDefaultAsync(a =>
                                        a.Id == ti.Id && a.Type == TempOfflineModel.Task);

                                // The cache is used only when it is at least as new as the task
                                // item. For example, a cache entry from 10:05 for an item changed
                                // at 10:00 supplies its URL and skips the upload, while an item
                                // changed at 10:10 is uploaded again from its current local value.
                                if (tempTaskItemExist != null && tempTaskItemExist.ModifiedTime>= ti.ModifiedTime)
                                {
                                    ti.Value = tempTaskItemExist.Data;
                                    // If the cached data is not a URL, the code falls through and
                                    // uploads whatever the cached data holds.
                                    if ((ti.Value ?? "").StartsWith("http", StringComparison.OrdinalIgnoreCase))
                                    {
                                        continue;
                                    }
                                }
                                
                                // The job id and item id are passed as text to the uploader along
                                // with the local file value.
                                var uploadPath = await FileUploader.UploadImage(ti.Value, $"{item.JobId}",
                                    $"{item.Id}");

                                // An upload counts as successful only when the returned path
                                // starts with http. Anything else throws, which aborts the whole
                                // bulk push and leaves its queue rows pending.
                                if (!string.IsNullOrEmpty(uploadPath) &&
                                    uploadPath.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                                {
                                    // The task item takes its parent item's modification time, and
                                    // the cache entry below records that same time.
                                    ti.ModifiedTime = item.ModifiedTime;
                                    ti.Value = uploadPath;

                                    var offlineTaskItem = new TempOfflineModel
                                    {
                                        Id = ti.Id,
                                        Data = uploadPath,
                                        ModifiedTime = ti.ModifiedTime,
                                        ModifiedBy = ti.ModifiedBy,
                                        ParentId = item.Id,
                                        JobId = item.JobId,
                                        Type = TempOfflineModel.Task,
                                        State = AbstractTempModel.Processed
                                    };
                                    
                                    // Caches the URL right away, in its own transaction, so that a
                                    // later failure in this batch does not force the image to be
                                    // uploaded again.
                                    await AddOrUpdateOfflineData(offlineTaskItem);
                                }
                                else
                                {
                                    throw new Exception($"Photo upload failed for item {item.JobId}-{item.TaskKey}-{ti.TaskItemKey}");
                                }
                            }
                        }
                    }
                }

                // Notes are loaded for every item, including deleted ones and items whose images
                // were skipped.
                item.Notes = await SyncDbContext.JobTaskNotes.AsNoTracking()
                    .Include(a => a.Attachments)
                    .Where(a => a.JobItemId.Equals(item.Id)).ToListAsync();

                if (item.AssetId != null)
                {
                    item.Asset = await SyncDbContext.Assets.AsNoTracking().Include(a => a.AssetType).Include(a=>a.Attributes).FirstOrDefaultAsync(a => a.Id.Equals(item.AssetId));
                }

                //Gets the job where this job item/task is assigned to.
                var job = await SyncDbContext.Jobs.AsNoTracking().Include(a => a.AssignedUser).Include(a => a.CurrentStatus).Include(a=>a.JobAttributes).FirstOrDefaultAsync(a => a.Id.Equals(item.JobId));

                item.Job = job;
                // JobId is overwritten from the loaded job, so an item whose job is not found is
                // sent with a null JobId and Job.
                item.JobId = job?.Id;
                
                // An ad hoc task is sent with its task set attached. The task set is loaded
                // ignoring query filters, given its own asset, and linked to the same job as the
                // item.
                if (item.IsAdHoc)
                {
                    if (item is JobTask updatedTask &&
                        updatedTask.JobTaskSetId != null)
                    {
                        var taskSet = await SyncDbContext.JobTaskSets.Include(a=>a.GPS).IgnoreQueryFilters().AsNoTracking()
                            .FirstOrDefaultAsync(a => a.Id == updatedTask.JobTaskSetId);

                        if (taskSet != null)
                        {
                            if (taskSet.AssetId != null)
                                taskSet.Asset = await SyncDbContext.Assets.AsNoTracking().Include(a => a.AssetType).Include(a=>a.Attributes)
                                    .FirstOrDefaultAsync(a => a.Id.Equals(taskSet.AssetId));

                            taskSet.Job = job;
                            taskSet.JobId = job?.Id;

                            updatedTask.JobTaskSet = taskSet;
                        }
                    }
                }
            }

            return item;
        }
        
        /// <summary>
        /// Sends notes with their first image attachment uploaded. Queue rows are not checked
        /// against the processed collection here, so a note listed twice is loaded and sent twice.
        /// </summary>
        public async Task PushTaskAttachments(ICollection<SyncSetting> notesQ, ICollection<SyncSetting> processed)
        {
            try
            {
                var notesToBeUpdated = new List<JobTaskNote>();
                
                foreach (var item in notesQ)
                {
                    // Value is split on "##" with empty segments dropped. The third part is the
                    // note id, and the first two are passed to the uploader. A value with fewer
                    // than three non-empty parts throws, which is logged and rethrown below.
                    var parameters = item.Value.Split(new string[] {"##"}, StringSplitOptions.RemoveEmptyEntries);

                    // Query filters are ignored so deleted notes are still sent and their deletion
                    // reaches the server.
                    var note = await SyncDbContext.JobTaskNotes.AsNoTracking()
                        .Include(a => a.Attachments)
                        .IgnoreQueryFilters()
                        .FirstOrDefaultAsync(a => a.Id == Guid.Parse(parameters[2]));

                    if (note != null)
                    {
                        var dirty = false;
                        
                        // Only the first attachment of a note is checked or uploaded; any others
                        // are sent as they are.
                        if (!note.IsDeleted && note.Attachments.Any())
                        {
                            var model = note.Attachments.First();

                            // Only image attachments whose Url is a local path, not already an
                            // http URL, need uploading.
                            if (model is DataDomain.Common.Models.MediaTypes.Image


                                       && !string.IsNullOrWhiteSpace(model.Url) 
                                       && !model.Url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                            {
                                var tempNoteItemExist = await TempDbContext.OfflineChanges.AsNoTracking()
                                    .FirstOrDefaultAsync(a =>
                                        a.Id == model.Id && a.Type == TempOfflineModel.Note);

                                // A cached entry at least as new as the note replaces the Url with
                                // the cached data as-is, and the upload is skipped. Unlike the
                                // task path, the cached data is not checked for http here.
                                if (tempNoteItemExist != null && tempNoteItemExist.ModifiedTime>= note.ModifiedTime)
                                {
                                    model.Url = tempNoteItemExist.Data;
                                    dirty = true;
                                }
                                
                                if (!dirty)
                                {
                                    var uploadPath = await FileUploader.UploadImage(model.Url, parameters[0],
                                            parameters[1]);

                                    // Here any non-blank returned path counts as success, unlike
                                    // the task path, which also requires an http prefix.
                                    if (!string.IsNullOrWhiteSpace(uploadPath))
                                    {
                                        model.ModifiedTime = note.ModifiedTime;
                                        model.Url = uploadPath;

                                        var offlineTaskItem = new TempOfflineModel
                                        {
                                            Id = model.Id,
                                            Data = uploadPath,
                                            ModifiedTime = note.ModifiedTime,
                                            ModifiedBy = note.ModifiedBy,
                                            ParentId = note.Id,
                                            JobItemId = note.JobItemId,
                                            Type = TempOfflineModel.Note,
                                            State = AbstractTempModel.Processed
                                        };
                                        
                                        // Caches the uploaded URL under the attachment id with the
                                        // note type, so a retry reuses it.
                                        await AddOrUpdateOfflineData(offlineTaskItem);
                                    }
                                    else
                                    {
                                        // Throwing aborts the batch; the catch reverts the main
                                        // context and rethrows, so no row in notesQ is marked
                                        // processed.
                                        throw new Exception($"Image upload failed for note ({note.Text})");
                                    }
                                }
                            }
                        }

                        // Every found note is sent, including deleted notes and notes without an
                        // image attachment; queue rows whose note is not found are dropped from
                        // the request.
                        notesToBeUpdated.Add(note);
                    }
                }

                if (notesToBeUpdated.Any())
                {
                    var result = await ApiClientService.UpdateJobAttachments(notesToBeUpdated);

                    if (result)
                    {
                        // On success, all rows of notesQ are marked processed, including those
                        // whose note was not found.
                        await AddProcessedQueues(notesQ);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error($@"{nameof(PushTaskAttachments)}(NOTES) Failed :
 {e}");
                SyncHelper.RevertChanges(SyncDbContext);
                throw;
            }
        }

        /// <summary>
        /// Inserts or updates one offline-change row by raw SQL inside its own temp-database
        /// transaction. The existing row is matched by Id only, so a task item and an attachment
        /// with the same id would share one row. Failures roll back and are rethrown to the upload
        /// path.
        /// </summary>
        private async Task AddOrUpdateOfflineData(TempOfflineModel data)
        {
            try
            {
                await TempDbContext.Database.BeginTransactionAsync();
                
                var tempItemExist = await TempDbContext.OfflineChanges.AsNoTracking().FirstOrDefaultAsync(j => j.Id == data.Id);

                if (tempItemExist == null)
                {
                    await RawSqlHelper.AddOfflineDataRawSql(data, TempDbContext);
                }
                else
                {
                    await RawSqlHelper.UpdateOfflineDataRawSql(data, TempDbContext);
                }
                
                TempDbContext.Database.CommitTransaction();
            }
            catch
            {
                TempDbContext.Database.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Get all the job history that is not yet pushed to the server
        /// </summary>
        /// <returns></returns>
        public async Task<ICollection<JobHistoryEvent>> GetJobHistory()
        {
            // History events whose OfflineId already appears in the temp History table have been
            // pushed before and are excluded.
            var processedIds = await TempDbContext.History.AsNoTracking().Select(a => a.Id).ToListAsync();
            
            return await SyncDbContext.JobHistory.AsNoTracking()
                .Where(a => !processedIds.Contains(a.OfflineId.Value)).ToListAsync();
        }

        public async Task<ICollection<Guid>> GetProcessedJobHistory()
        {
            // Ids of every history event recorded as pushed.
            return await TempDbContext.History.AsNoTracking().Select(a => a.Id).ToListAsync();
        }

        public async Task PushHistoryEvents(ICollection<JobHistoryEvent> events)
        {
            try
            {
                // An empty list makes no server call and records nothing.
                if (events.Any())
                {
                    var result = await ApiClientService.PushJobEvents(events);

                    if (result)
                    {
                        foreach (var historyEvent in events)
                        {
                            // Only events that carry an OfflineId can be recorded, so events
                            // without one are never marked pushed.
                            if (historyEvent.OfflineId != null)
                            {
                                await TempDbContext.History.AddAsync(new TempHistoryModel
                                {
                                    Id = historyEvent.OfflineId.Value,
                                    ModifiedTime = historyEvent.Timestamp,
                                    ModifiedBy = $"{historyEvent.UserId}",
                                    State = AbstractTempModel.Processed
                                });
                            }
                        }
                        
                        // Errors here, including a failed save of the markers, are logged and
                        // swallowed after reverting the temp context, so a failed save lets the
                        // events be sent again on the next run.
                        await TempDbContext.SaveChangesAsync();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error($@"{nameof(PushHistoryEvents)} Failed:
 {e}");
                SyncHelper.RevertChanges(TempDbContext);
            }
        }
        
        /// <summary>
        /// Returns the server's result, or false for an empty list or any exception; nothing is
        /// recorded locally as pushed.
        /// </summary>
        public async Task<bool> PushUserActivityLogs(ICollection<UserActivityLog> userActivities)
        {
            try
            {
                if (userActivities.Any())
                {
                    return await ApiClientService.PushUserActivities(userActivities);
                }
            }
            catch (Exception e)
            {
                Logger.Error($@"{nameof(PushUserActivityLogs)} Failed:
 {e}");
            }

            return false;
        }
        
        /// <summary>
        /// Frees device storage by purging jobs that now belong to other users and have not changed
        /// within the given number of days. It also deletes local image files that no pending
        /// upload refers to. Returns how many jobs were chosen for purging.
        /// </summary>
        public async Task<int> PushInactiveJobs(AlviLinUser user, int lastNumberOfDays)
        {
            // Control types are cached process-wide on first use and reused by later calls.
            if (CacheManager.ControlTypes.Count == 0)
            {
                CacheManager.ControlTypes = await SyncDbContext.ControlTypes.AsNoTracking().ToListAsync();
            }

            // Ids of the photo and signature control types, used to find task items that still
            // hold local image paths.
            var photoControls = CacheManager.ControlTypes
                .Where(a => a.Name.Equals("PHOTOCAPTURE", StringComparison.OrdinalIgnoreCase) ||
                            a.Name.Equals("SIGNATUREBOX", StringComparison.OrdinalIgnoreCase))
                .Select(a => a.Id).ToList();

            // A job staged for the user (newly assigned to them) is not someone else's any more.
            var stagedForUser = await TempDbContext.Jobs.AsNoTracking().Where(a => a.Owner == user.Id).Select(a => a.Id).ToListAsync();
            // A job is treated as someone else's only if it is assigned to another user and is not
            // staged for this user in the temp database.
            var listOfJobsAssignedToSomeOneElse = await SyncDbContext.Jobs.AsNoTracking()
                .Where(a => a.AssignedUserId != user.Id && !stagedForUser.Contains(a.Id)).ToListAsync();
            
            var oldJobsToDelete = new List<Guid>();

            // File cleanup runs only inside this branch, so when no job belongs to another user no
            // image files are deleted either.
            if (listOfJobsAssignedToSomeOneElse.Any())
            {
                // The threshold is the end of the day lastNumberOfDays days ago in local time,
                // converted to UTC. For example, with 7 it becomes 23:59:59 local time seven days
                // back; with 0 it becomes the end of today.
                var thresholdDate = DateTime.Now.AddDays(-lastNumberOfDays);
                
                thresholdDate = new DateTime(thresholdDate.Year, thresholdDate.Month, thresholdDate.Day,23,59,59).ToUniversalTime();

                foreach (var job in listOfJobsAssignedToSomeOneElse)
                {
                    //finished ones & history
                    if (job.ModifiedTime <= thresholdDate)
                    {
                        oldJobsToDelete.Add(job.Id);
                    }
                }

                //Assume that if the notes is saved as file location then it should be either uploaded or removed
                var notesImages =  await SyncDbContext.Attachments.AsNoTracking().Where(a => !string.IsNullOrEmpty(a.Url) &&
                    !a.Url.ToLower().StartsWith("http")).ToListAsync();

                //Assume that if the job item attribute have images as local file it should be uploaded before first
                var tasksItemImages = await SyncDbContext.JobTaskItems.AsNoTracking().Where(a => photoControls.Contains(a.DisplayedControlTypeId.Value) && 
                        !string.IsNullOrEmpty(a.Value) &&
                        !a.Value.ToLower().StartsWith("http")).ToListAsync();

                var localFilesTobeRemoved = new List<string>();
                
                // A file in the download folder is kept if any pending task item value or note
                // attachment Url names it exactly, ignoring case; every other file becomes a
                // deletion candidate.
                var files = FileService.GetImageFiles(Platform.GetDownloadFolderPath());
                
                if (files != null && files.Any())
                {
                    foreach (var file in files)
                    {
                        try
                        {
                            if (tasksItemImages.Any(a => (a.Value ?? "").Equals(file, StringComparison.OrdinalIgnoreCase)))
                            {
                                continue;
                            }

                            if (notesImages.Any(a => (a.Url ?? "").Equals(file, StringComparison.OrdinalIgnoreCase)))
                            {
                                continue;
                            }

                            localFilesTobeRemoved.Add(file);
                        }
                        catch (Exception e)
                        {
                            Logger.Error($@"Job Task Images/Attachments {e}");
                        }
                    }
                }
                
                // Signature files are kept only when a pending task item refers to them; note
                // attachments are not checked for this folder.
                var signatures = FileService.GetImageFiles(Platform.GetSignatureFolder());
                
                if (signatures != null && signatures.Any())
                {
                    foreach (var file in signatures)
                    {
                        try
                        {
                            if (tasksItemImages.Any(a => (a.Value ?? "").Equals(file, StringComparison.OrdinalIgnoreCase)))
                            {
                                continue;
                            }

                            localFilesTobeRemoved.Add(file);
                        }
                        catch (Exception e)
                        {
                            Logger.Error($@"Signatures : {e}");
                        }
                    }
                }

                // A candidate is deleted only when its last access time is at or before the
                // threshold. A failure on one file is logged and does not stop the others.
                if (localFilesTobeRemoved.Any())
                {
                    foreach (var fileName in localFilesTobeRemoved)
                    {
                        try
                        {
                            var localFile = FileService.GetFileInfo(fileName);

                            if (localFile != null && localFile.LastAccessTimeUtc <= thresholdDate)
                            {
                                Logger.Debug($"{fileName} : {localFile.LastAccessTimeUtc} vs {thresholdDate}");

                                FileService.DeleteFile(fileName);
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Error($@"Read File Failed {fileName} :
 {e}");
                        }
                    }
                }

            }
            
            // Purge errors are logged and rethrown, though PurgeJobs catches its own transaction
            // failures.
            if (oldJobsToDelete.Any())
            {
                try
                {
                    await PurgeJobs(oldJobsToDelete, user);
                }
                catch (Exception e)
                {
                    Logger.Error($@"{nameof(PurgeJobs)} {lastNumberOfDays} Failed:
 {e}");
                    throw;
                }
            }
            
            // Returns the number of jobs chosen for purging, whether or not their rows were
            // actually deleted.
            return oldJobsToDelete.Count;
        }

        /// <summary>
        /// Deletes the given jobs and everything under them from both databases with raw SQL, with
        /// child rows removed before their parents. Each database gets its own transaction. A
        /// failure rolls that transaction back without rethrowing, so one database can be purged
        /// while the other is not.
        /// </summary>
        private async Task PurgeJobs(List<Guid> jobIdsToPurge, AlviLinUser user)
        {
            // Top-level assets of the purged jobs, found even if filtered out normally; their
            // direct children are loaded next, but deeper levels are not.
            var allAssets = await SyncDbContext.Assets.AsNoTracking().IgnoreQueryFilters().Where(a => 
                    a.JobId != null &&
                    jobIdsToPurge.Contains(a.JobId.Value) &&
                    a.ParentAssetId == null)
                .ToListAsync();

            var allAssetsParentIds = allAssets.Select(a => a.Id).ToList();

            var allChildAssets = await SyncDbContext.Assets.AsNoTracking().IgnoreQueryFilters().Where(a => 
                    a.ParentAssetId != null &&
                    allAssetsParentIds.Contains(a.ParentAssetId.Value)).ToListAsync();

            var allAssetsToDelete = new List<Asset>();
            allAssetsToDelete.AddRange(allAssets);
            allAssetsToDelete.AddRange(allChildAssets);

            //Note : Purge tasks
            var allTaskIds = await SyncDbContext.JobItems.AsNoTracking()
                .Where(a => jobIdsToPurge.Contains(a.JobId.Value)).Select(a => a.Id).ToListAsync();

            var allNoteIds = await SyncDbContext.JobTaskNotes.AsNoTracking()
                .Where(a => allTaskIds.Contains(a.JobItemId.Value)).Select(a => a.Id).ToListAsync();

            try
            {
                // The jobs the user keeps are the union of jobs assigned to them in the main
                // database and jobs staged for them in the temp database.
                var allJobsIds = await SyncDbContext.Jobs.AsNoTracking().Where(a => a.AssignedUserId == user.Id)
                    .Select(a => a.Id).ToListAsync();

                var alJobsIds = await TempDbContext.Jobs.AsNoTracking().Where(a => a.Owner == user.Id)
                    .Select(a => a.Id).ToListAsync();

                alJobsIds.AddRange(allJobsIds);
                alJobsIds = alJobsIds.Distinct().ToList();
                
                var allAssetsIds = allAssetsToDelete.Select(a => a.Id).ToList();
                // Temp assets of jobs that are not the user's are added to the delete set.
                var tempAssetsIds = await TempDbContext.Assets.AsNoTracking().Where(a => !alJobsIds.Contains(a.JobId.Value)).Select(a => a.Id).ToListAsync();
                allAssetsIds.AddRange(tempAssetsIds);
                allAssetsIds = allAssetsIds.Distinct().ToList();
    
                // Same rule for temp job items, together with every main-store item of the purged
                // jobs.
                var tempTaskIds = await TempDbContext.JobItems.AsNoTracking()
                    .Where(a => !alJobsIds.Contains(a.JobId.Value)).Select(a => a.Id).ToListAsync();

                tempTaskIds.AddRange(allTaskIds);
                
                tempTaskIds = tempTaskIds.Distinct().ToList();

                var tempNotesIds = await TempDbContext.JobTaskNotes.AsNoTracking().Where(a =>
                    tempTaskIds.Contains(a.JobItemId.Value)).Select(a => a.Id).ToListAsync();

                tempNotesIds.AddRange(allNoteIds);
                tempNotesIds = tempNotesIds.Distinct().ToList();

                // All ids are gathered before the transaction starts, so the transaction only
                // contains deletes.
                await TempDbContext.Database.BeginTransactionAsync();

                // Attributes are deleted before their asset.
                foreach (var assetIds in allAssetsIds.Distinct())
                {
                    //AssetAttribute
                    await TempDbContext.Database.ExecuteSqlCommandAsync(
                        @"DELETE FROM AssetAttributes Where AssetId = {0};",
                        assetIds);

                    await TempDbContext.Database.ExecuteSqlCommandAsync(
                        @"DELETE FROM Assets Where Id = {0};",
                        assetIds);
                }

                // Temp notes are removed by id, including the main-database note ids of the purged
                // items.
                foreach (var tempNotesId in tempNotesIds)
                {
                    await TempDbContext.Database.ExecuteSqlCommandAsync(
                        @"DELETE FROM JobTaskNotes Where Id = {0};",
                        tempNotesId);
                }

                // Each item's task items are deleted before the item itself.
                foreach (var tempTaskId in tempTaskIds)
                {
                    await TempDbContext.Database.ExecuteSqlCommandAsync(
                        @"DELETE FROM JobTaskItems Where JobItemId = {0};",
                        tempTaskId);

                    await TempDbContext.Database.ExecuteSqlCommandAsync(
                        @"DELETE FROM JobItems Where Id = {0};",
                        tempTaskId);
                }

                // Job child tables in the temp database use different table names from the main
                // database below.
                foreach (var jobId in jobIdsToPurge)
                {
                    await TempDbContext.Database.ExecuteSqlCommandAsync(
                        @"DELETE FROM JobsAttributes Where JobId = {0};",
                        jobId);

                    await TempDbContext.Database.ExecuteSqlCommandAsync(
                        @"DELETE FROM JobLocations Where JobId = {0};",
                        jobId);

                    await TempDbContext.Database.ExecuteSqlCommandAsync(
                        @"DELETE FROM JobContacts Where JobId = {0};",
                        jobId);

                    await TempDbContext.Database.ExecuteSqlCommandAsync(
                        @"DELETE FROM Jobs Where Id = {0};",
                        jobId);
                }

                TempDbContext.Database.CommitTransaction();
            }
            catch
            {
                // A temp purge failure is rolled back silently, and the main database purge below
                // still runs.
                TempDbContext.Database.RollbackTransaction();
            }
            
            try
            {
                // Main database deletes follow the same child-before-parent order, and attachments
                // are removed before their notes.
                await SyncDbContext.Database.BeginTransactionAsync();

                foreach (var asset in allAssetsToDelete)
                {
                    //AssetAttribute
                    await SyncDbContext.Database.ExecuteSqlCommandAsync(
                        @"DELETE FROM AssetAttributes Where AssetId = {0};",
                        asset.Id);

                    await SyncDbContext.Database.ExecuteSqlCommandAsync(
                        @"DELETE FROM Assets Where Id = {0};",
                        asset.Id);
                }

                foreach (var noteId in allNoteIds)
                {
                    await SyncDbContext.Database.ExecuteSqlCommandAsync(
                        @"DELETE FROM Attachments Where JobTaskNoteId = {0};",
                        noteId);

                    await SyncDbContext.Database.ExecuteSqlCommandAsync(
                        @"DELETE FROM JobTaskNotes Where Id = {0};",
                        noteId);
                }

                foreach (var ji in allTaskIds)
                {
                    await SyncDbContext.Database.ExecuteSqlCommandAsync(
                        @"DELETE FROM JobTaskItems Where JobItemId = {0};",
                        ji);

                    await SyncDbContext.Database.ExecuteSqlCommandAsync(
                        @"DELETE FROM JobItems Where Id = {0};",
                        ji);
                }
                
                // Attributes, location and contact rows of each job are removed before the job
                // row.
                foreach (var jobId in jobIdsToPurge)
                {
                    await SyncDbContext.Database.ExecuteSqlCommandAsync(
                        @"DELETE FROM JobAttributes Where JobId = {0};",
                        jobId);

                    await SyncDbContext.Database.ExecuteSqlCommandAsync(
                        @"DELETE FROM Location Where JobId = {0};",
                        jobId);

                    await SyncDbContext.Database.ExecuteSqlCommandAsync(
                        @"DELETE FROM Contact Where JobId = {0};",
                        jobId);

                    await SyncDbContext.Database.ExecuteSqlCommandAsync(
                        @"DELETE FROM Jobs Where Id = {0};",
                        jobId);
                }
                
                SyncDbContext.Database.CommitTransaction();
            }
            catch
            {
                // Rolled back without logging or rethrowing, so the caller gets no signal that the
                // main purge failed.
                SyncDbContext.Database.RollbackTransaction();
            }
        }

        public async Task<bool> AddItemAsync(SyncSetting setting)
        {
            // Returns true when at least one row was saved; the update message is posted even when
            // nothing was written.
            await SyncDbContext.SyncSettings.AddAsync(setting);
            var count = await SyncDbContext.SaveChangesAsync();

            ShowHasUpdates();

            return count > 0;
        }

        private void ShowHasUpdates()
        {
            // Posts through the Xamarin.Forms MessagingCenter with the sender typed as Object, so
            // subscribers must use the <object, bool> signature and the "ShowUpdateMessage" name
            // to receive it.
            MessagingCenter.Send<Object, bool>(this, "ShowUpdateMessage", true);
        }

        public async Task<bool> UpdateItemAsync(SyncSetting setting)
        {
            // Update marks the whole entity as modified, so every column is written from the
            // supplied object.
            SyncDbContext.SyncSettings.Update(setting);
            var count = await SyncDbContext.SaveChangesAsync();

            ShowHasUpdates();

            return count > 0;
        }

        public async Task<bool> DeleteItemAsync(SyncSetting setting)
        {
            // Loads a tracked copy by Id so it can be removed; when no row matches, it returns
            // false and posts no update message.
            var oldItem = await SyncDbContext.SyncSettings.FirstOrDefaultAsync(a => a.Id == setting.Id);
            if (oldItem != null)
            {
                SyncDbContext.Remove(oldItem);

                await SyncDbContext.SaveChangesAsync();

                ShowHasUpdates();

                return true;
            }

            return false;
        }

        public async Task<SyncSetting> GetItemAsync(string id)
        {
            // Guid.Parse throws FormatException when the id text is not a valid GUID.
            return await SyncDbContext.SyncSettings.AsNoTracking().FirstOrDefaultAsync(a => a.Id == Guid.Parse(id));
        }

        public async Task<IEnumerable<SyncSetting>> GetItemsAsync(bool forceRefresh = false)
        {
            // Always reads every sync row from the database; there is no cache to bypass.
            return await SyncDbContext.SyncSettings.AsNoTracking().ToListAsync();
        }

        public void ResetHttpClient()
        {
            // Delegates directly to the API client so its HTTP client can be rebuilt.
            ApiClientService.ResetHttpClient();
        }

        /// <summary>
        /// Temporary database holding processed-queue and history markers, cached upload URLs and
        /// jobs, items and assets staged for a user; it is assigned in the constructor.
        /// </summary>
        protected readonly TempAlviLinDatabase TempDbContext;
        /// <summary>
        /// Runs the raw SQL insert and update for offline-change rows inside
        /// AddOrUpdateOfflineData's transaction.
        /// </summary>
        protected readonly DataStoreRawSqlHelper RawSqlHelper;
    }
}
