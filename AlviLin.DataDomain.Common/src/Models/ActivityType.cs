/*
 * Lists application and task start and exit activities; the last four members alias the first
 * four, e.g. JobTask_StopWork equals TaskExit (3).
 */
namespace AlviLin.DataDomain.Common.Models
{
    public enum ActivityType
    {
        ApplicationStart,
        TaskStart,
        ApplicationExit,
        TaskExit,
        ApplicationOpened = ApplicationStart,
        JobTask_StartWork = TaskStart,
        Exit = ApplicationExit,
        JobTask_StopWork = TaskExit
    }
}
