/*
 * Links one TriggerEventType value to an automation action, so an action can list several events
 * that start it.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace AlviLin.DataDomain.Common.Models
{
    public class AutomationActionTriggerEventType
    {
        [DataMember]
        public long Id { get; set; }
        [DataMember]
        public TriggerEventType TriggerEventType { get; set; }
        /// <summary>
        /// Nullable, so a row may exist without its action.
        /// </summary>
        [DataMember]
        public long? AutomationActionId { get; set; }
        [DataMember]
        [ForeignKey("AutomationActionId")]
        public virtual AutomationAction AutomationAction { get; set; }

    }
}
