using AlviLin.DataDomain.Common.AlviLinQueryBuilder.Models;
using AlviLin.DataDomain.Common.Enums;
using AlviLin.DataDomain.Common.Exceptions;
using AlviLin.DataDomain.Common.Models.Identity;
using AlviLin.DataDomain.Common.Models.JobModels;
using LinqKit;
using System;

namespace AlviLin.DataDomain.Common.AlviLinQueryBuilder
{
    /// <summary>
    /// Builds job filters from rule trees. A leaf rule's field names a job attribute ("Priority")
    /// or a task item ("taskKey[->]itemKey"). Its value is a literal, or "source[->]name" to compare
    /// with another value of the job, where source is "Job Attribute" (name is the attribute),
    /// "Task Item" (name is "taskKey[pair]itemKey") or "Asset Attribute" (name is
    /// "assetTypeId[pair]attributeName").
    /// </summary>
    public class AlviLinQueryExpressionBuilder : AbstractExpressionBuilder
    {
        private readonly AlviLinUser _user;

        /// <summary>
        /// The task just submitted; task items and assets are read from it first.
        /// </summary>
        public Guid CurrentTaskId { get; set; }

        public AlviLinQueryExpressionBuilder(AlviLinUser user, Guid currentTask) : base(user)
        {
            _user = user;
            CurrentTaskId = currentTask;
        }

        public override void EvalComplexRule(QueryFilterRule rule, string cond, ExpressionStarter<Job> condition)
        {
            var oper = GetQueryOperator(rule);
            var isDate = GetValueType(rule) == QueryValueType.Date;
            var field = rule.Field.Split(StringSeparators, StringSplitOptions.None);
            var value = GetRuleValue(rule).Split(StringSeparators, StringSplitOptions.None);
            if (field.Length > 2)
                throw new QueryRuleException(rule, "a field must read attribute or taskKey[->]itemKey");
            if (value.Length > 2)
                throw new QueryRuleException(rule, "a value must read literal or source[->]name");
            var otherSource = value.Length == 2 ? value[0] : null;
            var other = value[value.Length - 1];
            Log($"EvalRule [{rule.Field}] {oper} [{other}] source [{otherSource}] {cond}");

            if (field.Length == 1)
            {
                var attributes = new JobAttributeExpressionBuilder(_user, CurrentTaskId) { FromDateFormat = FromDateFormat, WriteLogs = WriteLogs };
                if (isDate)
                    attributes.EvalDateCondition(condition, cond, field[0], other, otherSource, oper);
                else
                    attributes.EvalNumberCondition(condition, cond, field[0], other, otherSource, oper);
            }
            else
            {
                var items = new JobItemExpressionBuilder(_user, CurrentTaskId) { FromDateFormat = FromDateFormat, WriteLogs = WriteLogs };
                if (isDate)
                    items.EvalDateCondition(condition, cond, field[0], field[1], other, otherSource, oper);
                else
                    items.EvalNumberCondition(condition, cond, field[0], field[1], other, otherSource, oper);
            }
        }
    }
}
