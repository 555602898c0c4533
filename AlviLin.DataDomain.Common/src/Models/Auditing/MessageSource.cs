/*
 * Lists message origins, starting at NotSet (0); Mobile_Phone is an alias of Device (1).
 */
namespace AlviLin.DataDomain.Common.Models.Auditing
{
    public enum MessageSource
    {
        NotSet,
        Device,
        WebApp,
        Integration,
        Api,
        Mobile_Phone = Device
    }
}
