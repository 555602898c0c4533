/*
 * Lists recipient kinds, from NotSet (0) to Static (3).
 */
namespace AlviLin.DataDomain.Common.Models.Enums
{
    public enum RecipientType
    {
        NotSet,

        Contacts,

        Assignee,

        Static
    }
}
