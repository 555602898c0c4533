using AlviLin.DataDomain.Common.Models.Abstract;
using AlviLin.DataDomain.Common.Models.Auditing.Interfaces;
using AlviLin.DataDomain.Common.Models.Interface;
using AlviLin.DataDomain.Common.Sync;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace AlviLin.DataDomain.Common.Models
{
    /// <summary>
    /// A single input on a task, rendered by its control type and optionally filled from a valid
    /// value list.
    /// </summary>
    [DataContract(IsReference = true, Name= "WorkflowTaskItem")]
    public class WorkflowTaskItem : IVersionableParentEntity, IAuditEntity, ISyncEntity<long>, ISoftDelete
    {
     
        [DataMember]
        public long Id { get; set; }

        /// <summary>
        /// The sequence of the task item.
        /// </summary>
        [DataMember]
        public int Sequence { get; set; }

        /// <summary>
        /// Name of the task item.
        ///</summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// UNIQUE key of the workflow task item.
        /// </summary>
        [DataMember]
        public string TaskItemKey { get; set; }

        /// <summary>
        /// Label of the task item.
        ///</summary>
        [DataMember]
        public string Label { get; set; }

        /// <summary>
        /// Suffix for the label.
        /// </summary>
        [DataMember]
        public string Suffix { get; set; }

        /// <summary>
        /// Foreign key to the ControlType, defines how the data item is rendered when being shown.
        /// Defines the input control that will be rendered on a FORM INPUT screens.
        /// </summary>
        [DataMember]
        public long? DisplayedControlTypeId { get; set; }

        /// <summary>
        /// Null means no control type is set for display.
        /// </summary>
        [DataMember]
        [ForeignKey("DisplayedControlTypeId")]
        public virtual ControlType? DisplayedControlType { get; set; }

        /// <summary>
        /// Starting filter for Parent Valid Values.
        /// </summary>
        [DataMember]
        public string ParentVVLOptionFilter { get; set; }

        /// <summary>
        /// The parent VVL attribute/item (used to populate lists)
        /// </summary>
        [DataMember]
        public long? ValidValueListId { get; set; }

        /// <summary>
        /// Null means the item offers free input rather than a list of choices.
        /// </summary>
        [DataMember]
        [ForeignKey("ValidValueListId")]
        public virtual ValidValueList? ValidValueList { get; set; }

        /// <summary>
        /// Default value
        /// </summary>
        [DataMember]
        public string  DefaultValue { get; set; }

        /// <summary>
        /// Nullable, so an item can exist before it is attached to a workflow item.
        /// </summary>
        [DataMember]
        public long? WorkflowItemId { get; set; }

        [DataMember]
        [ForeignKey("WorkflowItemId")]
        public virtual WorkflowItem? WorkflowItem { get; set; }

        [DataMember]
        public long? ReportTemplateId { get; set; }

        /// <summary>
        /// Optional link to a report template.
        /// </summary>
        [DataMember]
        [ForeignKey("ReportTemplateId")]
        public virtual ReportTemplate? ReportTemplate { get; set; }

        /// <summary>
        /// Collection of all the validations that need to be carried out for this property.
        /// </summary>
        [DataMember]
        public virtual ICollection<InputValidationRule> ValidateRules { get; set; }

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
