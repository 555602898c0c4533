/*
 * Lists task events that can fire a rule, each with a display label.
 */
using System.ComponentModel;

namespace AlviLin.DataDomain.Common.Models.Enums
{
    public enum TaskRuleTrigger
    {
        [Description("Not Set")]
        NotSet,

        [Description("Task Start")]
        TaskEntry,

        [Description("Task Completed")]
        TaskCompleted,

        [Description("Task Item Got Focus")]
        ItemGotFocus,

        [Description("Task Item Lost Focus")]
        ItemLostFocus,

        [Description("Job Created")]
        JobCreated,

        [Description("All Events")]
        AllEvents
    }
}
