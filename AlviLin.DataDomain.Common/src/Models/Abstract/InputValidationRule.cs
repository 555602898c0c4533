/*
 * Abstract base for rules that check an input value, stored as an entity with a long key, a
 * message, a mode, audit fields and a soft-delete flag, and optionally tied to one workflow task
 * item. The data contract keeps object references and lists ten concrete rule types, so a rule
 * held through this base type serializes and reads back as its real subclass.
 */
using AlviLin.DataDomain.Common.Models.Auditing.Interfaces;
using AlviLin.DataDomain.Common.Models.Enums;
using AlviLin.DataDomain.Common.Models.JobModels;
using AlviLin.DataDomain.Common.Models.ValidationRules;
using AlviLin.DataDomain.Common.Sync;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace AlviLin.DataDomain.Common.Models.Abstract
{
    /// <summary>
    /// IsReference = true makes the serializer write a shared rule once and refer to it by id after
    /// that, so object graphs that point back to a rule serialize without repeating or looping it.
    /// </summary>
    [DataContract(IsReference = true)]
    [KnownType(typeof(ValueRangeValidationRule))]
    [KnownType(typeof(AlphaNumericOnlyValidationRule))]
    [KnownType(typeof(AlphaOnlyValidationRule))]
    [KnownType(typeof(CompareFieldsValidationRule))]
    [KnownType(typeof(MaxLengthValidationRule))]
    [KnownType(typeof(MinLengthValidationRule))]
    [KnownType(typeof(NumbersOnlyValidationRule))]
    [KnownType(typeof(RegexValidationRule))]
    [KnownType(typeof(StringLengthValidationRule))]
    [KnownType(typeof(RequiredValidationRule))]
    public abstract class InputValidationRule : IVersionableParentEntity, ISyncEntity<long>
    {
        [DataMember]
        public long Id { get; set; }
        [DataMember]
        public string Type { get; set; }
        [DataMember]
        public string ValidationMessage { get; set; }
        [DataMember]
        public ValidationMode ValidationMode { get; set; }
        /// <summary>
        /// Nullable, so a rule can exist with no task item; the ForeignKey attribute below binds
        /// the WorkflowTaskItem navigation to this column.
        /// </summary>
        [DataMember]
        public long? WorkflowTaskItemId { get; set; }

        [DataMember]
        [ForeignKey("WorkflowTaskItemId")]
        public virtual WorkflowTaskItem WorkflowTaskItem { get; set; }
        [DataMember]
        public DateTime CreatedTime { get; set; }
        [DataMember]
        public string CreatedBy { get; set; }
        [DataMember]
        public string ModifiedBy { get; set; }
        [DataMember]
        public DateTime ModifiedTime { get; set; }

        [DataMember]
        public string Discriminator { get; set; }
        [DataMember]
        public bool IsDeleted { get; set; }
    }
}
