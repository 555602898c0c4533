/*
 * Lists history event kinds; four aliases share values with the base members, e.g.
 * JobStatusChanged equals Status (0) and TaskStateProcessed equals Task (4).
 */
namespace AlviLin.DataDomain.Common.Models.Auditing
{
    public enum HistoryEventType
    {
        Status,
        Assignee,
        Outcome,
        Automation,
        Task,
        JobStatusChanged = Status,
        JobAssigneeChanged = Assignee,
        JobOutComeChanged = Outcome,
        TaskStateProcessed = Task
    }
}
