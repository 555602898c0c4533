/*
 * Describes one configured automation: what starts it, how it is scheduled, what it produces and
 * the log of its runs. Trigger event rows, outputs and log entries hang off it as lazily loadable
 * collections. The event rows and log entries point back to it through a nullable
 * AutomationActionId.
 */
using AlviLin.DataDomain.Common.Models.Auditing.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace AlviLin.DataDomain.Common.Models
{
    /// <summary>
    /// IsReference = true makes the data contract serializer keep object identity, so back
    /// references from trigger event rows and log entries serialize without looping.
    /// </summary>
    [DataContract(IsReference = true)]
    public class AutomationAction : IAuditEntity
    {
        [DataMember]
        public long Id { get; set; }
        [Required]
        [DataMember]
        [StringLength(50)]
        public string Name { get; set; }
        [DataMember]
        [StringLength(500)]
        public string Description { get; set; }
        [DataMember]
        public bool IsActive { get; set; }
        [DataMember]
        public TriggerType AutomationTrigger { get; set; }
        [DataMember]
        public virtual ICollection<AutomationActionTriggerEventType> TriggerEventTypes { get; set; }
        [DataMember]
        [StringLength(50)]
        public string CompletedTaskKey { get; set; }
        [DataMember]
        public DateTime? LastRun { get; set; }
        [DataMember]
        public DateTime? NextRun { get; set; }
        [DataMember]
        public virtual Schedule AutomationSchedule { get; set; }
        /// <summary>
        /// FilterQuery, FilterRule and the four audit fields below carry no DataMember, so under
        /// this DataContract they are left out of serialized copies.
        /// </summary>
        public string FilterQuery { get; set; }
        public string FilterRule { get; set; }
        [DataMember]
        public virtual ICollection<AutomationActionOutput> Outputs { get; set; }
        [DataMember]
        public virtual ICollection<AutomationLog> AutomationLogs { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedTime { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime ModifiedTime { get; set; }
    }
}
