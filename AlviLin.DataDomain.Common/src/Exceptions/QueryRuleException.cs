using AlviLin.DataDomain.Common.AlviLinQueryBuilder.Models;
using System;

namespace AlviLin.DataDomain.Common.Exceptions
{
    /// <summary>
    /// A job query rule that cannot be turned into a filter (unknown operator or type, or a field
    /// or value that does not split as expected).
    /// </summary>
    public class QueryRuleException : Exception
    {
        public QueryFilterRule Rule { get; }

        public QueryRuleException(QueryFilterRule rule, string reason)
            : base($"Rule '{rule.Id ?? rule.Field}' is malformed: {reason}")
        {
            Rule = rule;
        }
    }
}
