/*
 * Lists comparison operations from NotSet (0) to Between (7); None is an alias of NotSet.
 */
namespace AlviLin.DataDomain.Common.Models.Enums
{
    public enum CompareOperation
    {
        NotSet,
        Equals,
        NotEquals,
        GreaterThan,
        GreaterThanEqualTo,
        LessThan,
        LessThanEqualTo,
        Between,
        None = NotSet
    }
}
