/*
 * Describes a named list of allowed values that links to its items, to the workflow task items
 * that use it, and to a version record. Lists form a tree through ParentValidValueListId. None of
 * the collections is initialised, so each stays null until it is assigned or loaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using AlviLin.DataDomain.Common.Models.Auditing;
using AlviLin.DataDomain.Common.Models.Auditing.Interfaces;
using AlviLin.DataDomain.Common.Sync;

namespace AlviLin.DataDomain.Common.Models
{
    [DataContract(IsReference = true, Name = "ValidValueList")]
    public class ValidValueList: IAuditEntity, IVersionableEntity, IVersionableParentEntity, ISyncEntity<long>, ISoftDelete
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// IsReference on the contract lets the parent link and the child collections serialize
        /// without looping forever.
        /// </summary>
        [DataMember]
        public virtual ICollection<ValidValueListItem> ValidValueListItems { get; set; }

        [DataMember]
        public virtual ICollection<WorkflowTaskItem> WorkflowTaskItemItems { get; set; }

        /// <summary>
        /// Null marks a top-level list, and ForeignKey on ParentValidValueList ties that navigation
        /// to this id.
        /// </summary>
        [DataMember]
        public long? ParentValidValueListId { get; set; }

        [DataMember]
        [ForeignKey("ParentValidValueListId")]
        public virtual ValidValueList ParentValidValueList { get; set; }

        [DataMember]
        public virtual ICollection<ValidValueList> ChildValidValueLists { get; set; }

        [DataMember]
        public virtual AlviLinVersion Version { get; set; }

        /* Auditing properties */ 

        [DataMember]
        public string CreatedBy { get; set; }

        [DataMember]
        public DateTime CreatedTime { get; set; }

        [DataMember]
        public string ModifiedBy { get; set; }

        [DataMember]
        public DateTime ModifiedTime { get; set; }

        [DataMember]
        public bool IsDeleted { get; set; }
    }
}
