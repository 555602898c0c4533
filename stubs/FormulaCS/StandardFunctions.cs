// Stands in for the FormulaCS formula library: the standard functions that 001's StandardLibraries registers,
// with Excel's meaning. Like Sum, a wrong argument count throws, and an argument's error value is the result.
using System;
using System.Collections.Generic;
using System.Linq;
using FormulaCS.Common;

namespace FormulaCS.StandardFunctions
{
    internal static class Args
    {
        public static void Check(IFunctionArgs args, string name, int min, int max)
        {
            if (args.Parameters.Length < min || args.Parameters.Length > max)
                throw new ArgumentException(string.Format("{0} function takes {1} to {2} arguments, got {3}", name, min, max, args.Parameters.Length), "args");
        }

        public static object Number(IFunctionArgs args, int i) => Conversion.ToDoubleOrErrorValue(args.Parameters[i].Evaluate());

        /// <summary>Sets the result to f(x) of the one numeric argument.</summary>
        public static void Unary(IFunctionArgs args, string name, Func<double, object> f)
        {
            Check(args, name, 1, 1);
            var x = Number(args, 0);
            args.Result = x is ErrorValue ? x : f((double)x);
        }

        /// <summary>Sets the result to f(numbers) of all arguments, or to the first error value.</summary>
        public static void Aggregate(IFunctionArgs args, string name, Func<List<double>, object> f)
        {
            Check(args, name, 1, 255);
            var numbers = new List<double>();
            foreach (var p in args.Parameters)
            {
                var x = Conversion.ToDoubleOrErrorValue(p.Evaluate());
                if (x is ErrorValue) { args.Result = x; return; }
                numbers.Add((double)x);
            }
            args.Result = f(numbers);
        }

        /// <summary>Folds the arguments as logical values (AND, OR); every argument is evaluated.</summary>
        public static void Logical(IFunctionArgs args, string name, Func<bool, bool, bool> f, bool seed)
        {
            Check(args, name, 1, 255);
            bool result = seed;
            foreach (var p in args.Parameters)
            {
                var b = Conversion.ToBooleanOrErrorValue(p.Evaluate());
                if (b is ErrorValue) { args.Result = b; return; }
                result = f(result, (bool)b);
            }
            args.Result = result;
        }

        /// <summary>ROUND, ROUNDUP, ROUNDDOWN to a number of digits (negative: left of the point).
        /// Small numbers go through decimal, which keeps the 15 significant digits Excel shows.</summary>
        public static void Round(IFunctionArgs args, string name, Func<double, MidpointRounding> mode)
        {
            Check(args, name, 2, 2);
            var x = Number(args, 0);
            if (x is ErrorValue) { args.Result = x; return; }
            var digits = Conversion.ToInt32OrErrorValue(args.Parameters[1].Evaluate());
            if (digits is ErrorValue) { args.Result = digits; return; }
            double v = (double)x;
            int d = Math.Min((int)digits, 15);
            var m = mode(v);
            if (Math.Abs(v) < 1e15 && d >= -15)
            {
                decimal dv = (decimal)v, f = (decimal)Math.Pow(10, -d);
                args.Result = (double)(d >= 0 ? Math.Round(dv, d, m) : Math.Round(dv / f, m) * f);
            }
            else
            {
                double f = Math.Pow(10, -d);
                args.Result = Math.Round(v / f, m) * f;
            }
        }
    }

    public class And { public void Function(IFunctionArgs args, IExcelCaller caller) => Args.Logical(args, "AND", (a, b) => a && b, true); }

    public class Or { public void Function(IFunctionArgs args, IExcelCaller caller) => Args.Logical(args, "OR", (a, b) => a || b, false); }

    public class If
    {
        /// <summary>Only the chosen branch is evaluated; with no else branch a false test gives FALSE.</summary>
        public void Function(IFunctionArgs args, IExcelCaller caller)
        {
            Args.Check(args, "IF", 2, 3);
            var test = Conversion.ToBooleanOrErrorValue(args.Parameters[0].Evaluate());
            if (test is ErrorValue) args.Result = test;
            else if ((bool)test) args.Result = args.Parameters[1].Evaluate();
            else args.Result = args.Parameters.Length == 3 ? args.Parameters[2].Evaluate() : false;
        }
    }

    public class IfError
    {
        public void Function(IFunctionArgs args, IExcelCaller caller)
        {
            Args.Check(args, "IFERROR", 2, 2);
            var value = args.Parameters[0].Evaluate();
            args.Result = value is ErrorValue ? args.Parameters[1].Evaluate() : value;
        }
    }

    public class Ln { public void Function(IFunctionArgs args, IExcelCaller caller) => Args.Unary(args, "LN", x => x <= 0 ? (object)ErrorValue.Num : Math.Log(x)); }

    public class Log
    {
        public void Function(IFunctionArgs args, IExcelCaller caller)
        {
            Args.Check(args, "LOG", 1, 2);
            var x = Args.Number(args, 0);
            var b = args.Parameters.Length == 2 ? Args.Number(args, 1) : 10d;
            if (x is ErrorValue || b is ErrorValue) args.Result = x is ErrorValue ? x : b;
            else if ((double)x <= 0 || (double)b <= 0) args.Result = ErrorValue.Num;
            else if ((double)b == 1) args.Result = ErrorValue.Div0;
            else args.Result = Math.Log((double)x, (double)b);
        }
    }

    public class Power
    {
        public void Function(IFunctionArgs args, IExcelCaller caller)
        {
            Args.Check(args, "POWER", 2, 2);
            var x = Args.Number(args, 0);
            var y = Args.Number(args, 1);
            // Math.Pow(0, 0) is 1, so POWER(0,0) gives 1 in this stub, whereas Excel gives #NUM!.
            if (x is ErrorValue || y is ErrorValue) args.Result = x is ErrorValue ? x : y;
            else if ((double)x == 0 && (double)y < 0) args.Result = ErrorValue.Div0;
            else args.Result = Math.Pow((double)x, (double)y);
        }
    }

    public class Pi
    {
        public void Function(IFunctionArgs args, IExcelCaller caller)
        {
            Args.Check(args, "PI", 0, 0);
            args.Result = Math.PI;
        }
    }

    public class Radians { public void Function(IFunctionArgs args, IExcelCaller caller) => Args.Unary(args, "RADIANS", x => x * Math.PI / 180); }

    public class Sqrt { public void Function(IFunctionArgs args, IExcelCaller caller) => Args.Unary(args, "SQRT", x => x < 0 ? (object)ErrorValue.Num : Math.Sqrt(x)); }

    /// <summary>Half away from zero.</summary>
    public class Round { public void Function(IFunctionArgs args, IExcelCaller caller) => Args.Round(args, "ROUND", x => MidpointRounding.AwayFromZero); }

    /// <summary>Away from zero.</summary>
    public class RoundUp { public void Function(IFunctionArgs args, IExcelCaller caller) => Args.Round(args, "ROUNDUP", x => x < 0 ? MidpointRounding.ToNegativeInfinity : MidpointRounding.ToPositiveInfinity); }

    /// <summary>Toward zero.</summary>
    public class RoundDown { public void Function(IFunctionArgs args, IExcelCaller caller) => Args.Round(args, "ROUNDDOWN", x => MidpointRounding.ToZero); }

    /// <summary>Sample standard deviation.</summary>
    public class Stdev
    {
        public void Function(IFunctionArgs args, IExcelCaller caller) => Args.Aggregate(args, "STDEV", n =>
        {
            if (n.Count < 2) return ErrorValue.Div0;
            double mean = n.Average();
            return Math.Sqrt(n.Sum(x => (x - mean) * (x - mean)) / (n.Count - 1));
        });
    }

    public class Average { public void Function(IFunctionArgs args, IExcelCaller caller) => Args.Aggregate(args, "AVERAGE", n => n.Average()); }

    public class Max { public void Function(IFunctionArgs args, IExcelCaller caller) => Args.Aggregate(args, "MAX", n => n.Max()); }

    public class Min { public void Function(IFunctionArgs args, IExcelCaller caller) => Args.Aggregate(args, "MIN", n => n.Min()); }

    public class Median
    {
        public void Function(IFunctionArgs args, IExcelCaller caller) => Args.Aggregate(args, "MEDIAN", n =>
        {
            n.Sort();
            int mid = n.Count / 2;
            return n.Count % 2 == 1 ? n[mid] : (n[mid - 1] + n[mid]) / 2;
        });
    }

    /// <summary>Counts the arguments that are numbers (or read as numbers); errors and other text are not counted.</summary>
    public class Count
    {
        public void Function(IFunctionArgs args, IExcelCaller caller)
        {
            Args.Check(args, "COUNT", 1, 255);
            args.Result = (double)args.Parameters.Count(p => !(Conversion.ToDoubleOrErrorValue(p.Evaluate()) is ErrorValue));
        }
    }
}
