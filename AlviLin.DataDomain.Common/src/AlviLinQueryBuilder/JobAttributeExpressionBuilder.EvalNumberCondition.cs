/*
 * Adds a numeric comparison on a named job attribute to a LinqKit predicate over jobs, joined with
 * AND when cond is "AND" (any case) and with OR otherwise. With no otherSource the attribute is
 * compared against the literal value. Otherwise value names the other operand: another job
 * attribute, a task item, or an asset attribute. The comparison for the other operand is built in
 * a separate predicate and then merged into condition. In every branch the job attribute's value
 * is the first argument to CompareNumber.
 */
using LinqKit;
using System;
using System.Linq;
using System.Threading.Tasks;
using AlviLin.DataDomain.Common.Models.JobModels;
using AlviLin.DataDomain.Common.Models;

namespace AlviLin.DataDomain.Common.AlviLinQueryBuilder
{
    /// <summary>
    /// Defines the search expression to query jobs based on job attributes
    /// </summary>
    public partial class JobAttributeExpressionBuilder : ExpressionsHelper
    {

        /// <summary>
        /// Evaluates the specified value for type number. 
        /// </summary>
        /// <param name="condition">The condition.</param>
        /// <param name="cond">The cond.</param>
        /// <param name="attrName">Name of the attribute.</param>
        /// <param name="value">The value.</param>
        /// <param name="otherSource">The other source.</param>
        /// <param name="oper">The oper.</param>
        internal void EvalNumberCondition(
            ExpressionStarter<Job> condition, 
            string cond, 
            string attrName,
            string value,
            string otherSource,
            QueryOperator oper)
        {
            
            // The fixed-value path requires the attribute to exist with a non-empty value before
            // CompareNumber runs, so jobs that lack it never match.
            if (String.IsNullOrEmpty(otherSource))
            {
                //evaluate job attribute values
                condition = cond.Equals("AND", StringComparison.OrdinalIgnoreCase) ? condition.And(p => p.JobAttributes.Any(a => a.Name.Equals(attrName, StringComparison.OrdinalIgnoreCase) 
                && !string.IsNullOrEmpty(a.Value) && CompareNumber(a.Value, value, oper))) :
                    condition.Or(p => p.JobAttributes.Any(a => a.Name.Equals(attrName, StringComparison.OrdinalIgnoreCase) 
                    && !string.IsNullOrEmpty(a.Value) && CompareNumber(a.Value, value, oper)));
            }
            else
            {
                // Alternatives are collected here first, so the two OR'ed task or asset paths end
                // up grouped before they join condition.
                ExpressionStarter<Job> inner = PredicateBuilder.New<Job>();

                // Here value is the name of a second attribute on the same job; both names match
                // case-insensitively.
                if (otherSource.Equals("Job Attribute", StringComparison.OrdinalIgnoreCase))
                {
                    //evaluate job attribute values
                    inner.Start(p =>
                        p.JobAttributes.Any(t => t.Name.Equals(attrName, StringComparison.OrdinalIgnoreCase) && !String.IsNullOrEmpty(t.Value) 
                        && p.JobAttributes.Any(a => a.Name.Equals(value, StringComparison.OrdinalIgnoreCase) && CompareNumber(t.Value, a.Value, oper))));

                }
                else if (otherSource.Equals("Task Item", StringComparison.OrdinalIgnoreCase))
                {
                    // Splitting value on PairSeparators yields the task key in pair1[0] and the
                    // task item key in pair1[1]; any extra pieces are ignored.
                    var pair1 = value.Split(PairSeparators, StringSplitOptions.None);

                    // A value that does not split into at least two pieces adds nothing to inner.
                    if (pair1.Length > 1)
                    {
                        // Matches a task item inside the current task (CurrentTaskId) when that
                        // task has the requested key.
                        inner.Start(p => 
                        p.JobAttributes.Any(t => t.Name.Equals(attrName, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(t.Value) &&
                        p.JobItems.Any(a => a.Id == CurrentTaskId && a.TaskKey.Equals(pair1[0], StringComparison.OrdinalIgnoreCase) &&
                        a.TaskItems.Any(ti => ti.WorkflowTaskItem.TaskItemKey == pair1[1] && !string.IsNullOrEmpty(ti.Value) && CompareNumber(t.Value, ti.Value, oper)))));

                        // If the current task has a different key, the item is looked up on any
                        // other job item with that key instead.
                        inner.Or(p =>
                        p.JobAttributes.Any(t => t.Name.Equals(attrName, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(t.Value) &&
                        p.JobItems.Any(a => a.Id == CurrentTaskId && !a.TaskKey.Equals(pair1[0], StringComparison.OrdinalIgnoreCase)) &&
                        p.JobItems.Any(a => a.Id != CurrentTaskId && a.TaskKey.Equals(pair1[0], StringComparison.OrdinalIgnoreCase) &&
                        a.TaskItems.Any(ti => ti.WorkflowTaskItem.TaskItemKey == pair1[1] && !string.IsNullOrEmpty(ti.Value) && CompareNumber(t.Value, ti.Value, oper)))));
                    }

                }
                else if (otherSource.Equals("Asset Attribute", StringComparison.OrdinalIgnoreCase))
                {
                    // pair2[0] is compared with AssetTypeId as a string and pair2[1] is the asset
                    // attribute name; both match case-sensitively.
                    var pair2 = value.Split(PairSeparators, StringSplitOptions.None);

                    if (pair2.Length > 1)
                    {
                        // This path reaches the asset through the current task's JobTaskSet, and
                        // the null checks skip tasks that lack a set or an asset.
                        inner.Start(p => p.JobAttributes.Any(t => t.Name.Equals(attrName, StringComparison.OrdinalIgnoreCase)
                        && !String.IsNullOrEmpty(t.Value) && p.JobItems.OfType<JobTask>()
                        .Any(x => x.Id == CurrentTaskId && x.JobTaskSet != null && x.JobTaskSet.Asset != null &&
                        x.JobTaskSet.Asset.AssetTypeId.ToString() == pair2[0] &&
                        x.JobTaskSet.Asset.Attributes.Any(a => a.Name == pair2[1] && !String.IsNullOrEmpty(a.Value) &&
                        CompareNumber(t.Value, a.Value, oper)))));

                        // This path takes the alternative route through the current task's own
                        // Asset, using the same type and name rules.
                        inner.Or(p => p.JobAttributes.Any(t => t.Name.Equals(attrName, StringComparison.OrdinalIgnoreCase)
                        && !String.IsNullOrEmpty(t.Value) && p.JobItems.OfType<JobTask>()
                        .Any(x => x.Id == CurrentTaskId && x.Asset != null &&
                        x.Asset.AssetTypeId.ToString() == pair2[0] &&
                        x.Asset.Attributes.Any(a => a.Name == pair2[1] && !String.IsNullOrEmpty(a.Value) &&
                        CompareNumber(t.Value, a.Value, oper)))));
                    }

                }

                // An unknown otherSource leaves inner without any clause, and it is still merged
                // here.
                if (cond.Equals("AND", StringComparison.OrdinalIgnoreCase))
                {
                    condition.And(inner);
                }
                else
                {
                    condition.Or(inner);
                }
            }
            
        }
    }
}
