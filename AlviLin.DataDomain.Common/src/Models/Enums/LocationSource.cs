/*
 * Lists how a location was obtained, numbered 0 to 3 in declaration order.
 */
namespace AlviLin.DataDomain.Common.Models.Enums
{
    public enum LocationSource
    {
        LocationServiceProvider,
        ManualEntry,
        Application,
        ClientProvided
    }
}
