/*
 * Builds one date comparison for a query over Job records and attaches it to a LinqKit predicate
 * owned by the caller. The left side is always the value of the item keyed itemKey on a task keyed
 * taskKey. The right side is a literal, a job attribute, another task item or an asset attribute,
 * chosen by otherSource. For the last three sources, alternative predicates are first gathered in
 * a separate starter, ORed together, and only then joined to the caller's condition as one grouped
 * term. Task identity rests on CurrentTaskId, which the expressions read through this when they
 * are evaluated, not when they are built.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using AlviLin.DataDomain.Common.Models.JobModels;
using AlviLin.DataDomain.Common.Models;
using LinqKit;

namespace AlviLin.DataDomain.Common.AlviLinQueryBuilder
{
    public partial class JobItemExpressionBuilder : ExpressionsHelper
    {
        /// <summary>
        /// Adds one date comparison on an item of the task whose key is taskKey to condition,
        /// joined with AND when cond is "AND" in any case and with OR otherwise; otherSource picks what
        /// the item is compared with, and an empty otherSource means the fixed string value.
        /// </summary>
        internal void EvalDateCondition(ExpressionStarter<Job> condition, string cond, string taskKey, string itemKey, string value, string otherSource, QueryOperator oper)
        {

            // Both a null and an empty otherSource take this branch.
            if (string.IsNullOrEmpty(otherSource))
            {
                // ExpressionStarter<Job> is a reference type and the assignment only changes the
                // local parameter, so the caller sees the new clause only through the And/Or call
                // on the passed-in object. Like the branches below, this branch ignores the case
                // of cond.
                condition = cond.Equals("AND", StringComparison.OrdinalIgnoreCase) ? condition.And(p => p.JobItems.Any(t => t.Id == CurrentTaskId
                && t.TaskKey == taskKey
                && t.TaskItems.Any(ti => ti.WorkflowTaskItem.TaskItemKey == itemKey
                    && !string.IsNullOrEmpty(ti.Value)
                    && CompareDate(ti.Value, value, oper)))) : condition.Or(p => p.JobItems.Any(t => t.Id == CurrentTaskId
                && t.TaskKey == taskKey
                && t.TaskItems.Any(ti => ti.WorkflowTaskItem.TaskItemKey == itemKey
                    && !string.IsNullOrEmpty(ti.Value)
                    && CompareDate(ti.Value, value, oper))));
                // Returning here keeps a null otherSource from reaching the Equals calls below,
                // which would throw on it.
                return;
            }

            // orExpr collects the alternatives for the sources below: Start sets the first one,
            // each Or appends another, and only the finished group is joined to condition.
            var orExpr = PredicateBuilder.New<Job>();

            // The source name is matched ignoring case, so "job attribute" also selects this
            // branch.
            if (otherSource.Equals("Job Attribute", StringComparison.OrdinalIgnoreCase))
            {
                // First alternative: the job item whose Id is CurrentTaskId and whose key is
                // taskKey has the item with a non-empty value, and the job has an attribute whose
                // name equals value, ignoring case, with a non-empty value. CompareDate then
                // decides, with the item value on the left.
                orExpr.Start(p => p.JobItems.Any(t => t.Id == CurrentTaskId
                && t.TaskKey == taskKey
                && t.TaskItems.Any(ti => ti.WorkflowTaskItem.TaskItemKey == itemKey
                    && !string.IsNullOrEmpty(ti.Value)
                    && p.JobAttributes.Any(a => a.Name.Equals(value, StringComparison.OrdinalIgnoreCase)
                    && !string.IsNullOrEmpty(a.Value)
                    && CompareDate(ti.Value, a.Value, oper)))));
                // Fallback: when no current task with this key holds the item at all, a different
                // task with the same key may supply the item value. If the current task holds the
                // item but its value is empty, neither alternative matches and the job fails this
                // clause.
                orExpr.Or(p => !p.JobItems.Any(t => t.Id == CurrentTaskId
                && t.TaskKey == taskKey
                && t.TaskItems.Any(ti => ti.WorkflowTaskItem.TaskItemKey == itemKey))
                && p.JobItems.Any(t => t.Id != CurrentTaskId
                && t.TaskKey == taskKey
                && t.TaskItems.Any(ti => ti.WorkflowTaskItem.TaskItemKey == itemKey
                && !string.IsNullOrEmpty(ti.Value)
                && p.JobAttributes.Any(a => a.Name.Equals(value, StringComparison.OrdinalIgnoreCase)
                    && !string.IsNullOrEmpty(a.Value)
                    && CompareDate(ti.Value, a.Value, oper)))));

                // Adding orExpr as one unit keeps its ORs grouped, so with AND the result is
                // condition AND (first alternative OR fallback).
                if (cond.Equals("AND", StringComparison.OrdinalIgnoreCase))
                    condition.And(orExpr);
                else
                    condition.Or(orExpr);
                return;
            }

            if (otherSource.Equals("Task Item", StringComparison.OrdinalIgnoreCase))
            {
                // value names the other item as a task key and an item key joined by one of
                // PairSeparators; a split that gives three parts uses the first two and ignores
                // the third.
                var pair1 = value.Split(PairSeparators, StringSplitOptions.None);
                // With fewer than two parts nothing is added: the Asset Attribute test below does
                // not match this source, so the method ends with condition unchanged.
                if (pair1.Length > 1)
                {
                    // Both sides are read from job items whose Id is CurrentTaskId: the left from
                    // the one keyed taskKey, the right from the one keyed pair1[0] holding item
                    // pair1[1].
                    orExpr.Start(p => p.JobItems.Any(
                                            t => t.Id == CurrentTaskId
                                            && t.TaskKey == taskKey
                                            && t.TaskItems.Any(ti => ti.WorkflowTaskItem.TaskItemKey == itemKey
                                                && !string.IsNullOrEmpty(ti.Value)
                                                && p.JobItems.Any(y => y.Id == CurrentTaskId
                                                    && y.TaskKey == pair1[0]
                                                    && y.TaskItems.Any(a => a.WorkflowTaskItem.TaskItemKey == pair1[1]
                                                    && !string.IsNullOrEmpty(a.Value)
                                                    && CompareDate(ti.Value, a.Value, oper)))
                                            )        
                                       ));
                    // When the current task keyed taskKey lacks itemKey, the left value comes from
                    // another task with that key, while the right value is still looked up among
                    // job items with the current Id.
                    orExpr.Or(p => !p.JobItems.Any(t => t.Id == CurrentTaskId
                                           && t.TaskKey == taskKey
                                           && t.TaskItems.Any(ti => ti.WorkflowTaskItem.TaskItemKey == itemKey))
                                           && p.JobItems.Any(t => t.Id != CurrentTaskId
                                            && t.TaskKey == taskKey
                                            && t.TaskItems.Any(ti => ti.WorkflowTaskItem.TaskItemKey == itemKey
                                                && !string.IsNullOrEmpty(ti.Value)
                                                && p.JobItems.Any(y => y.Id == CurrentTaskId
                                                    && y.TaskKey == pair1[0]
                                                    && y.TaskItems.Any(a => a.WorkflowTaskItem.TaskItemKey == pair1[1]
                                                    && !string.IsNullOrEmpty(a.Value)
                                                    && CompareDate(ti.Value, a.Value, oper)))
                                            )        
                                       ));
                    // When the current task holds itemKey but no item keyed pair1[1], the left
                    // value stays on the current task and the right value comes from a job item
                    // with a different Id and key pair1[0].
                    orExpr.Or(p => p.JobItems.Any(t => t.Id == CurrentTaskId
                                           && t.TaskKey == taskKey
                                           && t.TaskItems.Any(ti => ti.WorkflowTaskItem.TaskItemKey == itemKey)
                                           && t.TaskItems.All(ti => ti.WorkflowTaskItem.TaskItemKey != pair1[1]))
                                           && p.JobItems.Any(t => t.Id == CurrentTaskId
                                            && t.TaskKey == taskKey
                                            && t.TaskItems.Any(ti => ti.WorkflowTaskItem.TaskItemKey == itemKey
                                                && !string.IsNullOrEmpty(ti.Value)
                                                && p.JobItems.Any(y => y.Id != CurrentTaskId
                                                    && y.TaskKey == pair1[0]
                                                    && y.TaskItems.Any(a => a.WorkflowTaskItem.TaskItemKey == pair1[1]
                                                    && !string.IsNullOrEmpty(a.Value)
                                                    && CompareDate(ti.Value, a.Value, oper)))
                                            )
                                       ));
                    // When the current task keyed taskKey holds neither item, both values come
                    // from other tasks. All is true for a task with no items, so an empty current
                    // task with this key reaches this alternative, but a job with no current task
                    // under taskKey does not, because Any needs one.
                    orExpr.Or(p => p.JobItems.Any(t => t.Id == CurrentTaskId
                                           && t.TaskKey == taskKey
                                           && t.TaskItems.All(ti => ti.WorkflowTaskItem.TaskItemKey != itemKey)
                                           && t.TaskItems.All(ti => ti.WorkflowTaskItem.TaskItemKey != pair1[1]))
                                           && p.JobItems.Any(t => t.Id != CurrentTaskId
                                            && t.TaskKey == taskKey
                                            && t.TaskItems.Any(ti => ti.WorkflowTaskItem.TaskItemKey == itemKey
                                                && !string.IsNullOrEmpty(ti.Value)
                                                && p.JobItems.Any(y => y.Id != CurrentTaskId
                                                    && y.TaskKey == pair1[0]
                                                    && y.TaskItems.Any(a => a.WorkflowTaskItem.TaskItemKey == pair1[1]
                                                    && !string.IsNullOrEmpty(a.Value)
                                                    && CompareDate(ti.Value, a.Value, oper)))
                                            )
                                       ));
                    // All four alternatives enter condition as a single OR group, joined by AND or
                    // OR as in the Job Attribute branch.
                    if (cond.Equals("AND", StringComparison.OrdinalIgnoreCase))
                        condition.And(orExpr);
                    else
                        condition.Or(orExpr);
                    return;
                }
            }
            // Like Task Item, value must split into two parts here: pair1[0] is matched against
            // the asset type id as text and pair1[1] against an attribute name. Any other
            // otherSource passes every test without a match and adds nothing.
            if (otherSource.Equals("Asset Attribute", StringComparison.OrdinalIgnoreCase))
            {
                var pair1 = value.Split(PairSeparators, StringSplitOptions.None);
                // A value without a separator leaves condition unchanged, and the method runs to
                // its end.
                if (pair1.Length > 1)
                {
                    // OfType<JobTask> keeps only job items of that type, which carry the
                    // JobTaskSet and Asset links. This alternative uses the asset of the task's
                    // set, with the null checks placed before any member is read. The attribute
                    // name is compared with ==, so the match is case-sensitive, unlike the job
                    // attribute lookup.
                    orExpr.Start(p =>
                                    p.JobItems.OfType<JobTask>().Any(
                                        t => t.Id == CurrentTaskId
                                        && t.TaskKey == taskKey
                                        && t.JobTaskSet != null
                                        && t.JobTaskSet.Asset != null
                                        && t.JobTaskSet.Asset.AssetTypeId.ToString() == pair1[0]
                                        && t.TaskItems.Any(ti => ti.WorkflowTaskItem.TaskItemKey == itemKey
                                            && !string.IsNullOrEmpty(ti.Value)
                                            && t.JobTaskSet.Asset.Attributes.Any(a => a.Name == pair1[1]
                                            && !string.IsNullOrEmpty(a.Value)
                                            && CompareDate(ti.Value, a.Value, oper)))
                                        )
                                   );

                    // Used only when the set exists but has no asset, in which case the task's own
                    // Asset is read. A set asset of the wrong type therefore blocks this path
                    // rather than letting the task asset be tried.
                    orExpr.Or(p =>
                                p.JobItems.OfType<JobTask>().Any(
                                    t => t.Id == CurrentTaskId
                                    && t.TaskKey == taskKey
                                    && t.JobTaskSet != null
                                    && t.JobTaskSet.Asset == null
                                    && t.Asset != null
                                    && t.Asset.AssetTypeId.ToString() == pair1[0]
                                    && t.TaskItems.Any(ti => ti.WorkflowTaskItem.TaskItemKey == itemKey
                                        && !string.IsNullOrEmpty(ti.Value)
                                        && t.Asset.Attributes.Any(a => a.Name == pair1[1]
                                        && !string.IsNullOrEmpty(a.Value)
                                        && CompareDate(ti.Value, a.Value, oper)))
                                    )
                               );

                    // Covers a task with no set at all, again reading its own Asset; together the
                    // three alternatives try the set asset first, then the task asset.
                    orExpr.Or(p =>
                                p.JobItems.OfType<JobTask>().Any(
                                      t => t.Id == CurrentTaskId
                                      && t.TaskKey == taskKey
                                      && t.JobTaskSet == null
                                      && t.Asset != null
                                      && t.Asset.AssetTypeId.ToString() == pair1[0]
                                      && t.TaskItems.Any(ti => ti.WorkflowTaskItem.TaskItemKey == itemKey
                                          && !string.IsNullOrEmpty(ti.Value)
                                          && t.Asset.Attributes.Any(a => a.Name == pair1[1]
                                          && !string.IsNullOrEmpty(a.Value)
                                          && CompareDate(ti.Value, a.Value, oper)))
                                    )
                              );

                    // The three alternatives join condition as one group, with cond choosing AND
                    // or OR as above.
                    if (cond.Equals("AND", StringComparison.OrdinalIgnoreCase))
                        condition.And(orExpr);
                    else
                        condition.Or(orExpr);
                    return;
                }
            }
        }
    }
}
