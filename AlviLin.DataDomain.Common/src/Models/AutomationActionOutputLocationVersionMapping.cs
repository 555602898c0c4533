/*
 * Maps one value taken from a source into one address component for an automation output.
 * DataSource holds an AutomationAddressDataSource value beside several Source fields: a task key
 * and property, an asset type and attribute, a job location property, a workflow task item key and
 * a static value. None of them is Required.
 */
using AlviLin.DataDomain.Common.Models.Auditing.Interfaces;
using AlviLin.DataDomain.Common.Models.Enums;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace AlviLin.DataDomain.Common.Models
{
    public class AutomationActionOutputLocationVersionMapping : IAuditEntity
    {
        [DataMember]
        public long Id { get; set; }
        [DataMember]
        public long? AutomationActionOutputId { get; set; }
        /// <summary>
        /// Nullable key, so a mapping row can exist without an output; ForeignKey binds the
        /// navigation to it.
        /// </summary>
        [DataMember]
        [ForeignKey("AutomationActionOutputId")]
        public virtual AutomationActionOutput AutomationActionOutput { get; set; }
        [DataMember]
        public string SourceTaskKey { get; set; }
        [DataMember]
        public string SourceTaskProperty { get; set; }
        [DataMember]
        public AutomationAddressDataSource DataSource { get; set; }
        [DataMember]
        public long? SourceAssetTypeId { get; set; }
        /// <summary>
        /// Same pattern: the optional SourceAssetTypeId drives this navigation.
        /// </summary>
        [DataMember]
        [ForeignKey("SourceAssetTypeId")]
        public virtual AssetType SourceAssetType { get; set; }
        [DataMember]
        public string SourceAttributeName { get; set; }
        [DataMember]
        public string SourceJobLocationProperty { get; set; }
        [DataMember]
        public string SourceWorkflowTaskItemKey { get; set; }
        [DataMember]
        public string SourceStaticValue { get; set; }
        [DataMember]
        public AddressComponents AddressComponentTarget { get; set; }
        /// <summary>
        /// Unlike AutomationAction and AutomationActionOutput, the audit fields here are marked
        /// DataMember.
        /// </summary>
        [DataMember]
        public string CreatedBy { get; set; }
        [DataMember]
        public DateTime CreatedTime { get; set; }
        [DataMember]
        public string ModifiedBy { get; set; }
        [DataMember]
        public DateTime ModifiedTime { get; set; }
    }
}
