// Stands in for the FormulaCS formula library: the evaluator, which parses a formula and evaluates the
// parse tree with the registered functions. What cannot be evaluated gives an Excel error value.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Antlr4.Runtime.Tree;
using FormulaCS.Common;
using FormulaCS.Parser;
using FormulaCS.StandardFunctions.Libraries;

namespace FormulaCS
{
    public class FormulaEvaluator
    {
        private readonly Dictionary<string, Function> functions = new Dictionary<string, Function>(StringComparer.OrdinalIgnoreCase);

        public void AddStandardFunctions()
        {
            foreach (var library in new[] { Logical.Functions, MathAndTrigonometry.Functions, Statistical.Functions })
                foreach (var entry in library) functions[entry.Key] = entry.Value;
        }

        public void AddFunction(string name, FunctionDelegate function, bool isThreadSafe = true)
            => functions[name] = new Function { Delegate = function, IsThreadSafe = isThreadSafe };

        /// <summary>The formula's value (double, string, bool, a function's result) or an ErrorValue;
        /// a malformed formula gives #VALUE!.</summary>
        public object Evaluate(string formula)
        {
            FormulaParser.MainContext tree;
            try { tree = new FormulaParser(formula).main(); }
            catch (FormatException) { return ErrorValue.Value; }
            return new EvaluationVisitor(functions).Visit(tree);
        }
    }

    internal class EvaluationVisitor : AbstractParseTreeVisitor<object>, IFormulaVisitor<object>
    {
        private readonly Dictionary<string, Function> functions;
        public EvaluationVisitor(Dictionary<string, Function> functions) { this.functions = functions; }

        public object VisitMain(FormulaParser.MainContext context) => Visit(context.expr());
        public object VisitParenthesis(FormulaParser.ParenthesisContext context) => Visit(context.expr(0));
        public object VisitNumber(FormulaParser.NumberContext context) => double.Parse(context.op.Text, NumberStyles.Float, CultureInfo.InvariantCulture);
        public object VisitString(FormulaParser.StringContext context) => context.op.Text.Substring(1, context.op.Text.Length - 2).Replace("\"\"", "\"");
        public object VisitBoolean(FormulaParser.BooleanContext context) => context.op.Text.Equals("TRUE", StringComparison.OrdinalIgnoreCase);
        public object VisitError(FormulaParser.ErrorContext context) => ErrorValue.Parse(context.op.Text);
        // A formula here stands alone: there is no sheet to read cells from, and names are not defined.
        public object VisitCellRef(FormulaParser.CellRefContext context) => ErrorValue.Ref;
        public object VisitRange(FormulaParser.RangeContext context) => ErrorValue.Ref;
        public object VisitName(FormulaParser.NameContext context) => ErrorValue.Name;

        public object VisitAddSub(FormulaParser.AddSubContext context)
            => Arithmetic(context, (a, b) => context.op.Text == "+" ? a + b : a - b);
        public object VisitMulDiv(FormulaParser.MulDivContext context)
            => Arithmetic(context, (a, b) => context.op.Text == "*" ? a * b : b == 0 ? (object)ErrorValue.Div0 : a / b);
        public object VisitPow(FormulaParser.PowContext context)
            => Arithmetic(context, (a, b) => a == 0 && b < 0 ? (object)ErrorValue.Div0 : Math.Pow(a, b));

        public object VisitPercentage(FormulaParser.PercentageContext context)
        {
            var a = Conversion.ToDoubleOrErrorValue(Visit(context.expr(0)));
            return a is ErrorValue ? a : (double)a / 100;
        }

        public object VisitUnary(FormulaParser.UnaryContext context)
        {
            var value = Visit(context.expr(0));
            if (context.op.Text == "+") return value;
            var a = Conversion.ToDoubleOrErrorValue(value);
            return a is ErrorValue ? a : -(double)a;
        }

        public object VisitConcatenate(FormulaParser.ConcatenateContext context)
        {
            object a = Visit(context.expr(0)), b = Visit(context.expr(1));
            return a is ErrorValue ? a : b is ErrorValue ? b : Conversion.ToText(a) + Conversion.ToText(b);
        }

        public object VisitEquality(FormulaParser.EqualityContext context)
            => Comparison(context, c => context.op.Text == "=" ? c == 0 : c != 0);

        public object VisitRelational(FormulaParser.RelationalContext context)
        {
            switch (context.op.Text)
            {
                case "<": return Comparison(context, c => c < 0);
                case ">": return Comparison(context, c => c > 0);
                case "<=": return Comparison(context, c => c <= 0);
                default: return Comparison(context, c => c >= 0);
            }
        }

        public object VisitFunction(FormulaParser.FunctionContext context)
        {
            if (!functions.TryGetValue(context.Name, out var function)) return ErrorValue.Name;
            var args = new FunctionArgs { Parameters = context.expr().Select(e => (IExpression)new Expression(this, e)).ToArray() };
            try { function.Delegate(args, null); }
            catch (Exception) { return ErrorValue.Value; } // e.g. a wrong number of arguments
            return args.HasResult ? Number(args.Result) : ErrorValue.Value;
        }

        private object Arithmetic(FormulaParser.ExprContext context, Func<double, double, object> op)
        {
            var a = Conversion.ToDoubleOrErrorValue(Visit(context.expr(0)));
            if (a is ErrorValue) return a;
            var b = Conversion.ToDoubleOrErrorValue(Visit(context.expr(1)));
            return b is ErrorValue ? b : Number(op((double)a, (double)b));
        }

        private static object Number(object value)
            => value is double d && (double.IsNaN(d) || double.IsInfinity(d)) ? ErrorValue.Num : value;

        /// <summary>Excel's order: numbers before text before logical values; text ignores case.</summary>
        private object Comparison(FormulaParser.ExprContext context, Func<int, bool> test)
        {
            object a = Visit(context.expr(0)), b = Visit(context.expr(1));
            if (a is ErrorValue) return a;
            if (b is ErrorValue) return b;
            int rankA = Rank(a), rankB = Rank(b);
            if (rankA != rankB) return test(rankA.CompareTo(rankB));
            if (rankA == 1) return test(string.Compare((string)a, (string)b, StringComparison.InvariantCultureIgnoreCase));
            if (rankA == 2) return test(((bool)a).CompareTo((bool)b));
            var x = Conversion.ToDoubleOrErrorValue(a);
            if (x is ErrorValue) return x;
            var y = Conversion.ToDoubleOrErrorValue(b);
            return y is ErrorValue ? y : test(((double)x).CompareTo((double)y));
        }

        private static int Rank(object value) => value is string ? 1 : value is bool ? 2 : 0;

        private class FunctionArgs : IFunctionArgs
        {
            private object result;
            public IExpression[] Parameters { get; set; }
            public bool HasResult { get; private set; }
            public object Result { get => result; set { result = value; HasResult = true; } }
        }

        private class Expression : IExpression
        {
            private readonly EvaluationVisitor visitor;
            private readonly IParseTree tree;
            public Expression(EvaluationVisitor visitor, IParseTree tree) { this.visitor = visitor; this.tree = tree; }
            public object Evaluate() => visitor.Visit(tree);
        }
    }
}
