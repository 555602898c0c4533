/*
 * Abstract note with a Guid key, text, a set of Media attachments, audit fields, a
 * RequiredLongTerm flag and soft delete. Job task notes are its one listed known subtype.
 */
using AlviLin.DataDomain.Common.Models.Auditing.Interfaces;
using AlviLin.DataDomain.Common.Sync;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AlviLin.DataDomain.Common.Models.Abstract
{
    [DataContract(IsReference = true)]
    [KnownType(typeof(JobModels.JobTaskNote))]
    public abstract class Note : IComplianceAuditEntity, ISyncEntity<Guid>
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string Text { get; set; }

        /// <summary>
        /// Items are typed as the abstract Media, so each attachment serializes through Media's
        /// known types.
        /// </summary>
        [DataMember]
        public virtual ICollection<Media> Attachments { get; set; }

        [DataMember]
        public string CreatedBy { get; set; }

        [DataMember]
        public DateTime CreatedTime { get; set; }

        [DataMember]
        public string ModifiedBy { get; set; }

        [DataMember]
        public DateTime ModifiedTime { get; set; }

        [DataMember]
        public bool RequiredLongTerm { get; set; }

        [DataMember]
        public bool IsDeleted { get; set; }
    }
}
