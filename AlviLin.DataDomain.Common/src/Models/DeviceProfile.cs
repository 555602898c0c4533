/*
 * Stores a named device profile whose AppSettings, Views and Groups are held as strings, with
 * audit fields, a soft delete flag and an IsDefault marker.
 */
using AlviLin.DataDomain.Common.Models.Auditing.Interfaces;
using AlviLin.DataDomain.Common.Sync;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace AlviLin.DataDomain.Common.Models
{
    public class DeviceProfile : IAuditEntity, ISyncEntity<long>, ISoftDelete
    {
        /// <summary>
        /// The database generates Id on insert.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [DataMember]
        public long Id { get; set; }
        [Required]
        [StringLength(50)]
        [DataMember]
        public string Name { get; set; }
        [StringLength(500)]
        [DataMember]
        public string Description { get; set; }
        /// <summary>
        /// AppSettings and Views are Required but have no StringLength, so their size is not
        /// limited here; Groups is optional.
        /// </summary>
        [Required]
        [DataMember]
        public string AppSettings { get; set; }
        [Required]
        [DataMember]
        public string Views { get; set; }
        [DataMember]
        public string Groups { get; set; }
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
        /// IsDefault is a plain flag; nothing in this class keeps it to a single profile.
        /// </summary>
        [DataMember]
        public bool IsDefault { get; set; }

    }
}
