/*
 * Lists task action kinds, from NotSet (0) to Calculate (6).
 */
namespace AlviLin.DataDomain.Common.Models.Enums
{
    public enum TaskActionType
    {
        NotSet,

        Populate,

        Add,

        Remove,

        Show,

        Hide,

        Calculate
    }
}
