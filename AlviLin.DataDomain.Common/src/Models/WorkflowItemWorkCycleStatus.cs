/*
 * Links one workflow item to one work cycle status, each through an id and a matching navigation
 * property.
 */
using AlviLin.DataDomain.Common.Models.Abstract;

namespace AlviLin.DataDomain.Common.Models
{
    public class WorkflowItemWorkCycleStatus
    {
        public long WorkCycleStatusId { get; set; }

        public WorkCycleStatus WorkCycleStatus { get; set; }

        public long WorkflowItemId { get; set; }

        public WorkflowItem WorkflowItem { get; set; }
    }
}
