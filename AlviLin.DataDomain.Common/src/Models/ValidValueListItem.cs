/*
 * Describes one value in a valid value list, with a display order, an optional owning list and an
 * optional parent item, so items can form their own tree. It also carries audit fields and a
 * soft-delete flag.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using AlviLin.DataDomain.Common.Models.Auditing.Interfaces;
using AlviLin.DataDomain.Common.Sync;

namespace AlviLin.DataDomain.Common.Models
{
    [DataContract(IsReference = true, Name = "ValidValueListItem")]
    public class ValidValueListItem: IAuditEntity, ISyncEntity<long>, ISoftDelete
    {
        [DataMember]
        public long Id { get; set; }

        /// <summary>
        /// Required makes validation reject a null, empty or whitespace-only ItemValue.
        /// </summary>
        [DataMember]
        [Required]
        public string ItemValue { get; set; }

        /// <summary>
        /// ItemOrder is a plain int, and nothing here keeps its values unique or gapless.
        /// </summary>
        [DataMember]
        public int ItemOrder { get; set; }

        [DataMember]
        public long? ValidValueListId { get; set; }

        [DataMember]
        [ForeignKey("ValidValueListId")]
        public virtual ValidValueList ValidValueList { get; set; }

        /// <summary>
        /// Null marks a top-level item, while a set id links the item to ParentValidValueListItem.
        /// </summary>
        [DataMember]
        public long? ParentValidValueListItemId { get; set; }

        [DataMember]
        [ForeignKey("ParentValidValueListItemId")]
        public virtual ValidValueListItem ParentValidValueListItem { get; set; }

        [DataMember]
        public virtual ICollection<ValidValueListItem> ChildValidValueListItems { get; set; }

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
