/*
 * Evaluates a formula string with a new evaluator built on each call: the standard functions plus
 * int, float, abs and now, which come from CustomFormulaFunctions. It returns the result as text.
 */
using FormulaCS;
using FormulaCS.StandardExtraFunctions;
using System;

namespace AlviLin.DataDomain.Common.Helpers
{
    public class ExpressionParser
    {
        public String CalculateExpression(String expression)
        {
            FormulaEvaluator func = new FormulaEvaluator();
            var formula = new CustomFormulaFunctions();
            func.AddStandardFunctions();
            func.AddFunction("int", formula.ToInt, true);
            func.AddFunction("float", formula.ToFloat, true);
            func.AddFunction("abs", formula.ToAbs, true);
            func.AddFunction("now", formula.Now, true);
            object answer = func.Evaluate(expression);
            // The null-conditional returns null instead of throwing when the evaluator yields no
            // value.
            return answer?.ToString();
        }
    }
}
