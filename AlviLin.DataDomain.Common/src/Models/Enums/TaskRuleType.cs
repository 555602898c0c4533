/*
 * Lists task rule kinds, each with a display label.
 */
using System.ComponentModel;

namespace AlviLin.DataDomain.Common.Models.Enums
{
    public enum TaskRuleType
    {
        [Description("Not Set")]
        NotSet,

        [Description("Populate")]
        Populate,

        [Description("Add Task/Task Set")]
        Add,

        [Description("Delete Task/Task Set")]
        Remove,

        /// <summary>
        /// Hide (4) comes before Show (5), the reverse of TaskActionType, where Show is 4 and Hide
        /// is 5; numeric casts between the two swap them.
        /// </summary>
        [Description("Hide Task Item")]
        Hide,

        [Description("Show Task Item")]
        Show,

        [Description("Change Status")]
        ChangeStatus,

        [Description("Change Assignee")]
        ChangeAssignee,

        [Description("Toggle Visibility & Populate")]
        ToggleVisibilityAndPopulate
    }
}
