/*
 * Spreadsheet-style functions that write their answer into args.Result rather than returning it.
 * Each one first checks the parameter count and throws ArgumentException on a mismatch. It then
 * evaluates its parameters in order and hands the first ErrorValue it meets straight back as the
 * result. Values are turned into numbers by the Conversion helpers, whose ErrorValue results are
 * passed on in the same way. In CustomFormulaFunctions, any exception after the count check
 * becomes a result of 0, while Range and Weighted let exceptions escape.
 */
using System;
using System.Globalization;
using System.Numerics;
using FormulaCS.Common;

namespace FormulaCS.StandardExtraFunctions
{
    public class CustomFormulaFunctions
    {
        public void ToFloat(IFunctionArgs args, IExcelCaller caller)
        {
            // The count check sits outside the try, so a wrong count reaches the caller as an
            // exception instead of the 0 fallback below.
            if (args.Parameters.Length != 1)
                throw new ArgumentException(string.Format("Float function takes 1 argument, got {0}", args.Parameters.Length), "args");

            try
            {
                object arg0 = args.Parameters[0].Evaluate();
                if (arg0 is ErrorValue)
                {
                    args.Result = arg0;
                    return;
                }
                var dblArg0 = Conversion.ToDoubleOrErrorValue(arg0);
                if(dblArg0 is ErrorValue)
                {
                    args.Result = dblArg0;
                    return;
                }

                args.Result = dblArg0;

                return;
            }
            catch
            {
                // Any exception from evaluation or conversion ends here, and the formula sees 0
                // rather than an ErrorValue.
                args.Result = 0;
                return;
            }
        }

        /// <summary>
        /// This follows the same flow as ToFloat but goes through Conversion.ToInt32OrErrorValue,
        /// so the result is whatever that helper yields for the value.
        /// </summary>
        public void ToInt(IFunctionArgs args, IExcelCaller caller)
        {
            if (args.Parameters.Length != 1)
                throw new ArgumentException(string.Format("Int function takes 1 argument, got {0}", args.Parameters.Length), "args");

            try
            {
                object arg0 = args.Parameters[0].Evaluate();
                if (arg0 is ErrorValue)
                {
                    args.Result = arg0;
                    return;
                }
                var int32Arg0 = Conversion.ToInt32OrErrorValue(arg0);
                if (int32Arg0 is ErrorValue)
                {
                    args.Result = int32Arg0;
                    return;
                }

                args.Result = int32Arg0;

                return;
            }
            catch
            {
                args.Result = 0;
                return;
            }
        }

        public void ToAbs(IFunctionArgs args, IExcelCaller caller)
        {
            if (args.Parameters.Length != 1)
                throw new ArgumentException(string.Format("Abs function takes 1 argument, got {0}", args.Parameters.Length), "args");

            try
            {
                object arg0 = args.Parameters[0].Evaluate();
                if (arg0 is ErrorValue)
                {
                    args.Result = arg0;
                    return;
                }

                // The text is read in the invariant culture. A whole number within Int32 comes back
                // as an int (so the double -3 gives the int 3); any other number as a double.
                string strArg0 = Convert.ToString(arg0, CultureInfo.InvariantCulture);
                // The double path is taken when the text has a decimal point or does not parse as
                // a plain integer. For example, "1e3" fails here and becomes 1000.0. It is also
                // taken for int.MinValue, whose negation has no Int32 value, so "-2147483648"
                // gives 2147483648.0.
                if (strArg0.Contains(".") || !int.TryParse(strArg0, NumberStyles.Integer, CultureInfo.InvariantCulture, out int intArg0) || intArg0 == int.MinValue)
                {
                    double number;
                    if(double.TryParse(strArg0, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                    {
                        if (number < 0)
                            number = number * -1;
                        args.Result = number;
                        return;
                    }
                }
                else
                {
                    int number;
                    // This parses the text again to get the value. Since int.MinValue was sent to
                    // the double path above, negating here cannot overflow: "-7" becomes 7.
                    if (int.TryParse(strArg0, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                    {
                        if (number < 0)
                            number = number * -1;
                        args.Result = number;
                        return;
                    }
                }

                // This is reached on non-numeric text.
                args.Result = 0;
                return;
            }
            catch
            {
                args.Result = 0;
                return;
            }
        }

        /// <summary>
        /// The result is the current UTC time as a DateTime, not local time, and the clock is read
        /// again on every call.
        /// </summary>
        public void Now(IFunctionArgs args, IExcelCaller caller)
        {
            if (args.Parameters.Length != 0)
                throw new ArgumentException(string.Format("Now function takes 0 argument, got {0}", args.Parameters.Length), "args");

            try
            {
                args.Result = DateTime.UtcNow;
                return;
            }
            catch
            {
                args.Result = 0;
                return;
            }
        }
    }

    /// <summary>
    /// RANGE(min, max) returns max minus min as a double; for example, RANGE(2, 9.5) gives 7.5. No
    /// ordering is checked, so a smaller max gives a negative result.
    /// </summary>
    public class Range
    {
        public void Function(IFunctionArgs args, IExcelCaller caller)
        {
            if (args.Parameters.Length != 2)
                throw new ArgumentException(string.Format("RANGE function takes 2 arguments, got {0}", args.Parameters.Length), "args");

            // Both parameters are evaluated before either is converted, so an ErrorValue from the
            // second parameter takes precedence over a conversion error in the first.
            object arg0 = args.Parameters[0].Evaluate();
            if (arg0 is ErrorValue)
            {
                args.Result = arg0;
                return;
            }
            object arg1 = args.Parameters[1].Evaluate();
            if (arg1 is ErrorValue)
            {
                args.Result = arg1;
                return;
            }
            var dblMin=Conversion.ToDoubleOrErrorValue(arg0);
            if(dblMin is ErrorValue)
            {
                args.Result = dblMin;
                return;
            }
            var dblMax = Conversion.ToDoubleOrErrorValue(arg1);
            if (dblMax is ErrorValue)
            {
                args.Result = dblMax;
                return;
            }

            args.Result =(double)dblMax-(double)dblMin;
            return;
        }
    }

    /// <summary>
    /// WEIGHTED(score[, weight]) returns score times weight, and the weight defaults to 1. So
    /// WEIGHTED(4) gives 4.0 and WEIGHTED(4, 0.5) gives 2.0.
    /// </summary>
    public class Weighted
    {
        public void Function(IFunctionArgs args, IExcelCaller caller)
        {
            if (args.Parameters.Length != 1 && args.Parameters.Length != 2)
                throw new ArgumentException(string.Format("WEIGHTED function takes 1 or 2 arguments, got {0}", args.Parameters.Length), "args");

            object arg0 = args.Parameters[0].Evaluate();
            if (arg0 is ErrorValue)
            {
                args.Result = arg0;
                return;
            }
            // This placeholder is always replaced, either by the evaluated second parameter or by
            // the int 1, which is then converted like any other value.
            object arg1 = new object();
            if(args.Parameters.Length==2)
            {
                arg1 = args.Parameters[1].Evaluate();
                if (arg1 is ErrorValue)
                {
                    args.Result = arg1;
                    return;
                }
            }
            else
            {
                arg1 = 1;
            }

            var dblScore = Conversion.ToDoubleOrErrorValue(arg0);
            if (dblScore is ErrorValue)
            {
                args.Result = dblScore;
                return;
            }
            var dblWeight = Conversion.ToDoubleOrErrorValue(arg1);
            if (dblWeight is ErrorValue)
            {
                args.Result = dblWeight;
                return;
            }

            args.Result = (double)dblScore * (double)dblWeight;
            return;
        }
    }
}
