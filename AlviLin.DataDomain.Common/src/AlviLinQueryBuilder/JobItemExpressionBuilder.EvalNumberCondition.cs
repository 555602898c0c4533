/*
 * Adds a numeric comparison to a LinqKit predicate over Job, joined by AND or OR. The left side is
 * always the value of item itemKey in a task with key taskKey. otherSource picks the right side:
 * the literal value, a job attribute, another task item or an asset attribute. Text that matches
 * none of these leaves the predicate unchanged. The job attribute and task item branches prefer
 * the job item whose Id equals CurrentTaskId and fall back to other job items with the same task
 * key when the current one lacks the item. Every comparison goes through CompareNumber with oper.
 */
#pragma warning disable IDE1006 // Naming Styles
using AlviLin.DataDomain.Common.Helpers;
using AlviLin.DataDomain.Common.Models;
using AlviLin.DataDomain.Common.Models.JobModels;
using LinqKit;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace AlviLin.DataDomain.Common.AlviLinQueryBuilder
{
    public partial class JobItemExpressionBuilder : ExpressionsHelper
    {
        /// <summary>
        /// cond and otherSource are compared ignoring case, and cond must not be null because
        /// Equals is called on it. value is used directly, or as an attribute name, or is split
        /// into a pair, depending on otherSource.
        /// </summary>
        internal void EvalNumberCondition(ExpressionStarter<Job> condition, string cond, string taskKey, string itemKey, string value, string otherSource, QueryOperator oper)
        {
            // A null or empty otherSource means value is a literal number, so no second lookup is
            // needed.
            if (string.IsNullOrEmpty(otherSource))
            {
                // Only the current task is checked here, and items with an empty Value are
                // excluded before CompareNumber runs.
                condition = cond.Equals("AND", StringComparison.OrdinalIgnoreCase) ?
                    condition.And(p => p.JobItems.Any(t => CurrentTaskId == t.Id && t.TaskKey == taskKey && t.TaskItems.Any(ti => ti.WorkflowTaskItem.TaskItemKey == itemKey && !string.IsNullOrEmpty(ti.Value) && CompareNumber(ti.Value,  value, oper)))) :
                    condition.Or(p => p.JobItems.Any(t => CurrentTaskId == t.Id && t.TaskKey == taskKey && t.TaskItems.Any(ti => ti.WorkflowTaskItem.TaskItemKey == itemKey && !string.IsNullOrEmpty(ti.Value) && CompareNumber(ti.Value,  value, oper))));
            }
            else
            {
                // "AND" in any case selects And above; any other text ORs the condition. The
                // branches below compare cond ignoring case as well.
                if (otherSource.Equals("Job Attribute", StringComparison.OrdinalIgnoreCase))
                {
                    // The alternatives are collected in their own starter so they are ORed with
                    // each other first and then joined to condition as one group.
                    ExpressionStarter<Job> inner = PredicateBuilder.New<Job>();
                    // The attribute name is matched against value ignoring case, for example
                    // "Limit" also matches "limit", and the attribute needs a non-empty Value.
                    inner.Start(p => p.JobItems.Any(t => CurrentTaskId == t.Id && t.TaskKey == taskKey && t.TaskItems.Any(ti => ti.WorkflowTaskItem.TaskItemKey == itemKey && !string.IsNullOrEmpty(ti.Value)
                                && p.JobAttributes.Any(a => a.Name.Equals(value, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(a.Value) && CompareNumber(ti.Value, a.Value, oper)))));
                    // This is the fallback: it applies only when the current task has no item
                    // itemKey at all, and then it takes the item from another job item with the
                    // same taskKey.
                    inner.Or(p => !p.JobItems.Any(t => CurrentTaskId == t.Id && t.TaskKey == taskKey && t.TaskItems.Any(ti => ti.WorkflowTaskItem.TaskItemKey == itemKey)) &&
                                p.JobItems.Any(t => CurrentTaskId != t.Id && t.TaskKey == taskKey && t.TaskItems.Any(ti => ti.WorkflowTaskItem.TaskItemKey == itemKey && !string.IsNullOrEmpty(ti.Value)
                                && p.JobAttributes.Any(a => a.Name.Equals(value, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(a.Value) && CompareNumber(ti.Value, a.Value, oper)))));
                    if (cond.Equals("AND", StringComparison.OrdinalIgnoreCase))
                    {
                        // The result is discarded, so this call relies on And updating the
                        // caller's starter in place. The same holds for the Or call and for the
                        // two branches below.
                        condition.And(inner);
                    }
                    else
                    {
                        condition.Or(inner);
                    }
                }
                else if (otherSource.Equals("Task Item", StringComparison.OrdinalIgnoreCase))
                {
                    // value holds a task key and an item key. pair1[0] is the task to read and
                    // pair1[1] is its item.
                    string[] pair1 = value.Split(PairSeparators, StringSplitOptions.None);
                    // If value does not split into at least two parts, no condition is added.
                    if (pair1.Length > 1)
                    {
                        ExpressionStarter<Job> condition1 = PredicateBuilder.New<Job>();
                        // This is the first case: both items are read from the current task.
                        condition1.Start(p => p.JobItems.Any(t => CurrentTaskId == t.Id && t.TaskKey == taskKey && t.TaskItems.Any(ti => ti.WorkflowTaskItem.TaskItemKey == itemKey && !string.IsNullOrEmpty(ti.Value)
                                    && p.JobItems.Any(y => CurrentTaskId == y.Id && y.TaskKey == pair1[0] && y.TaskItems.Any(a => a.WorkflowTaskItem.TaskItemKey == pair1[1] && !string.IsNullOrEmpty(a.Value) && CompareNumber(ti.Value, a.Value, oper))))));
                        // This is the second case: the current task lacks itemKey, so the left
                        // value comes from another task with the same key, and the right value
                        // still comes from the current task.
                        condition1.Or(p => !p.JobItems.Any(t => CurrentTaskId == t.Id && t.TaskKey == taskKey && t.TaskItems.Any(ti => ti.WorkflowTaskItem.TaskItemKey == itemKey)) &&
                                    p.JobItems.Any(t => CurrentTaskId != t.Id && t.TaskKey == taskKey && t.TaskItems.Any(ti => ti.WorkflowTaskItem.TaskItemKey == itemKey && !string.IsNullOrEmpty(ti.Value)
                                    && p.JobItems.Any(y => CurrentTaskId == y.Id && y.TaskKey == pair1[0] && y.TaskItems.Any(a => a.WorkflowTaskItem.TaskItemKey == pair1[1] && !string.IsNullOrEmpty(a.Value) && CompareNumber(ti.Value, a.Value, oper))))));
                        // This is the third case: the current task has itemKey but no item
                        // pair1[1], so the right value is taken from a task that is not the
                        // current one.
                        condition1.Or(p => p.JobItems.Any(t => CurrentTaskId == t.Id && t.TaskKey == taskKey && t.TaskItems.Any(ti => ti.WorkflowTaskItem.TaskItemKey == itemKey) && t.TaskItems.All(ti => ti.WorkflowTaskItem.TaskItemKey != pair1[1])) &&
                                    p.JobItems.Any(t => CurrentTaskId == t.Id && t.TaskKey == taskKey && t.TaskItems.Any(ti => ti.WorkflowTaskItem.TaskItemKey == itemKey && !string.IsNullOrEmpty(ti.Value)
                                    && p.JobItems.Any(y => CurrentTaskId != y.Id && y.TaskKey == pair1[0] && y.TaskItems.Any(a => a.WorkflowTaskItem.TaskItemKey == pair1[1] && !string.IsNullOrEmpty(a.Value) && CompareNumber(ti.Value, a.Value, oper))))));
                        // This is the fourth case: the current task has neither item, so both
                        // values come from tasks other than the current one.
                        condition1.Or(p => p.JobItems.Any(t => CurrentTaskId == t.Id && t.TaskKey == taskKey && t.TaskItems.All(ti => ti.WorkflowTaskItem.TaskItemKey != itemKey) && t.TaskItems.All(ti => ti.WorkflowTaskItem.TaskItemKey != pair1[1])) &&
                                    p.JobItems.Any(t => CurrentTaskId != t.Id && t.TaskKey == taskKey && t.TaskItems.Any(ti => ti.WorkflowTaskItem.TaskItemKey == itemKey && !string.IsNullOrEmpty(ti.Value)
                                    && p.JobItems.Any(y => CurrentTaskId != y.Id && y.TaskKey == pair1[0] && y.TaskItems.Any(a => a.WorkflowTaskItem.TaskItemKey == pair1[1] && !string.IsNullOrEmpty(a.Value) && CompareNumber(ti.Value, a.Value, oper))))));
                        if (cond.Equals("AND", StringComparison.OrdinalIgnoreCase))
                        {
                            condition.And(condition1);
                        }
                        else
                        {
                            condition.Or(condition1);
                        }
                    }
                }
                else if (otherSource.Equals("Asset Attribute", StringComparison.OrdinalIgnoreCase))
                {
                    // pair1[0] is compared with the asset type id as text and pair1[1] is the
                    // attribute name. For example, a split giving "7" and "Capacity" matches
                    // assets whose AssetTypeId prints as 7 and that have a Capacity attribute.
                    string[] pair1 = value.Split(PairSeparators, StringSplitOptions.None);
                    if (pair1.Length > 1)
                    {
                        ExpressionStarter<Job> condition1 = PredicateBuilder.New<Job>();
                        // Only JobTask items can carry an asset. This first alternative uses the
                        // task set's asset when there is one, and the attribute name is matched
                        // with case.
                        condition1.Start(p => p.JobItems.OfType<JobTask>().Any(t => CurrentTaskId == t.Id && t.TaskKey == taskKey && t.JobTaskSet != null && t.JobTaskSet.Asset != null && t.JobTaskSet.Asset.AssetTypeId.ToString() == pair1[0]
                                    && t.TaskItems.Any(ti => ti.WorkflowTaskItem.TaskItemKey == itemKey && !string.IsNullOrEmpty(ti.Value)
                                    && t.JobTaskSet.Asset.Attributes.Any(a => a.Name == pair1[1] && !string.IsNullOrEmpty(a.Value) && CompareNumber(ti.Value, a.Value, oper)))));
                        // When the task set exists but has no asset, the asset on the task itself
                        // is used.
                        condition1.Or(p => p.JobItems.OfType<JobTask>().Any(t => CurrentTaskId == t.Id && t.TaskKey == taskKey && t.JobTaskSet != null && t.JobTaskSet.Asset == null && t.Asset != null && t.Asset.AssetTypeId.ToString() == pair1[0]
                                    && t.TaskItems.Any(ti => ti.WorkflowTaskItem.TaskItemKey == itemKey && !string.IsNullOrEmpty(ti.Value)
                                    && t.Asset.Attributes.Any(a => a.Name == pair1[1] && !string.IsNullOrEmpty(a.Value) && CompareNumber(ti.Value, a.Value, oper)))));
                        // When there is no task set, the task's own asset is used, so every
                        // combination where some asset is present is covered.
                        condition1.Or(p => p.JobItems.OfType<JobTask>().Any(t => CurrentTaskId == t.Id && t.TaskKey == taskKey && t.JobTaskSet == null && t.Asset != null && t.Asset.AssetTypeId.ToString() == pair1[0]
                                    && t.TaskItems.Any(ti => ti.WorkflowTaskItem.TaskItemKey == itemKey && !string.IsNullOrEmpty(ti.Value)
                                    && t.Asset.Attributes.Any(a => a.Name == pair1[1] && !string.IsNullOrEmpty(a.Value) && CompareNumber(ti.Value, a.Value, oper)))));
                        if (cond.Equals("AND", StringComparison.OrdinalIgnoreCase))
                        {
                            condition.And(condition1);
                        }
                        else
                        {
                            condition.Or(condition1);
                        }
                    }
                }
            }
        }
    }
}
