/*
 * Records one scheduled run of an automation action and its progress through an
 * AutomationActionStatus value.
 */
using AlviLin.DataDomain.Common.Models.Enums;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace AlviLin.DataDomain.Common.Models
{
    public class AutomationLog
    {
        [DataMember]
        public long Id { get; set; }
        [DataMember]
        public long? AutomationActionId { get; set; }
        [DataMember]
        public DateTime ScheduledExecutionTime { get; set; }
        /// <summary>
        /// ScheduledExecutionTime is non-nullable, while this and ExecutionCompletionTime are
        /// nullable, so a run can be stored before it starts or finishes.
        /// </summary>
        [DataMember]
        public DateTime? ExecutionTime { get; set; }
        [DataMember]
        public DateTime? ExecutionCompletionTime { get; set; }
        [DataMember]
        [ForeignKey("AutomationActionId")]
        public virtual AutomationAction AutomationAction { get; set; }
        [DataMember]
        public AutomationActionStatus AutomationActionStatus { get; set; }
        /// <summary>
        /// StringLength limits the log text to 500 characters.
        /// </summary>
        [DataMember]
        [StringLength(500)]
        public string Log { get; set; }
    }
}
