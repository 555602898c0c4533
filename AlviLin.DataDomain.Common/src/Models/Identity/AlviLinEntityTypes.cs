/*
 * Lists entity type identifiers as long values; Workstream is 1, which leaves 0 without a name.
 */
namespace AlviLin.DataDomain.Common.Models.Identity
{
    public enum AlviLinEntityTypes : long
    {
        Workstream = 1
    }
}
