using AlviLin.DataDomain.Common.AlviLinQueryBuilder.Models;
using AlviLin.DataDomain.Common.Enums;
using AlviLin.DataDomain.Common.Exceptions;
using AlviLin.DataDomain.Common.Models.JobModels;
using LinqKit;
using System;
using System.Globalization;

namespace AlviLin.DataDomain.Common.AlviLinQueryBuilder
{
    public abstract partial class AbstractExpressionBuilder
    {
        /// <summary>
        /// Adds one leaf rule to condition, joined with AND when cond is "AND" in any case and with
        /// OR otherwise. A "between" rule carries "low[and]high" and is added as one group of two
        /// comparisons; every other rule goes to EvalComplexRule.
        /// </summary>
        protected void EvalRule(QueryFilterRule rule, string cond, ExpressionStarter<Job> condition)
        {
            cond = string.Equals(cond, "AND", StringComparison.OrdinalIgnoreCase) ? "AND" : "OR";
            if (rule.Operator != "between")
            {
                EvalComplexRule(rule, cond, condition);
                return;
            }

            var values = GetRuleValue(rule).Split(BetweenSeparators, StringSplitOptions.None);
            if (values.Length != 2)
                throw new QueryRuleException(rule, "a between value must read low[and]high");
            var range = PredicateBuilder.New<Job>();
            EvalComplexRule(WithOperator(rule, "greater_or_equal", values[0]), "AND", range);
            EvalComplexRule(WithOperator(rule, "less_or_equal", values[1]), "AND", range);
            if (cond == "AND")
                condition.And(range);
            else
                condition.Or(range);
        }

        /// <summary>
        /// Maps the rule's operator ("equal", "not_equal", "less", "less_or_equal", "greater",
        /// "greater_or_equal", or the QueryOperator names) to a QueryOperator.
        /// </summary>
        protected static QueryOperator GetQueryOperator(QueryFilterRule rule)
        {
            if (Enum.TryParse<QueryOperator>(rule.Operator?.Replace("_", ""), true, out var oper)
                && Enum.IsDefined(typeof(QueryOperator), oper))
                return oper;
            throw new QueryRuleException(rule, $"unknown operator '{rule.Operator}'");
        }

        /// <summary>
        /// "integer" and "double" rules compare numbers, "date" and "datetime" rules compare dates.
        /// </summary>
        protected static QueryValueType GetValueType(QueryFilterRule rule)
        {
            switch (rule.Type?.ToLowerInvariant())
            {
                case "integer":
                case "double":
                    return QueryValueType.Number;
                case "date":
                case "datetime":
                    return QueryValueType.Date;
                default:
                    throw new QueryRuleException(rule, $"unknown type '{rule.Type}'");
            }
        }

        protected static string GetRuleValue(QueryFilterRule rule)
        {
            return Convert.ToString(rule.Value, CultureInfo.InvariantCulture) ?? "";
        }

        private static QueryFilterRule WithOperator(QueryFilterRule rule, string oper, string value)
        {
            return new QueryFilterRule { Id = rule.Id, Field = rule.Field, Input = rule.Input, Type = rule.Type, Operator = oper, Value = value };
        }
    }
}
