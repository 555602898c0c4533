/*
 * Evaluates a task's workflow rules against its job when the task is entered or completed, and
 * when an item gains or loses focus. Every entry point goes through one loop. That loop filters
 * the rules by trigger and item key, orders them by Sequence, copies the entered values into the
 * task items, tests each condition through the query builder and then applies the rule's actions.
 * Actions change item visibility and values on the item models directly. Attribute updates and
 * workflow item additions or deletions go to callbacks stored at task entry, and status and
 * assignee choices are recorded on CurrentTask, which must be set before any evaluation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using AlviLin.DataDomain.Common.Helpers;
using AlviLin.DataDomain.Common.Models;
using AlviLin.DataDomain.Common.Models.Abstract;
using AlviLin.DataDomain.Common.Models.Enums;
using AlviLin.DataDomain.Common.Models.Interface;
using AlviLin.DataDomain.Common.Models.JobModels;
using AlviLin.DataDomain.Common.Models.RuleActions;
using AlviLin.DataDomain.DeviceDb.AlviLinQueryBuilder;
using AlviLin.Device.Foundation.Converters;
using AlviLin.Device.Interfaces;
using AlviLin.Device.Interfaces.Logging;
using AlviLin.Device.Models;

namespace AlviLin.Device.Services
{
    /// <summary>
    /// Runs the workflow task rules of the open task. A rule fires on its own trigger and on every
    /// event when its trigger is AllEvents; item focus rules fire only for the item the rule names.
    /// A rule with a condition fires only when its condition matches the job, read with the values
    /// the user has entered so far. The callbacks given at task start serve the whole task.
    /// </summary>
    public class TaskRuleService : ITaskRuleService
    {
        private readonly IDeviceDbContextService _dbContextService;
        private readonly IAuthenticationService _authenticationService;
        private readonly INLogger _logger;
        /// <summary>
        /// Stored by EvalTaskStart and kept until the next task start; before then every invocation
        /// is null-conditional, so those actions do nothing.
        /// </summary>
        private Action<IDataAttribute> _updateAttrAction;
        private Action<long> _addWfItemAction;
        private Action<long> _deleteWfItemAction;

        public TaskRuleService(IDeviceDbContextService dbContextService, IAuthenticationService authenticationService,
            IAlviLinLoggingService loggingService)
        {
            _dbContextService = dbContextService;
            _authenticationService = authenticationService;
            _logger = loggingService.GetLogger(GetType());
            // The query builder is created once with the context and user known at construction;
            // EvalRules refreshes both before each run.
            ConditionProcessor = new AlviLinQueryBuilder(dbContextService.DbContext, authenticationService.CurrentUser);
        }

        public AlviLinQueryBuilder ConditionProcessor { get; }
        public JobTaskModel CurrentTask { get; set; }

        public void EvalTaskStart(JobDetailModel jobModel, ICollection<WorkflowTaskRule> taskRules, ObservableCollection<JobTaskItemModel> taskItemModels,
            Action<IDataAttribute> updateAttrAction, Action<long> updateAddWfItemAction, Action<long> updateDeleteWfItemAction)
        {
            // The callbacks are stored before evaluation because TaskEntry rules may already call
            // them.
            _updateAttrAction = updateAttrAction;
            _addWfItemAction = updateAddWfItemAction;
            _deleteWfItemAction = updateDeleteWfItemAction;
            EvalRules(jobModel, taskRules, taskItemModels, TaskRuleTrigger.TaskEntry, null);
        }

        public void EvalTaskCompleted(JobDetailModel jobModel, ICollection<WorkflowTaskRule> taskRules, ObservableCollection<JobTaskItemModel> taskItemModels)
        {
            EvalRules(jobModel, taskRules, taskItemModels, TaskRuleTrigger.TaskCompleted, null);
        }

        public void EvalItemFocused(JobDetailModel jobModel, ICollection<WorkflowTaskRule> taskRules, ObservableCollection<JobTaskItemModel> taskItemModels, JobTaskItemModel currentItem)
        {
            EvalRules(jobModel, taskRules, taskItemModels, TaskRuleTrigger.ItemGotFocus, currentItem);
        }

        public void EvalItemUnFocused(JobDetailModel jobModel, ICollection<WorkflowTaskRule> taskRules, ObservableCollection<JobTaskItemModel> taskItemModels, JobTaskItemModel currentItem)
        {
            EvalRules(jobModel, taskRules, taskItemModels, TaskRuleTrigger.ItemLostFocus, currentItem);
        }

        /// <summary>
        /// The trigger passed is AllEvents itself, so only rules whose trigger is AllEvents run
        /// here.
        /// </summary>
        public void EvalItemAllEvents(JobDetailModel jobModel, ICollection<WorkflowTaskRule> taskRules, ObservableCollection<JobTaskItemModel> taskItemModels)
        {
            EvalRules(jobModel, taskRules, taskItemModels, TaskRuleTrigger.AllEvents, null);
        }

        private void EvalRules(JobDetailModel jobModel, ICollection<WorkflowTaskRule> taskRules, ICollection<JobTaskItemModel> items, TaskRuleTrigger trigger, JobTaskItemModel currentItem)
        {
            var job = jobModel?.Job;
            // If any of these is missing, the call returns without running any rule.
            if (job == null || CurrentTask?.Task == null || taskRules == null || items == null)
                return;

            // Refreshed on every call, so conditions query the current database context, user and
            // open task.
            ConditionProcessor.AlviLinDataContext = _dbContextService.DbContext;
            ConditionProcessor.CurrentUser = _authenticationService.CurrentUser;
            ConditionProcessor.CurrentTaskId = CurrentTask.Task.Id;

            // Example: on ItemGotFocus for item key "A", a rule keyed "a" or with no key runs, and
            // a rule keyed "B" does not. With no current item, every rule for the trigger runs
            // whatever its key.
            var rules = taskRules.Where(r => !r.IsDeleted && (r.TaskRuleTrigger == trigger || r.TaskRuleTrigger == TaskRuleTrigger.AllEvents)
                    && (currentItem == null || string.IsNullOrEmpty(r.TaskItemKey) || r.TaskItemKey.Equals(currentItem.TaskItemKey, StringComparison.OrdinalIgnoreCase)))
                .OrderBy(r => r.Sequence).ToList();
            // Rules run in Sequence order, so each one sees the item values and visibility left by
            // the rules before it.
            foreach (var rule in rules)
            {
                // A failing rule is logged and skipped, and the remaining rules still run.
                try
                {
                    // The entered values go into the task's items first, so the condition reads
                    // them, as well as any value an earlier rule populated.
                    foreach (var taskItem in CurrentTask.Task.TaskItems ?? new List<JobTaskItem>())
                    {
                        // Task items are matched to models by Id; an item with no model, or a
                        // model with no ItemValue, keeps its stored value.
                        var model = items.FirstOrDefault(m => m.Id == taskItem.Id);
                        if (model?.ItemValue != null)
                            taskItem.Value = model.ItemValue.Value;
                    }
                    // An empty or blank condition always matches; otherwise the condition is
                    // tested against a one-element queryable holding only this job.
                    var isMatch = string.IsNullOrWhiteSpace(rule.Condition) || ConditionProcessor.IsMatch(new[] { job }.AsQueryable(), rule.Condition);
                    _logger.Debug($"Task rule '{rule.Name}' ({rule.TaskRuleType}) on {trigger}: {(isMatch ? "matched" : "not matched")}");
                    // Deleted actions are skipped; a rule with no action list only logs its
                    // result.
                    foreach (var action in rule.Actions?.Where(a => !a.IsDeleted) ?? Enumerable.Empty<WorkflowTaskRuleAction>())
                        ApplyAction(action, isMatch, job, items);
                }
                catch (Exception e)
                {
                    _logger.Error($"Task rule '{rule.Name}' failed: {e}");
                }
            }
        }

        private void ApplyAction(WorkflowTaskRuleAction action, bool isMatch, Job job, ICollection<JobTaskItemModel> items)
        {
            // Only a toggle acts when its condition does not match: it then hides its item.
            if (action is ToggleVisibilityWorkflowTaskRuleAction toggle)
            {
                // A key that matches no item makes the toggle do nothing at all, including no
                // population.
                var model = FindItem(items, toggle.WorkflowTaskItemKeyToToggle);
                if (model == null)
                    return;
                // The item is shown when the condition matches and hidden when it does not.
                model.IsVisible = isMatch;
                // The item is populated when it is shown, or when it is hidden if PrePopulateOnHide
                // is set.
                if (toggle.DataSource != DataSource.NotSet && isMatch != toggle.PrePopulateOnHide)
                {
                    // The toggle's source settings are copied into a one-off populate action that
                    // targets the toggled item itself. With PrePopulateOnHide false this happens
                    // on a match; with it true, on a non-match.
                    Populate(new PopulateWorkflowTaskRuleAction
                    {
                        DataSource = toggle.DataSource, SourceAssetTypeId = toggle.SourceAssetTypeId, SourceAttribute = toggle.SourceAttribute,
                        SourceAssignedUserProperty = toggle.SourceAssignedUserProperty, SourceJobContactProperty = toggle.SourceJobContactProperty,
                        SourceJobLocationProperty = toggle.SourceJobLocationProperty, SourceJobOrganisationProperty = toggle.SourceJobOrganisationProperty,
                        SourceWorkflowTaskItemKey = toggle.SourceWorkflowTaskItemKey, SourceStaticValue = toggle.SourceStaticValue,
                        SourceExpression = toggle.SourceExpression, PrePopulationTarget = DataTarget.TaskItem,
                        TargetWorkflowTaskItemKey = toggle.WorkflowTaskItemKeyToToggle
                    }, job, items);
                }
                return;
            }
            if (!isMatch)
                return;

            switch (action)
            {
                // Add and delete only pass the workflow item id to the stored callback; an action
                // without an id is ignored.
                case AddWorkflowTaskRuleAction add when add.WorkflowItemToAddId.HasValue:
                    _addWfItemAction?.Invoke(add.WorkflowItemToAddId.Value);
                    break;
                case DeleteWorkflowTaskRuleAction delete when delete.WorkflowItemToDeleteId.HasValue:
                    _deleteWfItemAction?.Invoke(delete.WorkflowItemToDeleteId.Value);
                    break;
                // When no item has the key, the pattern fails, no later case fits, and the action
                // does nothing.
                case HideWorkflowTaskRuleAction hide when FindItem(items, hide.WorkflowTaskItemKeyToHide) is JobTaskItemModel hidden:
                    hidden.IsVisible = false;
                    break;
                case ShowWorkflowTaskRuleAction show when FindItem(items, show.WorkflowTaskItemKeyToShow) is JobTaskItemModel shown:
                    shown.IsVisible = true;
                    break;
                // Job status and assignee are applied by the store when the task is completed.
                case ChangeStatusWorkflowTaskRuleAction status:
                    // The id is formatted into a string before it is stored.
                    CurrentTask.JobStatusId = $"{status.WorkCycleStatusId}";
                    break;
                case ChangeAssigneeWorkflowTaskRuleAction assignee:
                    CurrentTask.JobAssigneeId = assignee.UserId;
                    break;
                case PopulateWorkflowTaskRuleAction populate:
                    Populate(populate, job, items);
                    break;
            }
        }

        private void Populate(PopulateWorkflowTaskRuleAction action, Job job, ICollection<JobTaskItemModel> items)
        {
            // A source with no value leaves every target unchanged rather than clearing it.
            var value = GetSourceValue(action, job, items);
            if (value == null)
                return;

            switch (action.PrePopulationTarget)
            {
                case DataTarget.TaskItem:
                    var model = FindItem(items, action.TargetWorkflowTaskItemKey);
                    if (model != null)
                        SetItemValue(model, value);
                    break;
                case DataTarget.JobAttribute:
                    // The attribute is matched by name, ignoring case. If nothing matches, or the
                    // attribute list is null, UpdateAttribute receives null and does nothing.
                    UpdateAttribute(job.JobAttributes?.FirstOrDefault(a => a.Name.Equals(action.TargetAttribute?.Name, StringComparison.OrdinalIgnoreCase)), value);
                    break;
                case DataTarget.AssetAttribute:
                    // The attribute is looked up on the first asset FindAsset returns for the
                    // target asset type.
                    UpdateAttribute(FindAsset(job, action.TargetAssetTypeId)?.Attributes?.FirstOrDefault(a => a.Name.Equals(action.TargetAttribute?.Name, StringComparison.OrdinalIgnoreCase)), value);
                    break;
            }
        }

        private string GetSourceValue(PopulateWorkflowTaskRuleAction action, Job job, ICollection<JobTaskItemModel> items)
        {
            switch (action.DataSource)
            {
                case DataSource.AssetAttribute:
                    return FindAsset(job, action.SourceAssetTypeId)?.Attributes?.FirstOrDefault(a => a.Name.Equals(action.SourceAttribute?.Name, StringComparison.OrdinalIgnoreCase))?.Value;
                case DataSource.JobNumber:
                    return $"{job.Number}";
                case DataSource.JobAssignedUser:
                    // The named property is read by reflection from the job's assigned user and
                    // turned into text.
                    return GetProperty(job.AssignedUser, action.SourceAssignedUserProperty);
                case DataSource.JobOrganisation:
                    return GetProperty(job.Workstream?.WorkstreamOrganisation, action.SourceJobOrganisationProperty);
                case DataSource.JobLocation:
                    // Only the job's first location is read, and the same holds for the first
                    // contact below.
                    return GetProperty(job.JobLocations?.FirstOrDefault(), action.SourceJobLocationProperty);
                case DataSource.JobContacts:
                    return GetProperty(job.JobContacts?.FirstOrDefault(), action.SourceJobContactProperty);
                case DataSource.JobAttribute:
                    return job.JobAttributes?.FirstOrDefault(a => a.Name.Equals(action.SourceAttribute?.Name, StringComparison.OrdinalIgnoreCase))?.Value;
                // The open task is excluded from the fallback search because its current answers
                // live in the models; in other tasks, only a non-empty value with the same key,
                // ignoring case, is taken.
                case DataSource.TaskItem:
                    // An item of the open task first, else the answer in another task of the job.
                    return FindItem(items, action.SourceWorkflowTaskItemKey)?.ItemValue?.Value
                        ?? job.JobItems?.Where(t => t.Id != CurrentTask.Task.Id && t.TaskItems != null).SelectMany(t => t.TaskItems)
                            .FirstOrDefault(ti => !string.IsNullOrEmpty(ti.Value) && (ti.TaskItemKey ?? "").Equals(action.SourceWorkflowTaskItemKey, StringComparison.OrdinalIgnoreCase))?.Value;
                case DataSource.StaticValue:
                    return action.SourceStaticValue;
                case DataSource.Expression:
                    // A blank expression gives null instead of being passed to the parser.
                    return string.IsNullOrWhiteSpace(action.SourceExpression) ? null : new ExpressionParser().CalculateExpression(action.SourceExpression);
                case DataSource.JobDescription:
                    return job.Description;
                // Any other source gives null, so Populate leaves its target unchanged.
                default:
                    return null;
            }
        }

        private void UpdateAttribute(IDataAttribute attribute, string value)
        {
            if (attribute == null)
                return;
            // The value is set before the callback runs, so the callback receives the updated
            // attribute.
            attribute.Value = value;
            _updateAttrAction?.Invoke(attribute);
        }

        /// <summary>
        /// The asset of the open task, or of its task set, or the parent of either, of the given
        /// asset type (any type when none is given).
        /// </summary>
        private Asset FindAsset(Job job, long? assetTypeId)
        {
            var task = CurrentTask.Task;
            // For a task, its loaded task set is used, else the job item found by JobTaskSetId; a
            // task set being worked on has no set here.
            var set = task is JobTask jt ? jt.JobTaskSet ?? job.JobItems?.FirstOrDefault(a => a.Id == jt.JobTaskSetId) : null;
            // Candidates are tried in order: task asset, its parent, set asset, its parent.
            // Example: with a type id given, a task asset of another type is skipped and its
            // parent is tried next; with no id, the task's own asset wins when present.
            return new[] { task.Asset, task.Asset?.ParentAsset, set?.Asset, set?.Asset?.ParentAsset }
                .FirstOrDefault(a => a != null && (assetTypeId == null || a.AssetTypeId == assetTypeId));
        }

        private static JobTaskItemModel FindItem(IEnumerable<JobTaskItemModel> items, string taskItemKey)
        {
            // An empty or null key finds nothing; otherwise the first model whose key matches,
            // ignoring case, is returned.
            return string.IsNullOrEmpty(taskItemKey) ? null : items.FirstOrDefault(m => taskItemKey.Equals(m.TaskItemKey, StringComparison.OrdinalIgnoreCase));
        }

        private static string GetProperty(object source, string propertyName)
        {
            if (source == null || string.IsNullOrEmpty(propertyName))
                return null;
            // The name is matched ignoring case among public instance properties; an unknown name
            // or a null value gives null.
            var property = source.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            return property?.GetValue(source)?.ToString();
        }

        /// <summary>
        /// Writes a value as the item's own control would: a status, user or list entry is
        /// selected, a date also sets the date shown.
        /// </summary>
        private static void SetItemValue(JobTaskItemModel model, string value)
        {
            // Type names are compared upper-cased, so "JobStatus" matches "JOBSTATUS"; a missing
            // control type gives an empty name that matches none.
            var type = model.DisplayedControlType?.Name?.ToUpperInvariant() ?? "";
            // A status matches when its id formatted as text equals the value; a user's id must
            // match exactly.
            var status = type == "JOBSTATUS" ? model.JobStatuses?.FirstOrDefault(s => $"{s.Id}" == value) : null;
            var user = type == "JOBASSIGNEE" ? model.UserLookup?.FirstOrDefault(u => u.Id == value) : null;
            // List entries are tried for every control type and match their value ignoring case.
            var listItem = model.ValidValueListItems?.FirstOrDefault(i => string.Equals(i.ItemValue, value, StringComparison.OrdinalIgnoreCase));
            // Precedence is status, then user, then list entry; only when none matches is the raw
            // text written.
            if (status != null)
                model.JobStatus = status;
            else if (user != null)
                model.SelectedUser = user;
            else if (listItem != null)
                model.SelectedItem = listItem;
            else
            {
                model.ItemValue.Value = value;
                // A selection made earlier would otherwise replace this value on completion.
                if (!string.IsNullOrEmpty(model.SelectedValue))
                    model.SelectedValue = value;
                if (type == "DATEPICKER")
                {
                    // A value that does not parse leaves DateValue null, and so DateDisplay null
                    // too.
                    model.DateValue = DateValueConverter.ConvertToLocalDate(value);
                    model.DateDisplay = model.DateValue?.ToString("dd-MM-yyyy");
                }
            }
        }
    }
}
