/*
 * One field within a job item, keyed by Guid, holding an entered string Value with its sequence,
 * name, key, label and suffix, plus CompletionRequired, IsHidden and RequiredLongTerm flags. It
 * can point to a control type, a valid value list, a report template and a workflow task item,
 * each through a nullable foreign key. Its parent job item is held by JobItemId, but that
 * navigation is left out of serialization.
 */
using AlviLin.DataDomain.Common.Models.Abstract;
using AlviLin.DataDomain.Common.Models.Auditing.Interfaces;
using AlviLin.DataDomain.Common.Models.Enums;
using AlviLin.DataDomain.Common.Sync;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace AlviLin.DataDomain.Common.Models.JobModels
{
    [DataContract(IsReference = true)]
    public class JobTaskItem : IComplianceAuditEntity, ISyncEntity<Guid>
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public int Sequence { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string TaskItemKey { get; set; }

        [DataMember]
        public string Value { get; set; }

        [DataMember]
        public bool CompletionRequired { get; set; }

        [DataMember]
        public string Label { get; set; }

        [DataMember]
        public string Suffix { get; set; }

        /// <summary>
        /// Each nullable id below pairs with a ForeignKey-tagged navigation; a null id means the
        /// link is absent, so code that reads the navigation must handle null.
        /// </summary>
        [DataMember]
        public long? DisplayedControlTypeId { get; set; }

        [DataMember]
        [ForeignKey("DisplayedControlTypeId")]
        public virtual ControlType DisplayedControlType { get; set; }

        [DataMember]
        public string ParentVVLOptionFilter { get; set; }

        [DataMember]
        public long? ValidValueListId { get; set; }

        [DataMember]
        [ForeignKey("ValidValueListId")]
        public virtual ValidValueList ValidValueList { get; set; }

        [DataMember]
        public long? ReportTemplateId { get; set; }

        [DataMember]
        [ForeignKey("ReportTemplateId")]
        public virtual ReportTemplate ReportTemplate { get; set; }


        [DataMember]
        public string CreatedBy { get; set; }
        [DataMember]
        public DateTime CreatedTime { get; set; }
        [DataMember]
        public string ModifiedBy { get; set; }
        [DataMember]
        public DateTime ModifiedTime { get; set; }
        [DataMember]
        public bool RequiredLongTerm { get; set; }
        [DataMember]
        public bool IsHidden { get; set; }

        /// <summary>
        /// Only this id is serialized; JobItem below carries IgnoreDataMember, so a serialized task
        /// item never embeds its parent job item.
        /// </summary>
        [DataMember]
        public Guid? JobItemId { get; set; }
        [ForeignKey("JobItemId")]
        [IgnoreDataMember]
        public virtual JobItem JobItem { get; set; }
        [DataMember]
        public bool IsDeleted { get; set; }

        [DataMember]
        public long? WorkflowTaskItemId { get; set; }

        [DataMember]
        [ForeignKey("WorkflowTaskItemId")]
        public virtual WorkflowTaskItem WorkflowTaskItem { get; set; } 

    }
}
