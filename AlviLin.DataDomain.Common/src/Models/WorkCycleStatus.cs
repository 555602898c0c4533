/*
 * Describes one status inside a work cycle: its sequence, whether it counts as complete, a marker
 * colour, the transitions leaving it and its links to workflow items, plus audit fields and soft
 * delete. Neither Transitions nor WorkflowItemWorkCycleStatuses is initialised, so both stay null
 * on a new status until assigned or loaded.
 */
using AlviLin.DataDomain.Common.Models.Auditing.Interfaces;
using AlviLin.DataDomain.Common.Sync;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AlviLin.DataDomain.Common.Models
{
    [DataContract(IsReference = true, Name = "WorkCycleStatus")]
    public class WorkCycleStatus : IAuditEntity, ISyncEntity<long>, ISoftDelete
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// Sequence is a plain int, and nothing here keeps it unique within a cycle.
        /// </summary>
        [DataMember]
        public int Sequence { get; set; }

        /// <summary>
        /// Nothing here stops more than one status in a cycle from setting IsCompletedStatus.
        /// </summary>
        [DataMember]
        public bool IsCompletedStatus { get; set; }

        /// <summary>
        /// One way transitions from this status
        /// </summary>
        [DataMember]
        public virtual ICollection<WorkCycleTransition> Transitions { get; set; }

        /// <summary>
        /// One way references to materialized workflow items
        /// </summary>
        [DataMember]
        public List<WorkflowItemWorkCycleStatus> WorkflowItemWorkCycleStatuses { get; set; }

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
        /// Marker Color (in Hex, e.g. #135246) of the status.
        /// </summary>
        [DataMember]
        public string MarkerColor { get; set; }

        [DataMember]
        public bool IsDeleted { get; set; }
    }
}
