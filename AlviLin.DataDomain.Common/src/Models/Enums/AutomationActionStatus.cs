/*
 * Lists automation action states, from NotStarted (0) to Retry (4).
 */
namespace AlviLin.DataDomain.Common.Models.Enums
{
    public enum AutomationActionStatus
    {
        NotStarted,
        InProgress,
        Completed,
        Error,
        Retry
    }
}
