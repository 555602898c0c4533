/*
 * Lists validation severities with fixed values: Warning 0 and Error 1.
 */
namespace AlviLin.DataDomain.Common.Models.Enums
{
    public enum ValidationMode
    {
        Warning = 0,

        Error = 1
    }
}
