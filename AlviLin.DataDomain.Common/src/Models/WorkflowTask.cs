using AlviLin.DataDomain.Common.Models.Abstract;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace AlviLin.DataDomain.Common.Models
{
    [DataContract(IsReference = true, Name = "WorkflowTask")]
    public class WorkflowTask:WorkflowItem
    {
        /// <summary>
        /// Default constructur for WorkflowTask
        /// </summary>
        public WorkflowTask()
        {
            // Both collections start empty so new tasks can take items and attachments without
            // null checks.
            WorkflowTaskItems = new HashSet<WorkflowTaskItem>();
            Attachments = new HashSet<AttachmentTypeTemplate>();
        }
        /// <summary>
        /// True if the Task Asset Name will be appended to 
        /// the   Task Name
        /// </summary>
        [DataMember]
        public bool AppendAssetName { get; set; }

        /// <summary>
        /// Attachments for the Task- this is template, the actual attachment is created when saving the results of 
        /// the task against a job.
        /// </summary>
        [DataMember]
        public virtual ICollection<AttachmentTypeTemplate>? Attachments { get; set; }

        /// <summary>
        /// Nullable: a task may stand alone outside any task set.
        /// </summary>
        [DataMember]
        public long? WorkflowTaskSetId { get; set; }

        [DataMember]
        [ForeignKey("WorkflowTaskSetId")]
        public virtual WorkflowTaskSet? WorkflowTaskSet { get; set; }

        /// <summary>
        /// list of all the rules that can be triggered for this task.
        /// </summary>
        [DataMember]
        public virtual ICollection<WorkflowTaskRule> WorkflowTaskRules { get; set; }
    }
}
