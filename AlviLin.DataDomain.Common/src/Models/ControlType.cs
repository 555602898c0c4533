/*
 * Defines a named control type with audit fields and an IsDeleted flag, implementing the audit,
 * sync and soft delete interfaces.
 */
using AlviLin.DataDomain.Common.Models.Auditing;
using AlviLin.DataDomain.Common.Models.Auditing.Interfaces;
using AlviLin.DataDomain.Common.Models.Enums;
using AlviLin.DataDomain.Common.Sync;
using System;
using System.Runtime.Serialization;

namespace AlviLin.DataDomain.Common.Models
{
    /// <summary>
    /// Plain DataContract without IsReference; every property here is a DataMember, IsDeleted
    /// included, so all of them are serialized.
    /// </summary>
    [DataContract]
    public class ControlType:IAuditEntity, ISyncEntity<long>, ISoftDelete
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public string Name { get; set; }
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
