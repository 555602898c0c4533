/*
 * Lists job events that can fire a trigger, each with a Description label.
 */
using System.ComponentModel;

namespace AlviLin.DataDomain.Common.Models
{
    public enum TriggerEventType
    {
        /// <summary>
        /// NotSet is 0, so an unassigned field of this enum reads as NotSet.
        /// </summary>
        [Description("Not Set")]
        NotSet,

        [Description("Job Status Change")]
        JobStatusChange,

        [Description("Job Assignee Change")]
        JobAssigneeChange,

        [Description("Job Outcome Change")]
        JobOutcomeChange,

        [Description("Job Task Completion")]
        JobTaskCompletion
    }
}
