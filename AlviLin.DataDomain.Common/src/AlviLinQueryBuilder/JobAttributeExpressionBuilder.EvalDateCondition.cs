/*
 * Adds a date comparison on a named job attribute to a LinqKit predicate over jobs, joining it to
 * the caller's condition with AND or OR. With no other source, the attribute's value is compared
 * with the literal value. Otherwise, the value names a second operand held in another job
 * attribute, a task item or an asset attribute. That comparison is first built in a separate
 * predicate and then merged. In every case, CompareDate receives the job attribute's value first,
 * the other operand second, and the operator.
 */
using AlviLin.DataDomain.Common.Models;
using AlviLin.DataDomain.Common.Models.JobModels;
using LinqKit;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Linq.Expressions;
using static AlviLin.DataDomain.Common.AlviLinQueryBuilder.JobAttributeExpressionBuilder;

namespace AlviLin.DataDomain.Common.AlviLinQueryBuilder
{
    public partial class JobAttributeExpressionBuilder : ExpressionsHelper
    {
        internal void EvalDateCondition(ExpressionStarter<Job> condition, string cond, string attrName, string value, string otherSource, QueryOperator oper)
        {
            // A null or empty otherSource means value is the literal date text to compare against.
            if (string.IsNullOrEmpty(otherSource))
            {
                // Only attributes whose name matches case-insensitively and whose value is
                // non-empty qualify; any cond other than "AND" joins with OR.
                condition = cond.Equals("AND", StringComparison.OrdinalIgnoreCase) ? condition.And(p => p.JobAttributes.Any(a => a.Name.Equals(attrName, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(a.Value) && CompareDate(a.Value, value, oper))) : condition.Or(p => p.JobAttributes.Any(a => a.Name.Equals(attrName, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(a.Value) && CompareDate(a.Value, value, oper)));
            }
            else
            {
                var builder = PredicateBuilder.New<Job>();
                // Here value is the name of a second attribute on the same job, and its value
                // becomes the right-hand operand.
                if (otherSource.Equals("Job Attribute", StringComparison.OrdinalIgnoreCase))
                {
                    builder.Start(p => p.JobAttributes.Any(t => t.Name.Equals(attrName, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(t.Value) && p.JobAttributes.Any(a => a.Name.Equals(value, StringComparison.OrdinalIgnoreCase) && CompareDate(t.Value, a.Value, oper))));
                }
                else if (otherSource.Equals("Task Item", StringComparison.OrdinalIgnoreCase))
                {
                    // Value holds a task key and a task item key separated by PairSeparators. With
                    // fewer than two parts no clause is started.
                    var pair1 = value.Split(PairSeparators, StringSplitOptions.None);
                    if (pair1.Length > 1)
                    {
                        // First alternative: the current task itself has the key and carries the
                        // item with a non-empty value.
                        builder.Start(p => p.JobAttributes.Any(t => t.Name.Equals(attrName, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(t.Value) && p.JobItems.Any(a => a.Id == CurrentTaskId && a.TaskKey.Equals(pair1[0], StringComparison.OrdinalIgnoreCase) && a.TaskItems.Any(ti => ti.WorkflowTaskItem.TaskItemKey == pair1[1] && !string.IsNullOrEmpty(ti.Value) && CompareDate(t.Value, ti.Value, oper)))));
                        // Second alternative: the current task has a different key, so the item is
                        // looked up on another job item that has that key.
                        builder.Or(p => p.JobAttributes.Any(t => t.Name.Equals(attrName, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(t.Value) && p.JobItems.Any(a => a.Id == CurrentTaskId && !a.TaskKey.Equals(pair1[0], StringComparison.OrdinalIgnoreCase)) && p.JobItems.Any(a => a.Id != CurrentTaskId && a.TaskKey.Equals(pair1[0], StringComparison.OrdinalIgnoreCase) && a.TaskItems.Any(ti => ti.WorkflowTaskItem.TaskItemKey == pair1[1] && !string.IsNullOrEmpty(ti.Value) && CompareDate(t.Value, ti.Value, oper)))));
                    }
                }
                else if (otherSource.Equals("Asset Attribute", StringComparison.OrdinalIgnoreCase))
                {
                    // The first part is compared with the asset type id as text, and the second
                    // with the asset attribute name, case-sensitively.
                    var pair1 = value.Split(PairSeparators, StringSplitOptions.None);
                    if (pair1.Length > 1)
                    {
                        // Asset reached through the current task's task set, with null checks
                        // along the path.
                        builder.Start(p => p.JobAttributes.Any(t => t.Name.Equals(attrName, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(t.Value) && p.JobItems.OfType<JobTask>().Any(x => x.Id == CurrentTaskId && x.JobTaskSet != null && x.JobTaskSet.Asset != null && x.JobTaskSet.Asset.AssetTypeId.ToString() == pair1[0] && x.JobTaskSet.Asset.Attributes.Any(a => a.Name == pair1[1] && !string.IsNullOrEmpty(a.Value) && CompareDate(t.Value, a.Value, oper)))));
                        // Alternative using the asset attached directly to the current task.
                        builder.Or(p => p.JobAttributes.Any(t => t.Name.Equals(attrName, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(t.Value) && p.JobItems.OfType<JobTask>().Any(x => x.Id == CurrentTaskId && x.Asset != null && x.Asset.AssetTypeId.ToString() == pair1[0] && x.Asset.Attributes.Any(a => a.Name == pair1[1] && !string.IsNullOrEmpty(a.Value) && CompareDate(t.Value, a.Value, oper)))));
                    }
                }

                // Matching ignores case, and any value other than "and", including unknown text,
                // merges with OR.
                switch (cond.ToLowerInvariant())
                {
                    case "and":
                        condition.And(builder);
                        break;
                    case "or":
                    default:
                        condition.Or(builder);
                        break;
                }
            }
        }
    }
}
