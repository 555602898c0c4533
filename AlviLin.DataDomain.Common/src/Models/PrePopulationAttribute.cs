/*
 * Describes one named, typed text value as a serializable entity. It also carries audit fields and
 * a soft-delete flag, and it implements the attribute, audit, sync and soft-delete interfaces.
 */
using AlviLin.DataDomain.Common.Models.Auditing.Interfaces;
using AlviLin.DataDomain.Common.Models.Interface;
using AlviLin.DataDomain.Common.Sync;
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace AlviLin.DataDomain.Common.Models
{
    [DataContract]
    public class PrePopulationAttribute: IDataAttribute, IAuditEntity, ISyncEntity<long>, ISoftDelete
    {
        [DataMember]
        public long Id { get; set; }

        /// <summary>
        /// StringLength caps Name at 50 characters, Type at 32 and Value at 1000 wherever these
        /// annotations are validated or used to size columns.
        /// </summary>
        [DataMember]
        [StringLength(50)]
        public string Name { get; set; }

        [StringLength(32)]
        [DataMember]
        public string Type { get; set; }

        [StringLength(1000)]
        [DataMember]
        public string Value { get; set; }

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
