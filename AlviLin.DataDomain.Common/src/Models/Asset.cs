/*
 * Describes a job asset for storage and for DataContract serialization. Each foreign-key id sits
 * beside the navigation property its ForeignKey attribute names. IsReference on the contract makes
 * the serializer write each object once and refer back to it, which the parent, sub-asset and job
 * links need. Id, ModifiedTime and IsDeleted are what GetSyncMetaData reads for sync.
 */
using AlviLin.DataDomain.Common.Models.Auditing.Interfaces;
using AlviLin.DataDomain.Common.Models.JobModels;
using AlviLin.DataDomain.Common.Sync;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace AlviLin.DataDomain.Common.Models
{
    /// <summary>
    /// An asset of a job. Sub-assets hang off their parent through ParentAssetId.
    /// </summary>
    [DataContract(IsReference = true)]
    public class Asset : IAuditEntity, ISyncEntity<Guid>
    {
        [DataMember]
        public Guid Id { get; set; }

        /// <summary>
        /// Nullable, so an asset can be saved with no type.
        /// </summary>
        [DataMember]
        public long? AssetTypeId { get; set; }

        [DataMember]
        [ForeignKey("AssetTypeId")]
        public virtual AssetType AssetType { get; set; }

        [DataMember]
        public Guid? JobId { get; set; }

        [DataMember]
        [ForeignKey("JobId")]
        public virtual Job Job { get; set; }

        /// <summary>
        /// Null for a top-level asset; SubAssets is the other side of this same link.
        /// </summary>
        [DataMember]
        public Guid? ParentAssetId { get; set; }

        [DataMember]
        [ForeignKey("ParentAssetId")]
        public virtual Asset ParentAsset { get; set; }

        [DataMember]
        public virtual ICollection<Asset> SubAssets { get; set; }

        [DataMember]
        public virtual ICollection<AssetAttribute> Attributes { get; set; }

        [DataMember]
        public string CreatedBy { get; set; }
        [DataMember]
        public DateTime CreatedTime { get; set; }
        [DataMember]
        public string ModifiedBy { get; set; }
        [DataMember]
        public DateTime ModifiedTime { get; set; }

        /// <summary>
        /// Sent in sync metadata, so a deletion travels as a flag on the record.
        /// </summary>
        [DataMember]
        public bool IsDeleted { get; set; }
    }
}
