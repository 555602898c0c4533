/*
 * Holds one attribute defined on an asset type, linked to the type by AssetTypeId. Its Name, Type
 * and Value limits match those of AssetAttribute, so a copied attribute keeps within the
 * asset-side limits. The long Id with ModifiedTime and IsDeleted feed GetSyncMetaData.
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
    /// An attribute of an asset type; new assets of the type copy it into their own attributes.
    /// </summary>
    [DataContract(IsReference = true)]
    public class AssetTypeAttribute : IDataAttribute, IAuditEntity, ISyncEntity<long>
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
        /// Kept as text up to 1000 characters, whatever the attribute's Type.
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
        /// Nullable, so an attribute can exist apart from any type; the AssetType navigation
        /// follows this id.
        /// </summary>
        [DataMember]
        public long? AssetTypeId { get; set; }

        [DataMember]
        [ForeignKey("AssetTypeId")]
        public virtual AssetType AssetType { get; set; }
    }
}
