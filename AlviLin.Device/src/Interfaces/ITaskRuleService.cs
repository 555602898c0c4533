/*
 * Evaluates workflow task rules against a job and its task item models at set points in a task's
 * life: start, completion, item focus and unfocus, and across all events. CurrentTask holds the
 * task being worked on and ConditionProcessor exposes an AlviLinQueryBuilder.
 */
using AlviLin.DataDomain.Common.Models;
using AlviLin.DataDomain.Common.Models.Interface;
using AlviLin.Device.Models;
using AlviLin.DataDomain.DeviceDb.AlviLinQueryBuilder;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace AlviLin.Device.Interfaces
{
    public interface ITaskRuleService 
    {
        AlviLinQueryBuilder ConditionProcessor { get; }
        JobTaskModel CurrentTask { get; set; }
        /// <summary>
        /// Only the start evaluation takes callbacks: one receiving an IDataAttribute and two
        /// receiving long values, named for updating attributes and adding or deleting workflow
        /// items.
        /// </summary>
        void EvalTaskStart(JobDetailModel jobModel, ICollection<WorkflowTaskRule> taskRules, ObservableCollection<JobTaskItemModel> taskItemModels, Action<IDataAttribute> updateAttrAction, Action<long> updateAddWfItemAction, Action<long> updateDeleteWfItemAction);
        void EvalTaskCompleted(JobDetailModel jobModel, ICollection<WorkflowTaskRule> taskRules, ObservableCollection<JobTaskItemModel> taskItemModels);
        /// <summary>
        /// The focus and unfocus evaluations also take the single item concerned.
        /// </summary>
        void EvalItemFocused(JobDetailModel jobModel, ICollection<WorkflowTaskRule> taskRules, 
            ObservableCollection<JobTaskItemModel> taskItemModels, JobTaskItemModel currentItem);
        void EvalItemUnFocused(JobDetailModel jobModel, ICollection<WorkflowTaskRule> taskRules,
            ObservableCollection<JobTaskItemModel> taskItemModels, JobTaskItemModel currentItem);
        void EvalItemAllEvents(JobDetailModel jobModel, ICollection<WorkflowTaskRule> taskRules, 
            ObservableCollection<JobTaskItemModel> taskItemModels);
    }
}
