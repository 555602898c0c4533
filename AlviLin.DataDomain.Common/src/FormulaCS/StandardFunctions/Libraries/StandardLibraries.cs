/*
 * Built-in formula functions are registered in three static tables that map names to Function
 * entries, grouped as logical, math and statistical. Each table is built once in its static
 * constructor. Every entry wraps the Function method of a single fresh instance of its
 * implementing class and marks it thread-safe, so all calls through that entry share that
 * instance. Keys are compared with OrdinalIgnoreCase, so a lookup of "sum" finds "SUM".
 */
using System;
using System.Collections.Generic;
using FormulaCS.Common;

namespace FormulaCS.StandardFunctions.Libraries
{
    public static class Logical
    {
        /// <summary>
        /// The property is get-only, so the dictionary itself cannot be swapped out, but entries
        /// can still be added or removed through it.
        /// </summary>
        public static Dictionary<string, Function> Functions { get; }

        static Logical()
        {
            // The collection initializer calls Add, so two names equal under case-insensitive
            // comparison would throw during type initialization and make the class unusable from
            // then on.
            Functions = new Dictionary<string, Function>(StringComparer.OrdinalIgnoreCase)
                        {
                                {"AND", new Function() { Delegate = new And().Function, IsThreadSafe = true }},
                                {"IF", new Function() { Delegate = new If().Function, IsThreadSafe = true }},
                                {"IFERROR", new Function() { Delegate = new IfError().Function, IsThreadSafe = true }},
                                {"OR", new Function() { Delegate = new Or().Function, IsThreadSafe = true }}
                        };
        }
    }

    public static class MathAndTrigonometry
    {
        public static Dictionary<string, Function> Functions { get; }

        static MathAndTrigonometry()
        {
            // This table has eleven entries, and "SUM" is bound to the Sum class, which totals
            // every parameter as a double.
            Functions = new Dictionary<string, Function>(StringComparer.OrdinalIgnoreCase)
                        {
                                {"LN", new Function() { Delegate = new Ln().Function, IsThreadSafe = true }},
                                {"LOG", new Function() { Delegate = new Log().Function , IsThreadSafe = true }},
                                {"POWER", new Function() { Delegate = new Power().Function , IsThreadSafe = true }},
                                {"PI", new Function() { Delegate = new Pi().Function, IsThreadSafe = true }},
                                {"RADIANS", new Function() { Delegate = new Radians().Function, IsThreadSafe = true }},
                                {"ROUND", new Function() { Delegate = new Round().Function, IsThreadSafe = true }},
                                {"ROUNDUP", new Function() { Delegate = new RoundUp().Function, IsThreadSafe = true }},
                                {"ROUNDDOWN", new Function() { Delegate = new RoundDown().Function, IsThreadSafe = true }},
                                {"SQRT", new Function() { Delegate = new Sqrt().Function, IsThreadSafe = true }},
                                {"SUM", new Function() { Delegate = new Sum().Function, IsThreadSafe = true }},
                                {"STDEV", new Function() { Delegate = new Stdev().Function, IsThreadSafe = true }}
                        };
        }
    }

    public static class Statistical
    {
        public static Dictionary<string, Function> Functions { get; }

        static Statistical()
        {
            // This table has five statistical entries, each bound to its own single instance in
            // the same way as the tables above.
            Functions = new Dictionary<string, Function>(StringComparer.OrdinalIgnoreCase)
                        {
                                {"AVERAGE", new Function() { Delegate = new Average().Function, IsThreadSafe = true }},
                                {"MAX", new Function() { Delegate = new Max().Function, IsThreadSafe = true }},
                                {"MIN", new Function() { Delegate = new Min().Function, IsThreadSafe = true }},
                                {"COUNT", new Function() { Delegate = new Count().Function, IsThreadSafe = true }},
                                {"MEDIAN", new Function() { Delegate = new Median().Function, IsThreadSafe = true }}
                        };
        }
    }
}
