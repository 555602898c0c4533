/*
 * Defines the lifecycle states of a task, with NotSet as the default value zero; the members after
 * ReconnectRequired are aliases, so NONE equals NotSet and TaskError equals IncompleteError (5).
 */
namespace AlviLin.DataDomain.Common.Models.Enums
{
    /// <summary>
    /// Lifecycle state of a task; NotSet is the default.
    /// </summary>
    public enum TaskState
    {
        NotSet,

        NotStarted,

        Complete,

        InProgress,

        CompletedWithWarning,

        IncompleteError,

        Added,

        Deleted,

        Synchronized,

        Draft,

        Created,

        Passed,

        Failed,

        RequireUpgrade,

        ReconnectRequired,

        /// <summary>
        /// Aliases add no new values, so ToString on a shared value may give either name.
        /// </summary>
        NONE = NotSet,

        NOTSTARTED = NotStarted,

        INPROGRESS = InProgress,

        TaskCompleted = Complete,

        TaskWarning = CompletedWithWarning,

        TaskError = IncompleteError
    }
}
