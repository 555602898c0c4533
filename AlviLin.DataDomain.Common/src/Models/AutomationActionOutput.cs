/*
 * Holds one output produced by an automation action: its kind, an optional message template or
 * report template, a work cycle status and assignee change, address mappings and recipients. The
 * class has no property back to its action; in these models the link is held by the Outputs
 * collection on AutomationAction.
 */
using AlviLin.DataDomain.Common.Models.Auditing;
using AlviLin.DataDomain.Common.Models.Auditing.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace AlviLin.DataDomain.Common.Models
{
    [DataContract(IsReference = true)]
    public class AutomationActionOutput : IAuditEntity
    {
        [DataMember]
        public long Id { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public AlviLin.DataDomain.Common.Models.Enums.AutomationOutputType AutomationOutput { get; set; }
        [DataMember]
        public virtual AutomationActionOutputTemplate Template { get; set; }
        [DataMember]
        public long? ReportTemplateId { get; set; }
        /// <summary>
        /// ForeignKey ties this navigation to ReportTemplateId, and the nullable id makes the
        /// report template optional.
        /// </summary>
        [DataMember]
        [ForeignKey("ReportTemplateId")]
        public virtual ReportTemplate ReportTemplate { get; set; }
        [DataMember]
        [StringLength(50)]
        public string WorkCycleStatusName { get; set; }
        [DataMember]
        [StringLength(256)]
        public string ChangeAssingeeId { get; set; }
        [DataMember]
        public virtual ICollection<AutomationActionOutputLocationVersionMapping> LocationVersionMappings { get; set; }
        [DataMember]
        public virtual ICollection<AutomationActionRecipient> Recipients { get; set; }
        /// <summary>
        /// Audit fields have no DataMember, so the data contract serializer omits them.
        /// </summary>
        public string CreatedBy { get; set; }
        public DateTime CreatedTime { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime ModifiedTime { get; set; }
    }
}
