/*
 * Job item that groups a collection of job tasks, serialized as data members with object
 * references preserved. It inherits everything else from JobItem.
 */
using AlviLin.DataDomain.Common.Models.Auditing.Interfaces;
using AlviLin.DataDomain.Common.Models.Abstract;
using AlviLin.DataDomain.Common.Sync;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations.Schema;

namespace AlviLin.DataDomain.Common.Models.JobModels
{
    [DataContract(IsReference = true)]
    public class JobTaskSet : JobItem
    {
        [DataMember]
        public virtual ICollection<JobTask> JobTasks { get; set; }
    }
}
