/*
 * Describes a named provider with two image URLs, auditing and soft delete. Only Id, Name and the
 * URLs are data members, so the contract serializer leaves the audit fields and IsDeleted out.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using AlviLin.DataDomain.Common.Models.Auditing.Interfaces;
using AlviLin.DataDomain.Common.Sync;

namespace AlviLin.DataDomain.Common.Models
{
    [DataContract(Name = "ServiceProvider")]
    public class ServiceProvider : IAuditEntity, ISyncEntity<long>, ISoftDelete
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string LandscapeImageUrl { get; set; } = null!;

        /// <summary>
        /// Both URLs start as null despite the null-forgiving initialisers.
        /// </summary>
        [DataMember]
        public string? PortraitImageUrl { get; set; } = null!;

        /* Auditing properties */

        public string CreatedBy { get; set; }

        public DateTime CreatedTime { get; set; }

        public string ModifiedBy { get; set; }

        public DateTime ModifiedTime { get; set; }

        public bool IsDeleted { get; set; }
    }

}
