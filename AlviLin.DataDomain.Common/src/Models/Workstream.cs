/*
 * Describes a coded workstream that can point at a workflow, a contact and an organisation, each
 * optional. It owns a set of name, type and value attributes and carries audit fields and soft
 * delete.
 */
using AlviLin.DataDomain.Common.Models.Auditing.Interfaces;
using AlviLin.DataDomain.Common.Sync;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace AlviLin.DataDomain.Common.Models
{
    [DataContract(IsReference = true, Name = "Workstream")]
    public class Workstream: IAuditEntity, ISyncEntity<long>, ISoftDelete
    {
        /// <summary>
        /// The constructor fills WorkstreamAttributes with an empty HashSet, so attributes can be
        /// added to a new workstream without a null check. Being a set, it ignores the same
        /// attribute instance added twice.
        /// </summary>
        public Workstream()
        {
            WorkstreamAttributes = new HashSet<WorkstreamAttribute>();
        }


        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public string WorkstreamName { get; set; }

        [DataMember]
        public string Code { get; set; }

        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// Corresponding Public Workflow
        /// </summary>
        [DataMember]
        public long? WorkflowId { get; set; }
        /// <summary>
        /// Each optional link pairs a nullable id with a navigation named in ForeignKey, and a null
        /// id means no linked entity.
        /// </summary>
        [DataMember]
        [ForeignKey("WorkflowId")]
        public virtual Workflow? Workflow { get; set; }

        /// <summary>
        /// Contact associated with the workstream.
        /// </summary>
        [DataMember]
        public Guid? WorkstreamContactId { get; set; }
        /// <summary>
        /// The contact id is a nullable Guid rather than a long, and it is null when no contact is
        /// set.
        /// </summary>
        [DataMember]
        [ForeignKey("WorkstreamContactId")]
        public virtual OrganisationContact? WorkstreamContact { get; set; }

        /// <summary>
        /// Organisation associated with the workstream
        /// </summary>
        [DataMember]
        public long? WorkstreamOrganisationId { get; set; }
        [ForeignKey("WorkstreamOrganisationId")]
        [DataMember]
        public virtual Organisation? WorkstreamOrganisation { get; set; }

        [DataMember]
        public virtual ICollection<WorkstreamAttribute> WorkstreamAttributes { get; set; }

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
