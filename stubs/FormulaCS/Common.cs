// Stands in for the FormulaCS formula library: Function, ErrorValue and Conversion, written from the callers in 001.
using System;
using System.Globalization;

namespace FormulaCS.Common
{
    /// <summary>A registered formula function.</summary>
    public class Function
    {
        public FunctionDelegate Delegate { get; set; }
        public bool IsThreadSafe { get; set; }
    }

    /// <summary>An Excel error value such as #DIV/0!.</summary>
    public sealed class ErrorValue
    {
        public static readonly ErrorValue Null = new ErrorValue("#NULL!"), Div0 = new ErrorValue("#DIV/0!"),
            Value = new ErrorValue("#VALUE!"), Ref = new ErrorValue("#REF!"), Name = new ErrorValue("#NAME?"),
            Num = new ErrorValue("#NUM!"), NA = new ErrorValue("#N/A");
        private static readonly ErrorValue[] All = { Null, Div0, Value, Ref, Name, Num, NA };

        public string Text { get; }
        private ErrorValue(string text) { Text = text; }

        /// <summary>The error value written as <paramref name="text"/>, or null.</summary>
        public static ErrorValue Parse(string text)
            => Array.Find(All, e => string.Equals(e.Text, text, StringComparison.OrdinalIgnoreCase));

        public override string ToString() => Text;
    }

    /// <summary>Excel's conversions of a value; each gives the converted value or an ErrorValue.</summary>
    public static class Conversion
    {
        public static object ToDoubleOrErrorValue(object value)
        {
            switch (value)
            {
                case null: return 0d;
                case ErrorValue e: return e;
                case bool b: return b ? 1d : 0d;
                case DateTime d: return d.ToOADate();
                case string s:
                    return double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed)
                        ? (object)parsed : ErrorValue.Value;
                case IConvertible c:
                    try { return c.ToDouble(CultureInfo.InvariantCulture); }
                    catch (Exception ex) when (ex is InvalidCastException || ex is FormatException) { return ErrorValue.Value; }
                default: return ErrorValue.Value;
            }
        }

        /// <summary>Truncates toward zero, as Excel does with whole-number arguments.</summary>
        public static object ToInt32OrErrorValue(object value)
        {
            var d = ToDoubleOrErrorValue(value);
            if (d is ErrorValue) return d;
            var t = Math.Truncate((double)d);
            return t < int.MinValue || t > int.MaxValue || double.IsNaN(t) ? (object)ErrorValue.Num : (int)t;
        }

        public static object ToBooleanOrErrorValue(object value)
        {
            switch (value)
            {
                case ErrorValue e: return e;
                case bool b: return b;
                case string s:
                    if (bool.TryParse(s.Trim(), out var parsed)) return parsed;
                    return ErrorValue.Value;
                default:
                    var d = ToDoubleOrErrorValue(value);
                    return d is ErrorValue ? d : (object)((double)d != 0);
            }
        }

        public static string ToText(object value)
        {
            switch (value)
            {
                case null: return "";
                case bool b: return b ? "TRUE" : "FALSE";
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return value.ToString();
            }
        }
    }
}
