/*
 * Describes a named, keyed workflow made of workflow items, optionally tied to a work cycle and
 * versioned. It has seven InProcess...Edit flags, an estimated duration, audit fields and soft
 * delete. Workstreams and jobs that refer to it are reachable as navigations but are left out of
 * serialization.
 */
using AlviLin.DataDomain.Common.Models.Abstract;
using AlviLin.DataDomain.Common.Models.Auditing;
using AlviLin.DataDomain.Common.Models.Auditing.Interfaces;
using AlviLin.DataDomain.Common.Models.JobModels;
using AlviLin.DataDomain.Common.Sync;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace AlviLin.DataDomain.Common.Models
{
    /// <summary>
    /// IsReference is false here, unlike most entities beside it. The serializer therefore writes a
    /// shared object in full each time, and a cycle back to the same workflow through serialized
    /// members makes serialization fail.
    /// </summary>
    [DataContract(Name = "Workflow", IsReference = false)]
    public class Workflow : IAuditEntity, IVersionableEntity, IVersionableParentEntity, ISyncEntity<long>, ISoftDelete
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public virtual ICollection<WorkflowItem> WorkflowItems { get; set; }

        /// <summary>
        /// IgnoreDataMember keeps Workstreams and Jobs out of the contract even though they are
        /// public.
        /// </summary>
        [IgnoreDataMember]
        public virtual ICollection<Workstream> Workstreams { get; set; }

        [IgnoreDataMember]
        public virtual ICollection<Job> Jobs { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Key { get; set; }


        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// A null id leaves the workflow without a work cycle, and ForeignKey on Workcycle ties
        /// that navigation to this id.
        /// </summary>
        [DataMember]
        public long? WorkcycleId { get; set; }

        [DataMember]
        [ForeignKey("WorkcycleId")]
        public WorkCycle Workcycle { get; set; }

        /// <summary>
        /// To allow versioning
        /// </summary>
        [DataMember]
        public AlviLinVersion Version { get; set; }

        [DataMember]
        public bool InProcessAttributeEdit { get; set; }

        [DataMember]
        public bool InProcessContactEdit { get; set; }

        [DataMember]
        public bool InProcessLocationEdit { get; set; }

        [DataMember]
        public bool InProcessPhotoEdit { get; set; }

        [DataMember]
        public bool InProcessAttachmentEdit { get; set; }

        [DataMember]
        public bool InProcessScheduleEdit { get; set; }
        [DataMember]
        public bool InProcessAssetEdit { get; set; }

        /* Auditing properties */  

        [DataMember]
        public string CreatedBy { get; set; }

        [DataMember]
        public DateTime CreatedTime { get; set; }

        [DataMember]
        public string ModifiedBy { get; set; }

        [DataMember]
        public DateTime ModifiedTime { get; set; }

        /// <summary>
        /// EstimatedDuration is a bare long, and this class fixes no unit for it.
        /// </summary>
        [DataMember]
        public long EstimatedDuration { get; set; }

        [DataMember]
        public bool IsDeleted { get; set; }

    }
}
