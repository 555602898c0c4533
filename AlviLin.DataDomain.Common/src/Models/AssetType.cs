/*
 * Describes an asset type and its tree of subtypes. ParentAssetTypeId and ChildAssetTypes are the
 * two sides of one link, and IsReference lets the serializer write that cycle without repeating
 * objects. Ids are long here, unlike the Guid ids of assets, so sync metadata for types is keyed
 * by long.
 */
using AlviLin.DataDomain.Common.Models.Auditing.Interfaces;
using AlviLin.DataDomain.Common.Sync;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace AlviLin.DataDomain.Common.Models
{
    /// <summary>
    /// A kind of asset with the attributes every asset of the kind starts with. Types nest
    /// through ParentAssetTypeId.
    /// </summary>
    [DataContract(IsReference = true)]
    public class AssetType : IAuditEntity, ISyncEntity<long>
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// Null for a top-level type.
        /// </summary>
        [DataMember]
        public long? ParentAssetTypeId { get; set; }

        [DataMember]
        [ForeignKey("ParentAssetTypeId")]
        public virtual AssetType ParentAssetType { get; set; }

        [DataMember]
        public virtual ICollection<AssetType> ChildAssetTypes { get; set; }

        /// <summary>
        /// The attributes defined for this type, each pointing back through its AssetTypeId.
        /// </summary>
        [DataMember]
        public virtual ICollection<AssetTypeAttribute> Attributes { get; set; }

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
