using AlviLin.DataDomain.Common.Models.Abstract;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace AlviLin.DataDomain.Common.Models
{
    /// <summary>
    /// A workflow item holding an ordered group of tasks.
    /// </summary>
    [DataContract(IsReference = true, Name = "WorkflowTaskSet")]
    public class WorkflowTaskSet: WorkflowItem
    {
        /// <summary>
        /// Default constructor of the WorkflowTaskSet
        /// </summary>
        public WorkflowTaskSet()
        {
            Tasks = new HashSet<WorkflowTask>();
        }


        /// <summary>
        /// Tasks of the WF
        /// </summary>
        [DataMember]
        public virtual ICollection<WorkflowTask> Tasks { get; set; }

        /// <summary>
        /// Returns the last sequence number of the task set.
        /// </summary>
        [IgnoreDataMember]
        public int GetLastSequenceNumber
        {
            get
            {
                // Assumes the tasks follow the set's own sequence number, one each; with Sequence
                // 10 and 3 tasks this gives 13. Throws if Tasks was set to null.
                return Sequence + Tasks.Count;
            }
        }

    }
}
