/*
 * Describes a named, versioned cycle that owns a set of statuses, with audit fields and a
 * soft-delete flag. Workflows point at a cycle through their optional WorkcycleId.
 */
using AlviLin.DataDomain.Common.Models.Auditing;
using AlviLin.DataDomain.Common.Models.Auditing.Interfaces;
using AlviLin.DataDomain.Common.Sync;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AlviLin.DataDomain.Common.Models
{
    [DataContract(IsReference = true, Name = "WorkCycle")]
    public class WorkCycle:IAuditEntity, IVersionableEntity, IVersionableParentEntity, ISyncEntity<long>, ISoftDelete
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public virtual AlviLinVersion Version { get; set; }

        /// <summary>
        /// Starts as an empty list, so statuses can be added to a new cycle straight away. Version,
        /// by contrast, stays null until it is assigned.
        /// </summary>
        [DataMember]
        public virtual ICollection<WorkCycleStatus> WorkCycleStatuses { get; set; } = new List<WorkCycleStatus>();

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
