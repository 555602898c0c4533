/*
 * Data contract that bundles a parent job, a completed job item, an action string and task notes,
 * so that they serialize together as one message.
 */
using AlviLin.DataDomain.Common.Models.JobModels;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AlviLin.Device.Models
{
    [DataContract()]
    public class JobItemJsonModel
    {
        [DataMember()]
        public virtual Job ParentJob { get; set; }

        [DataMember()]
        public virtual JobItem Completed { get; set; }

        [DataMember()]
        public virtual string Action { get; set; }

        [DataMember()]
        public virtual ICollection<JobTaskNote> Notes { get; set; }
    }
}
