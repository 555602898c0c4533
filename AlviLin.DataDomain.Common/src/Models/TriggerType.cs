/*
 * Lists trigger kinds: NotSet (0), Event (1) and Scheduled (2).
 */
namespace AlviLin.DataDomain.Common.Models
{
    public enum TriggerType
    {
        NotSet,
        Event,
        Scheduled,
    }
}
