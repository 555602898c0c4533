using AlviLin.DataDomain.Common.Models.Auditing.Interfaces;
using AlviLin.DataDomain.Common.Sync;
using System;
using System.Runtime.Serialization;

namespace AlviLin.DataDomain.Common.Models.Abstract
{
    /// <summary>
    /// Base for job and organisation contacts. Every subclass needs a KnownType here so it
    /// survives serialization through this base type.
    /// </summary>
    [DataContract(IsReference = true)]
    [KnownType(typeof(OrganisationContact))]
    [KnownType(typeof(JobModels.JobContact))]
    public abstract class Contact : IAuditEntity, ISyncEntity<Guid>
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string FirstName { get; set; }

        [DataMember]
        public string MiddleName { get; set; }

        [DataMember]
        public string LastName { get; set; }

        [DataMember]
        public string FullName { get; set; }

        [DataMember]
        public string ContactDescription { get; set; }

        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public string PhoneNumber { get; set; }

        [DataMember]
        public string MobileNumber { get; set; }

        [DataMember]
        public string Email { get; set; }

        [DataMember]
        public bool Active { get; set; }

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

        /// <summary>
        /// Names the concrete contact kind, serialized so clients can tell subclasses apart.
        /// </summary>
        [DataMember]
        public string Discriminator { get; set; }
    }
}
