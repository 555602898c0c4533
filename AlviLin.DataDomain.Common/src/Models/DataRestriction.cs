/*
 * Ties a claim, given as a ClaimType and ClaimValue pair, to a named restriction and the
 * AlviLinGroups it applies to.
 */
using AlviLin.DataDomain.Common.Models.Auditing;
using AlviLin.DataDomain.Common.Models.Auditing.Interfaces;
using AlviLin.DataDomain.Common.Models.Identity;
using AlviLin.DataDomain.Common.Models.Spatial;
using AlviLin.DataDomain.Common.Sync;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace AlviLin.DataDomain.Common.Models
{
    [DataContract]
    public class DataRestriction : IAuditEntity
    {
        /// <summary>
        /// Id is an int, while most entities in these models use long keys.
        /// </summary>
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string ClaimType { get; set; }
        [DataMember]
        public string ClaimValue { get; set; }
        /// <summary>
        /// Lazily loadable collection of groups; it is not initialised here, so it is null on a new
        /// instance until set or loaded.
        /// </summary>
        [DataMember]
        public virtual ICollection<AlviLinGroup> AlviLinGroups { get; set; }
        
        [DataMember]
        public string CreatedBy { get; set; }
        [DataMember]
        public DateTime CreatedTime { get; set; }
        [DataMember]
        public string ModifiedBy { get; set; }
        [DataMember]
        public DateTime ModifiedTime { get; set; }
        
    }
}
