/*
 * Writes job history events for job items, either by staging them on the shared device database
 * context or by handing them to a raw SQL helper. Every public method returns without writing when
 * no user is signed in, then builds a JobHistoryEvent from the task, the current user and the
 * device version. The context-based methods leave saving to the caller unless toCommit is set. The
 * raw SQL methods write at once and take their row Id from NextEventId, because they do not go
 * through the context.
 */
using AlviLin.DataDomain.Common.Models.Auditing;
using AlviLin.DataDomain.Common.Models.Enums;
using AlviLin.DataDomain.Common.Models.JobModels;
using AlviLin.DataDomain.DeviceDb;
using AlviLin.Device.Foundation;
using AlviLin.Device.Interfaces;
using AlviLin.Device.Interfaces.Logging;
using AlviLin.Device.Services;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace AlviLin.Device.Stores
{
    public class JobEventDataStore : IJobEventDataStore
    {
        private readonly INLogger _logger;
        private readonly IDeviceInfoService _deviceService;
        private readonly IAuthenticationService _authentication;
        private readonly IDeviceDbContextService _deviceDbContextService;
        private readonly DataStoreRawSqlHelper _rawSqlHelper;
        /// <summary>
        /// Static, so every instance of this store in the process draws Ids from one sequence.
        /// </summary>
        private static long _lastEventId;
        /// <summary>
        /// Returns the current tick count unless that is not greater than the last Id handed out,
        /// then last + 1. For example, with now 5000 and last 5000 it returns 5001. The
        /// compare-exchange loop retries on a concurrent update, so two threads never receive the
        /// same Id and Ids keep rising even when the clock stands still or moves back.
        /// </summary>
        private static long NextEventId()
        {
            var now = DateTime.Now.Ticks;
            while (true)
            {
                var last = Interlocked.Read(ref _lastEventId);
                var next = now > last ? now : last + 1;
                if (Interlocked.CompareExchange(ref _lastEventId, next, last) == last)
                    return next;
            }
        }
        public JobEventDataStore(IDeviceDbContextService deviceDbContextService, IAlviLinLoggingService logger, IDeviceInfoService deviceService, IAuthenticationService authentication)
        {
            _deviceDbContextService = deviceDbContextService;
            _logger = logger.GetLogger(GetType());
            // Hands this store's logger to the shared context service, replacing whatever logger
            // it held before.
            _deviceDbContextService.Logger = _logger;
            _deviceService = deviceService;
            _authentication = authentication;
            _rawSqlHelper = new DataStoreRawSqlHelper();
        }
        DeviceDataContext AppDb => _deviceDbContextService.DbContext;
        DataDomain.Common.Models.Identity.AlviLinUser CurrentUser => _authentication.CurrentUser;
        public async Task AddTaskHistory(JobItem task, TaskState state, bool toCommit = false)
        {
            // Without a signed-in user nothing is recorded and no error is raised.
            if (_authentication?.CurrentUser == null)
                return;

            try
            {
                // Stored text joins name and key, for example "Inspect||Key:A1".
                var evtData = task.Name + "||Key:" + task.TaskKey;


                // If the Id is missing or not a GUID, TryParse leaves Guid.Empty, and the event is
                // still written with that value.
                Guid.TryParse(_authentication.CurrentUser?.Id ?? "", out var UserId);
                Guid.TryParse(task.JobId?.ToString(), out var JobId);
                _deviceService.GetDeviceInfo();
                var evt = new JobHistoryEvent
                {
                    OfflineId = Guid.NewGuid(),
                    Data = evtData,
                    EventSource = MessageSource.Device,
                    EventType = HistoryEventType.TaskStateProcessed,
                    JobId = JobId,
                    JobItemId = task.Id,
                    Timestamp = task.ModifiedTime,
                    UserId = UserId,
                    JobTaskState = state,
                    VersionInfo = _deviceService.GetVersion() ?? ""
                };

                // Only staged on the context, and it stays pending until this call or a later
                // caller saves.
                await AppDb.JobHistory.AddAsync(evt);
                if (toCommit)
                    await AppDb.SaveChangesAsync();

            }
            catch (Exception e)
            {
                _logger.Error($"AddTaskHistory: {e}");
                if (toCommit)
                    SyncHelper.RevertChanges(AppDb);
            }
        }
        /// <summary>
        /// Same as AddTaskHistory but for free-form events: the caller supplies the data text, and
        /// neither item Id nor task state is set.
        /// </summary>
        public async Task AddEventHistory(JobItem task, HistoryEventType eventType, string data, bool toCommit = false)
        {
            if (_authentication?.CurrentUser == null)
                return;

            try
            {
                Guid.TryParse(_authentication.CurrentUser?.Id ?? "", out var UserId);
                // A null JobId interpolates to an empty string, which parses to Guid.Empty.
                Guid.TryParse($"{task.JobId}", out var JobId);
                _deviceService.GetDeviceInfo();
                var evt = new JobHistoryEvent
                {
                    OfflineId = Guid.NewGuid(),
                    Data = data,
                    EventSource = MessageSource.Device,
                    EventType = eventType,
                    JobId = JobId,
                    JobItemId = null,
                    Timestamp = task.ModifiedTime,
                    UserId = UserId,
                    VersionInfo = _deviceService.GetVersion() ?? ""
                };

                await AppDb.JobHistory.AddAsync(evt);
                if (toCommit)
                    await AppDb.SaveChangesAsync();

            }
            catch (Exception e)
            {
                _logger.Error($"AddEventHistory: {e}");
                if (toCommit)
                    SyncHelper.RevertChanges(AppDb);
            }
        }

        /// <summary>
        /// Writes immediately through the raw SQL helper, falling back to the shared context when
        /// none is given. Unlike the methods above, exceptions are not caught here and reach the
        /// caller.
        /// </summary>
        public async Task AddTaskHistoryRawSql(JobItem task, TaskState state, DeviceDataContext dbContext = null)
        {
            if (CurrentUser == null)
                return;

            if (dbContext == null)
                dbContext = AppDb;
            var evtData = task.Name + "||Key:" + task.TaskKey;

            Guid.TryParse(CurrentUser?.Id ?? "", out var UserId);
            Guid.TryParse(task.JobId?.ToString(), out var JobId);
            var evt = new JobHistoryEvent
            {
                Id = NextEventId(),
                OfflineId = Guid.NewGuid(),
                Data = evtData,
                EventSource = MessageSource.Device,
                EventType = HistoryEventType.TaskStateProcessed,
                JobId = JobId,
                JobItemId = task.Id,
                Timestamp = task.ModifiedTime,
                UserId = UserId,
                JobTaskState = state,
                VersionInfo = _deviceService.GetVersion() ?? ""
            };

            await _rawSqlHelper.AddEventHistory(evt, dbContext);
        }

        /// <summary>
        /// Raw SQL counterpart of AddEventHistory, with the same context fallback and uncaught
        /// exceptions.
        /// </summary>
        public async Task AddEventHistorySql(JobItem task, HistoryEventType eventType, string data, DeviceDataContext dbContext = null)
        {
            if (CurrentUser == null)
                return;

            if (dbContext == null)
                dbContext = AppDb;

            Guid.TryParse(CurrentUser?.Id ?? "", out var UserId);
            Guid.TryParse($"{task.JobId}", out var JobId);
            var evt = new JobHistoryEvent
            {
                Id = NextEventId(),
                OfflineId = Guid.NewGuid(),
                Data = data,
                EventSource = MessageSource.Device,
                EventType = eventType,
                JobId = JobId,
                JobItemId = null,
                Timestamp = task.ModifiedTime,
                UserId = UserId,
                VersionInfo = _deviceService.GetVersion() ?? ""
            };

            await _rawSqlHelper.AddEventHistory(evt, dbContext);
        }
    }
}
