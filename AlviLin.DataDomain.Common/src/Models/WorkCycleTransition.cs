/*
 * Records one directed step from a status, held by id and navigation, to another status id.
 */
namespace AlviLin.DataDomain.Common.Models
{
    public class WorkCycleTransition
    {
        public long WorkCycleStatusId { get; set; }

        public virtual WorkCycleStatus WorkCycleStatus { get; set; }

        public long WorkCycleStatusToId { get; set; }
    }
}
