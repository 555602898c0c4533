/*
 * Declares the device sync service: user sync, background and manual sync runs, pushing offline
 * changes, pulling configurations and job updates, handling user activity logs and finishing a
 * run. CurrentUser, Statistics and RetryCounter are settable state shared across these calls.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AlviLin.Device.Models;
using AlviLin.DataDomain.Common.Models;
using AlviLin.DataDomain.Common.Models.Spatial;
using AlviLin.DataDomain.Common.Models.Identity;
using AlviLin.DataDomain.DeviceDb.Models;
using System.Diagnostics;

namespace AlviLin.Device.Interfaces
{
    /// <summary>
    /// The ISyncService is responsible for syncoronizing data from the device
    /// to the Service API and keep it up to date.
    /// </summary>
    public interface ISyncService
    {
        Task SyncUsersAsync();

        void RemoveMessageListener();

        void StartMessageListener();

        void WorkOffline();

        void ResetHttpClient();
        void StartBackgroundSyncProcess(AlviLinUser currentUser = null);

        Task<bool> RequestJob(AlviLinUser user, GeoPoint location);

        bool GetRunStatus(bool? start = null);
        /// <summary>
        /// The (object, AlviLinUser) parameters have the sender-plus-argument shape of an
        /// EventHandler&lt;AlviLinUser&gt;, so the method can be subscribed to such an event.
        /// </summary>
        void DoSyncAfterLogin(object s, AlviLinUser user);
        Task<ICollection<UserActivityLog>> GetUserActivityLogs();

        Task<bool> RemoveUserActivityLogs(ICollection<UserActivityLog> logs);
        /// <summary>
        /// purgeFileOnly defaults to false.
        /// </summary>
        Task DeleteAllActivityLogs(bool purgeFileOnly = false);

        AlviLinUser CurrentUser { get; set; }
        Task PushOfflineChanges(bool manuallyTriggered = false);

        bool CheckJobUpdates(bool? turnOnUpdates = null);

        Task StartManualSync();
        Task<bool> PushChanges(bool manuallyTriggered);

        Task<bool> PullConfigurations(bool manuallyTriggered);
        Task<bool> PullJobUpdates(bool manuallyTriggered);

        /// <summary>
        /// Finalize receives the run's Stopwatch, an app uid, sent and received byte counts and
        /// whether the run completed.
        /// </summary>
        Task Finalize(Stopwatch mainTimer, int appUid, long sentBytes, long recBytes, bool isCompleted, bool manuallyTriggered = false);

        Dictionary<string, string> Statistics { get; set; }
        int RetryCounter { get; set; }

        /// <summary>
        /// These four accessors share names and return types with the ISyncDataStore methods for
        /// processed history, queues, notes and task items.
        /// </summary>
        Task<ICollection<Guid>> GetProcessedJobHistory();
        Task<ICollection<Guid>> GetProcessedQueues();
        Task<ICollection<TempOfflineModel>> GetProcessedNotes();
        Task<ICollection<TempOfflineModel>> GetProcessedTaskItems();
    }
}
