/*
 * Abstract step of a workflow, with four listed subtypes: task, bulk task, custom task and task
 * set. Each item belongs to one workflow through WorkflowId, may be limited to one asset type, and
 * carries an int Sequence, a short TaskKey and a set of task items, along with audit fields and a
 * soft-delete flag.
 */
using AlviLin.DataDomain.Common.Models.Auditing.Interfaces;
using AlviLin.DataDomain.Common.Sync;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace AlviLin.DataDomain.Common.Models.Abstract
{
    [DataContract(IsReference = true)]
    [KnownType(typeof(WorkflowTask))]
    [KnownType(typeof(WorkflowBulkTask))]
    [KnownType(typeof(WorkflowCustomTask))]
    [KnownType(typeof(WorkflowTaskSet))]
    public abstract class WorkflowItem : IVersionableParentEntity, ISyncEntity<long>
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public int Sequence { get; set; }
        
        [DataMember]
        public long? AssetTypeFilterId { get; set; }

        /// <summary>
        /// The nullable AssetTypeFilterId makes this filter optional; when it is null, no asset
        /// type is linked.
        /// </summary>
        [DataMember]
        [ForeignKey  ("AssetTypeFilterId")]
        public virtual AssetType AssetTypeFilter { get; set; }

        /// <summary>
        /// StringLength(50) caps TaskKey at 50 characters, both for validation and for the column
        /// size Entity Framework creates.
        /// </summary>
        [DataMember]
        [StringLength(50)]
        public string TaskKey { get; set; }

        [DataMember]
        public bool IsDefault { get; set; }

        [DataMember]
        public bool IsRepeated { get; set; }
        
        [DataMember]
        public bool CanAppend { get; set; }

        [DataMember]
        public List<WorkflowItemWorkCycleStatus> WorkflowItemWorkCycleStatuses { get; set; }

        [DataMember]
        public virtual ICollection<WorkflowTaskItem> WorkflowTaskItems { get; set; }


        [DataMember]
        public DateTime CreatedTime { get; set; }
        [DataMember]
        public string CreatedBy { get; set; }
        [DataMember]
        public string ModifiedBy { get; set; }
        [DataMember]
        public DateTime ModifiedTime { get; set; }
        
        /// <summary>
        /// Not nullable, so every item must name its workflow; the Workflow navigation below is
        /// left out of serialization, so a serialized item carries only this id and not its parent.
        /// </summary>
        [DataMember]
        public long WorkflowId { get; set; }

        [IgnoreDataMember]
        [ForeignKey("WorkflowId")]
        public virtual Workflow Workflow { get; set; }

        [DataMember]
        public bool IsDeleted { get; set; }

        [DataMember]
        public string Discriminator { get; set; }
    }
}
