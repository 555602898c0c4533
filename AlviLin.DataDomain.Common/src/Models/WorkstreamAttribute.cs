/*
 * Describes one named, typed text value attached to a workstream, with the same 50, 32 and 1000
 * character limits as PrePopulationAttribute, plus audit fields and soft delete.
 */
using AlviLin.DataDomain.Common.Models.Auditing.Interfaces;
using AlviLin.DataDomain.Common.Models.Interface;
using AlviLin.DataDomain.Common.Sync;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace AlviLin.DataDomain.Common.Models
{
    [DataContract(IsReference = true, Name = "WorkstreamAttribute")]
    public class WorkstreamAttribute: IDataAttribute, IAuditEntity, ISyncEntity<long>, ISoftDelete
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        [StringLength(50)]
        public string Name { get; set; }

        [StringLength(32)]
        [DataMember]
        public string Type { get; set; }

        [StringLength(1000)]
        [DataMember]
        public string Value { get; set; }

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

        /*Nav Prop*/

        [DataMember]
        public long? WorkstreamId { get; set; }

        /// <summary>
        /// WorkstreamId is nullable, so an attribute can exist without a workstream. When the id is
        /// set, ForeignKey ties it to this navigation, and IsReference on the contract keeps the
        /// back-link to the workstream from looping during serialization.
        /// </summary>
        [DataMember]
        [ForeignKey("WorkstreamId")]
        public virtual Workstream Workstream { get; set; }
    }
}
