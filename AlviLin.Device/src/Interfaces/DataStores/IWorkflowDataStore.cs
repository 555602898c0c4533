using AlviLin.DataDomain.Common.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AlviLin.Device.Interfaces.DataStores
{
    /// <summary>
    /// Keeps workflows, items, rules, pre-population attributes, workstreams and input validation
    /// rules in step with the service.
    /// </summary>
    public interface IWorkflowDataStore :  IDataStore<Workflow>
    {
        Task SyncWorkflowsDeltaSync();
        Task SyncWorkflowItemsDeltaSync();
        Task SyncWorkflowTaskRulesDeltaSync();
        Task SyncPrePopulationAttributesDeltaSync();
        Task SyncWorkstreamsDeltaSync();
        /// <summary>
        /// isManualSync defaults to false.
        /// </summary>
        Task<bool> SyncAll(bool isManualSync = false);

        /// <summary>
        /// Task to obtain all the task rules associated with a single task.
        /// </summary>
        /// <param name="taskModelId"></param>
        Task<ICollection<WorkflowTaskRule>> GetTaskRules(long? taskModelId);
        /// <summary>
        /// Unlike the other sync methods, the name here ends in Async.
        /// </summary>
        Task SyncInputValidationRulesDeltaAsync();
    }
}
