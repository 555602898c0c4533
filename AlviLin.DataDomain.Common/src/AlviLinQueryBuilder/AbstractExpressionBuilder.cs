/*
 * Turns a tree of QueryFilterRule objects into a LinqKit predicate over Job and tests job
 * collections against it. Parse walks the tree recursively, passing each rule that has a Field to
 * EvalRule with its parent's condition. It parses each rule that has children into its own
 * predicate and joins that to the parent's. IsMatch compiles the result and runs it in memory,
 * while the delimited-string helpers split comma-separated values into lists.
 */
using AlviLin.DataDomain.Common.AlviLinQueryBuilder.Models;
using AlviLin.DataDomain.Common.Models.Identity;
using AlviLin.DataDomain.Common.Models.JobModels;
using LinqKit;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;

namespace AlviLin.DataDomain.Common.AlviLinQueryBuilder
{
    public abstract partial class AbstractExpressionBuilder : ExpressionsHelper
	{
		
		public string CurrentUser { get; set; }

		protected AbstractExpressionBuilder(AlviLinUser user)
		{
			CurrentUser = user == null ? "-" : user.Id;
		}

		public ExpressionStarter<Job> Parse(QueryFilterRule parentRule)
		{
			var parentCond = parentRule.Condition;
			var filter = PredicateBuilder.New<Job>();
			if (parentRule.Field != null)
			{
				EvalRule(parentRule, parentCond, filter);
			}
			var rules = parentRule.Rules;
			foreach (var rule in rules)
			{
				if (rule.Field != null)
					EvalRule(rule, parentCond, filter);
				if (rule.Rules?.Count > 0)
				{
					// The nested group is built from its own Condition and then joined here.
					var condition = Parse(rule);
					// Any condition other than "AND", in any case, joins nested groups with OR.
					if (string.Equals(parentCond, "AND", StringComparison.OrdinalIgnoreCase))
						filter.And(condition);
					else
						filter.Or(condition);
				}
			}
			return filter;
		}

		public abstract void EvalComplexRule(QueryFilterRule rule, string cond, ExpressionStarter<Job> condition);

		public bool IsMatch(ICollection<Job> jobs, QueryFilterRule rules)
		{
			try
			{
				var filter = Parse(rules);
				// Compile turns the expression into a delegate, so Where runs as LINQ to Objects
				// over the in-memory collection.
				var data = jobs.Where(filter.Compile()).ToList();
				Log($"{filter.Body}");

				return data.Any();
			}
			catch (Exception e)
			{
				// Any exception from parsing or evaluating is logged and reported as no match.
				Log($"{e}");
			}
			return false;
		}

		public List<string> GetStringListFromDelimitedString(string delimitedString)
		{
			var retVal = new List<string>();
			// Empty entries are kept, so "a,,b" yields three strings, the middle one empty.
			var strValues = delimitedString.Split(new string[] { "," }, StringSplitOptions.None);
			foreach (var strValue in strValues)
			{
				retVal.Add(strValue.Trim());
			}
			return retVal;
		}

		public List<long> GetLongListFromDelimitedString(string delimitedString)
		{
			var strValues = delimitedString.Split(new string[] { "," }, StringSplitOptions.None);
			var retVal = new List<long>();
			foreach (var strValue in strValues)
			{
				// Entries that fail to parse are dropped, so "1, x,3" yields [1, 3].
				if (Int64.TryParse(strValue.Trim(), out var lngValue))
				{
					retVal.Add(lngValue);
				}
			}
			return retVal;
		}

		public List<double> GetDoubleListFromDelimitedString(string delimitedString)
		{
			var strValues = delimitedString.Split(new string[] { "," }, StringSplitOptions.None);
			var retVal = new List<double>();
			foreach (var strValue in strValues)
			{
				// Double.TryParse uses the current culture's number format.
				if (Double.TryParse(strValue.Trim(), out var doubleValue))
				{
					retVal.Add(doubleValue);
				}
			}
			return retVal;
		}

	}
}
