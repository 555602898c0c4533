/*
 * Abstract base for actions that belong to a workflow task rule, linked to their rule through
 * WorkflowTaskRuleId. The KnownType list lets the data-contract serializer read and write the
 * listed subclasses when only this base type is declared. IsReference writes an instance reached
 * more than once, such as the shared parent rule, as a single reference rather than as repeated
 * copies.
 */
using AlviLin.DataDomain.Common.Models.Auditing.Interfaces;
using AlviLin.DataDomain.Common.Sync;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace AlviLin.DataDomain.Common.Models.Abstract
{
    [KnownType(typeof(RuleActions.ChangeAssigneeWorkflowTaskRuleAction))]
    [KnownType(typeof(RuleActions.PopulateWorkflowTaskRuleAction))]
    [KnownType(typeof(RuleActions.ShowWorkflowTaskRuleAction))]
    [KnownType(typeof(RuleActions.AddWorkflowTaskRuleAction))]
    [DataContract(IsReference = true)]
    [KnownType(typeof(RuleActions.DeleteWorkflowTaskRuleAction))]
    [KnownType(typeof(RuleActions.HideWorkflowTaskRuleAction))]
    [KnownType(typeof(RuleActions.ChangeStatusWorkflowTaskRuleAction))]
    public abstract class WorkflowTaskRuleAction : IVersionableParentEntity, IAuditEntity, ISyncEntity<long>, ISoftDelete
    {
        #region Columns
        [DataMember]
        public Int64 Id { get; set; }
        [DataMember]
        public String Type { get; set; }
        [DataMember]
        public Int64 WorkflowTaskRuleId { get; set; }
        #endregion

        #region Relations
        /// <summary>
        /// The ForeignKey attribute makes WorkflowTaskRuleId the key column for this navigation, so
        /// the id and the object must refer to the same rule.
        /// </summary>
        [DataMember]
        [ForeignKey(nameof(WorkflowTaskRuleId))]
        public virtual WorkflowTaskRule WorkflowTaskRule { get; set; }
        #endregion

        #region Custom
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
        #endregion
    }
}
