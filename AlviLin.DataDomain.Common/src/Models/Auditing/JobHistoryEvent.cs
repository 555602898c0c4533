/*
 * One entry in a job's history, stored with a database-generated long key and linked to a job
 * through JobId. It records the user, the time, the event type and source and free-form data, and
 * optionally the job item, task state and offline id involved.
 */
using AlviLin.DataDomain.Common.Models.Enums;
using AlviLin.DataDomain.Common.Models.JobModels;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace AlviLin.DataDomain.Common.Models.Auditing
{
    public class JobHistoryEvent
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }
        public Guid JobId { get; set; }
        public virtual Job Job { get; set; }
        public Guid UserId { get; set; }
        public DateTime Timestamp { get; set; }
        public HistoryEventType EventType { get; set; }
        public MessageSource EventSource { get; set; }
        public string Data { get; set; }
        public Guid? JobItemId { get; set; }
        public TaskState? JobTaskState { get; set; }
        public string VersionInfo { get; set; }
        public Guid? OfflineId { get; set; }
    }
}
