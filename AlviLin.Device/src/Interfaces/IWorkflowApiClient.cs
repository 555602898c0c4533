/*
 * Fetches workflow configuration from the API: workflows, workflow items, task rules,
 * pre-population attributes and input validation rules. Each comes either as a delta request
 * driven by SyncMetaData<long> entries or as a full request for records changed since a
 * lastModified time. Workflow records use long keys, unlike the Guid keys used for jobs.
 */
using AlviLin.DataDomain.Common.Models;
using AlviLin.DataDomain.Common.Models.Abstract;
using AlviLin.DataDomain.Common.Sync;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;

namespace AlviLin.Device.Interfaces
{
    public interface IWorkflowApiClient
    {
        Task<ICollection<Workflow>> GetWorkflowsDelta(IEnumerable<SyncMetaData<long>> sync);
        Task<ICollection<WorkflowItem>> GetWorkflowItemsDelta(IEnumerable<SyncMetaData<long>> sync);
        Task<ICollection<WorkflowTaskRule>> GetWorkflowTaskRulesDelta(IEnumerable<SyncMetaData<long>> sync);
        Task<ICollection<PrePopulationAttribute>> GetPrePopulationAttributesDelta(IEnumerable<SyncMetaData<long>> sync);
        Task<ICollection<InputValidationRule>> GetInputValidationRulesDelta(IEnumerable<SyncMetaData<long>> sync);
        Task<ICollection<Workflow>> GetWorkflows(DateTime lastModified);
        Task<ICollection<WorkflowItem>> GetWorkflowItems(DateTime lastModified);
        /// <summary>
        /// This variant and GetActiveWorkflowTaskRules narrow the request to the given workflow IDs
        /// as well as the lastModified time.
        /// </summary>
        Task<ICollection<WorkflowItem>> GetActiveWorkflowItems(DateTime lastModified, ICollection<long> workflowIds);
        Task<ICollection<WorkflowTaskRule>> GetWorkflowTaskRules(DateTime lastModified);
        Task<ICollection<WorkflowTaskRule>> GetActiveWorkflowTaskRules(DateTime lastModified, ICollection<long> workflowIds);
        Task<ICollection<PrePopulationAttribute>> GetPrePopulationAttributes(DateTime lastModified);
        Task<ICollection<InputValidationRule>> GetInputValidationRules(DateTime lastModified);
        }
}
