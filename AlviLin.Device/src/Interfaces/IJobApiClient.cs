/*
 * Declares the asynchronous REST calls the device uses to fetch job data (jobs, task items,
 * locations, contacts, attributes, notes, assets and their attributes) and to push task and
 * attachment changes back. Most fetches come in two forms: a full request for records changed
 * since a lastModified time, and a delta request driven by a collection of SyncMetaData<Guid>
 * entries.
 */
using AlviLin.DataDomain.Common.Models;
using AlviLin.DataDomain.Common.Models.JobModels;
using AlviLin.DataDomain.Common.Sync;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AlviLin.Device.Interfaces
{
    /// <summary>
    /// The JobApiClient acts as a client service to our REST Api service.
    /// It provides several methods for job and asset related
    /// CRUD operations.
    /// </summary>
    public interface IJobApiClient
    {
        /// <summary>
        /// This overload pairs the lastModified cut-off with a SyncMetaData&lt;Guid&gt; collection;
        /// the next one takes only the time.
        /// </summary>
        Task<ICollection<JobItem>> GetJobItems(DateTime lastModified, IEnumerable<SyncMetaData<Guid>> jobs);
        Task<ICollection<JobItem>> GetJobItems(DateTime lastModified);
        Task<ICollection<Job>> GetJobs(DateTime lastModified);
        Task<ICollection<JobLocation>> GetJobLocations(DateTime lastModified);
        Task<ICollection<JobContact>> GetJobContacts(DateTime lastModified);
        Task<ICollection<JobAttribute>> GetJobAttributes(DateTime lastModified);
        Task<ICollection<JobTaskNote>> GetJobTaskNotes(DateTime lastModified);
        Task<ICollection<Asset>> GetJobAssets(DateTime lastModified);
        Task<ICollection<AssetAttribute>> GetJobAssetAttributes(DateTime lastModified, IEnumerable<Guid> assetIds);
        Task<ICollection<JobTaskItem>> GetJobTaskItems(DateTime lastModified);
        /// <summary>
        /// The Delta methods from here on take only SyncMetaData&lt;Guid&gt; entries and no
        /// timestamp.
        /// </summary>
        Task<ICollection<Job>> GetJobsDelta(IEnumerable<SyncMetaData<Guid>> sync);
        Task<ICollection<JobItem>> GetJobItemsDelta(IEnumerable<SyncMetaData<Guid>> sync);
        Task<ICollection<JobLocation>> GetJobLocationsDelta(IEnumerable<SyncMetaData<Guid>> sync);
        Task<ICollection<JobContact>> GetJobContactsDelta(IEnumerable<SyncMetaData<Guid>> sync);
        Task<ICollection<Asset>> GetJobAssetsDelta(IEnumerable<SyncMetaData<Guid>> sync);
        Task<ICollection<Asset>> GetJobAssets(IEnumerable<SyncMetaData<Guid>> sync);
        /// <summary>
        /// Asset attributes mix both styles: a lastModified time plus the asset delta entries.
        /// </summary>
        Task<ICollection<AssetAttribute>> GetJobAssetAttributes(DateTime lastModified, IEnumerable<SyncMetaData<Guid>> assetDelta);
        Task<ICollection<JobAttribute>> GetJobAttributesDelta(IEnumerable<SyncMetaData<Guid>> sync);
        Task<ICollection<JobTaskItem>> GetJobTaskItemsDelta(IEnumerable<SyncMetaData<Guid>> sync);
        Task<ICollection<JobTaskNote>> GetJobNotesDelta(IEnumerable<SyncMetaData<Guid>> sync);
        Task<bool> UpdateJobTasks(JobItem task);
        /// <summary>
        /// The batch variant sends a collection of task items in one call and returns a single bool
        /// for the whole batch.
        /// </summary>
        Task<bool> UpdateJobTasksByBatch(ICollection<JobItem> jobItems);
        /// <summary>
        /// Unlike the update calls, adding an attachment returns a JobTaskNote instead of a bool.
        /// </summary>
        Task<JobTaskNote> AddJobAttachment(JobItem task, JobTaskNote attachment);
        Task<bool> UpdateJobAttachment(string jobId, JobTaskNote attachment);
        Task<bool> UpdateJobAttachments(ICollection<JobTaskNote> notes);
        Task<bool> UpdateJobTaskItem(string taskId, JobTaskItem item);
    }
}
