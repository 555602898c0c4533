/*
 * Lists six comparison operators, from Equal (0) to LessOrEqual (5).
 */
namespace AlviLin.DataDomain.Common.AlviLinQueryBuilder
{
    public enum QueryOperator
    {
        Equal,

        NotEqual,

        Greater,

        GreaterOrEqual,

        Less,

        LessOrEqual
    }
}
