using AlviLin.DataDomain.Common.Models;
using AlviLin.DataDomain.Common.Models.Auditing;
using AlviLin.DataDomain.Common.Models.Identity;
using AlviLin.DataDomain.DeviceDb.Models;
using AlviLin.Device.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AlviLin.Device.Interfaces.DataStores
{
    /// <summary>
    /// Specifies data access and business rules regarding the synoronization process of remote data and the 
    /// device domain model.  Is of the essense to navigating offline periods for the device
    /// both preventing device storage space expansion and ensuring the device can continue working.
    /// </summary>
    public interface ISyncDataStore : IDataStore<SyncSetting>
    {
        /// <summary>
        /// Obtains the current queue of information from the device currently
        /// waiting to be pushed to the remote service.
        /// </summary>
        /// <param name="userId"></param>
        Task<ICollection<SyncSetting>> GetSyncQueue(string userId);

        /// <summary>
        /// Pushes history events to the backend
        /// </summary>
        /// <param name="events"></param>
        Task PushHistoryEvents(ICollection<JobHistoryEvent> events);

        /// <summary>
        /// Retrieves tasks histories on device and converts them to events for processing
        /// </summary>
        Task<ICollection<JobHistoryEvent>> GetJobHistory();

        /// <summary>
        /// Retrieves a list of all processed JobHistoryEvents on the device
        /// </summary>
        Task<ICollection<Guid>> GetProcessedJobHistory();

        /// <summary>
        /// Highly optimised version to send bulk task changes to the API
        /// to minimise call chatter while online.
        /// </summary>
        /// <param name="modifiedTasksQ"></param>
        /// <param name="processed"></param>
        Task<int> PushTaskChangesByBulk(ICollection<SyncSetting> modifiedTasksQ, ICollection<SyncSetting> processed);
        /// <summary>
        /// Entries that are handled go into processed, so the caller can remove them from the queue
        /// afterwards.
        /// </summary>
        Task PushTaskAttachments(ICollection<SyncSetting> notes, ICollection<SyncSetting> processed);

        #region Activity log and inactive job pushes

        /// <summary>
        /// Returns a bool for whether the activity logs were pushed.
        /// </summary>
        Task<bool> PushUserActivityLogs(ICollection<UserActivityLog> userActivities);

        /// <summary>
        /// lastNumberOfDays sets the look-back window; the returned int is the pushed count.
        /// </summary>
        Task<int> PushInactiveJobs(AlviLinUser user, int lastNumberOfDays);
        #endregion


        /// <summary>
        /// These return what a push has already handled so it can be removed from local storage.
        /// </summary>
        Task<ICollection<Guid>> GetProcessedQueues();

        Task<ICollection<TempOfflineModel>> GetProcessedNotes();

        Task<ICollection<TempOfflineModel>> GetProcessedTaskItems();
    }
}
