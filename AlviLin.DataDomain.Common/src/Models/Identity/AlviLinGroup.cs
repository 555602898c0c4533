/*
 * Describes a user group. Members and shared entities are reached through the AlviLinUserGroups
 * and AlviLinEntityGroups link collections rather than direct lists. The long Id, ModifiedTime and
 * IsDeleted feed GetSyncMetaData.
 */
using AlviLin.DataDomain.Common.Models.Auditing.Interfaces;
using AlviLin.DataDomain.Common.Sync;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AlviLin.DataDomain.Common.Models.Identity
{
    /// <summary>
    /// A group of users; entities are shared with a group through AlviLinEntityGroups.
    /// </summary>
    [DataContract(IsReference = true)]
    public class AlviLinGroup : IAuditEntity, ISyncEntity<long>
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// An int id, not long like the group's own; nullable, so a group can have no data
        /// restriction.
        /// </summary>
        [DataMember]
        public int? DataRestrictionId { get; set; }

        [DataMember]
        public virtual DataRestriction DataRestriction { get; set; }

        /// <summary>
        /// Each entry links this group to one user.
        /// </summary>
        [DataMember]
        public virtual ICollection<AlviLinUserGroup> AlviLinUserGroups { get; set; }

        /// <summary>
        /// Each entry links this group to one shared entity.
        /// </summary>
        [DataMember]
        public virtual ICollection<AlviLinEntityGroup> AlviLinEntityGroups { get; set; }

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
