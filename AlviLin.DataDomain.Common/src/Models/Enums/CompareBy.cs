/*
 * Lists what a comparison measures; Number is an alias of Value (0).
 */
namespace AlviLin.DataDomain.Common.Models.Enums
{
    public enum CompareBy
    {
        Value,
        Length,
        Date,
        Number = Value
    }
}
