/*
 * Lists task events starting at TaskEntry (0), with no NotSet member.
 */
namespace AlviLin.DataDomain.Common.Models.Enums
{
    public enum TaskActionTrigger
    {
        TaskEntry,
        TaskCompleted,
        ItemGotFocus,
        ItemLostFocus,
        JobCreated
    }
}
