/*
 * Holds one attribute of an asset as name, type and value text, linked to its asset by AssetId. It
 * has the same shape and length limits as AssetTypeAttribute, and Id, ModifiedTime and IsDeleted
 * feed GetSyncMetaData.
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
    /// <summary>
    /// A named value of one asset.
    /// </summary>
    [DataContract(IsReference = true)]
    public class AssetAttribute : IDataAttribute, IAuditEntity, ISyncEntity<Guid>
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        [StringLength(50)]
        public string Name { get; set; }

        [DataMember]
        [StringLength(32)]
        public string Type { get; set; }

        /// <summary>
        /// The value is kept as text whatever Type says, up to 1000 characters.
        /// </summary>
        [DataMember]
        [StringLength(1000)]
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

        /// <summary>
        /// Nullable, so an attribute can exist with no asset; the Asset navigation follows this id.
        /// </summary>
        [DataMember]
        public Guid? AssetId { get; set; }

        [DataMember]
        [ForeignKey("AssetId")]
        public virtual Asset Asset { get; set; }
    }
}
