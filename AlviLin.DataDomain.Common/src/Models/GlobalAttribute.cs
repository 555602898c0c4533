/*
 * Holds one named attribute with a Type tag and a string Value, implementing IDataAttribute beside
 * the audit, sync and soft delete interfaces.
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
    public class GlobalAttribute : IDataAttribute, IAuditEntity, ISyncEntity<long>, ISoftDelete
    {
        [DataMember]
        public long Id { get; set; }
        [DataMember]
        [StringLength(50)]
        public string Name { get; set; }
        [DataMember]
        [StringLength(32)]
        public string Type { get; set; }
        /// <summary>
        /// Value is stored as a string of at most 1000 characters; Type is limited to 32 and Name
        /// to 50.
        /// </summary>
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
