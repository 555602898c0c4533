/*
 * Describes one ordered rule on a workflow task: its kind and trigger as enums, the task item key
 * it refers to, a condition held as text, and a collection of actions, with audit fields and soft
 * delete.
 */
using AlviLin.DataDomain.Common.Models.Abstract;
using AlviLin.DataDomain.Common.Models.Auditing.Interfaces;
using AlviLin.DataDomain.Common.Models.Enums;
using AlviLin.DataDomain.Common.Sync;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AlviLin.DataDomain.Common.Models
{
    [DataContract(IsReference = true, Name = "WorkflowTaskRule")]
    public class WorkflowTaskRule : IVersionableParentEntity, IAuditEntity, ISyncEntity<long>, ISoftDelete
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public int Sequence { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public TaskRuleType TaskRuleType { get; set; }

        [DataMember]
        public TaskRuleTrigger TaskRuleTrigger { get; set; }

        [DataMember]
        public string TaskItemKey { get; set; }

        /// <summary>
        /// Condition is free text, and nothing in this class parses or checks it.
        /// </summary>
        [DataMember]
        public string Condition { get; set; }

        [DataMember]
        public string CreatedBy { get; set; }

        [DataMember]
        public DateTime CreatedTime { get; set; }

        [DataMember]
        public string ModifiedBy { get; set; }

        [DataMember]
        public DateTime ModifiedTime { get; set; }

        /// <summary>
        /// Unlike the nullable foreign keys elsewhere, this id is a non-nullable long, so a rule
        /// always carries a task id, which is 0 when unset.
        /// </summary>
        [DataMember]
        public long WorkflowTask_Id { get; set; }

        [DataMember]
        public virtual WorkflowTask WorkflowTask { get; set; }

        /// <summary>
        /// Actions is not initialised and stays null until it is assigned or loaded.
        /// </summary>
        [DataMember]
        public virtual ICollection<WorkflowTaskRuleAction> Actions { get; set; }

        [DataMember]
        public bool IsDeleted { get; set; }
    }
}
