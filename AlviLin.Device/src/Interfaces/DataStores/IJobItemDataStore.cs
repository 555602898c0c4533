using AlviLin.DataDomain.Common.Models;
using AlviLin.DataDomain.Common.Models.Identity;
using AlviLin.DataDomain.Common.Models.JobModels;
using AlviLin.Device.Models;
using AlviLin.DataDomain.DeviceDb;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AlviLin.Device.Interfaces.DataStores
{
    /// <summary>
    /// This interface declares the JobItem data access methods to be implemented by 
    /// concrete datastore implementations.  This applies to jobitem, withjobitem has a parent Job.
    /// </summary>
    public interface IJobItemDataStore : IDataStore<JobItem>
    {

        /// <summary>
        /// Job item retrieval data access method
        /// </summary>
        /// <param name="job"></param>
        Task<ICollection<JobItem>> GetJobItems(Job job);

        /// <summary>
        /// TaskItem retrieval data access method
        /// </summary>
        /// <param name="task"></param>
        Task<ICollection<JobTaskItem>> GetJobTaskItems(JobItem task);
        /// <summary>
        /// Task completion data access method
        /// </summary>
        /// <param name="jobItemModel"></param>
        /// <param name="selectedTaskItems"></param>
        Task<bool> CompleteTaskAsync(JobTaskModel jobItemModel, ICollection<JobTaskItemModel> selectedTaskItems);
        /// <summary>
        /// Offline task save data access method
        /// </summary>
        /// <param name="jobItemModel"></param>
        /// <param name="selectedTaskItems"></param>
        Task<bool> SaveTaskOfflineAsync(JobTaskModel jobItemModel, ICollection<JobTaskItemModel> selectedTaskItems);

        /// <summary>
        /// Add Task attachment data access method
        /// </summary>
        /// <param name="model"></param>
        /// <param name="parentTask"></param>
        Task<bool> AddAttachmentAsync(TaskNoteModel model, JobTaskModel parentTask);
        /// <summary>
        /// UUpdate Task attachment data access method
        /// </summary>
        /// <param name="model"></param>
        /// <param name="parentTask"></param>
        Task<bool> UpdateAttachmentAsync(TaskNoteModel model, JobTaskModel parentTask);
        /// <summary>
        /// Returns the collection of items that were added.
        /// </summary>
        Task<ICollection<JobItem>> AddJobItems(Job job, ICollection<JobItem> jobItems);
        
        #region DeLTA SYNC Methods
        /// <summary>
        /// isSyncRunning tells the deletion whether a sync is in progress.
        /// </summary>
        Task DeleteHistory(ICollection<Guid> idsToDelete, bool isSyncRunning);

        /// <summary>
        /// id is nullable.
        /// </summary>
        Task<ControlType> GetControlType(long? id);

        Task<ICollection<WorkCycleStatus>> GetStatuses();

        Task<ICollection<AlviLinUser>> GetUsers();
        Task<ICollection<Workstream>> GetWorkstreams();

        /// <summary>
        /// Removes sync queue entries by their Guids and, like DeleteHistory, is told whether a
        /// sync is running.
        /// </summary>
        Task DeleteSyncQueues(ICollection<Guid> idsToDelete, bool isSyncRunning);
      
        /// <summary>
        /// Applies the notes a push has already handled to local storage.
        /// </summary>
        Task<bool> ApplyNoteChanges(ICollection<TempOfflineModel> processedNotes, bool isSyncRunning);

        /// <summary>
        /// state is a raw int that filters the temporary notes for the given parents.
        /// </summary>
        Task<ICollection<TempOfflineModel>> GetTempNotes(ICollection<Guid> parentIds, int state);

        /// <summary>
        /// Like ApplyNoteChanges, but for task items.
        /// </summary>
        Task<bool> ApplyTaskItemChanges(ICollection<TempOfflineModel> processedItems, bool isSyncRunning);

        /// <summary>
        /// Works on one task's temporary items for the given int state.
        /// </summary>
        Task<ICollection<TempOfflineModel>> GetTempTaskItems(Guid taskId, int state);
    }
    #endregion
}
