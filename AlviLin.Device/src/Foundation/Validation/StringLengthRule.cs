/*
 * Compares the trimmed length of a value's text with Length1 using the configured Operation, or
 * with the inclusive range Length1 to Length2 for Between. Empty or null values pass, None passes,
 * and so does any operation the switch does not list.
 */
using AlviLin.DataDomain.Common.Models.Enums;
using AlviLin.Device.Interfaces.Validation;
using System;

namespace AlviLin.Device.Foundation.Validation
{
    public class StringLengthRule<T> : IValidationRule<T>
    {
        public CompareOperation Operation { get; set; }
        public int Length1 { get; set; }
        /// <summary>
        /// Read only by Between.
        /// </summary>
        public int Length2 { get; set; }
        public string ValidationMessage { get; set; }

        public bool Check(T value)
        {
            if (String.IsNullOrEmpty($"{value}"))
                return true;

            // Emptiness is tested before trimming, so whitespace-only text is measured as length
            // 0; three spaces, for example, fail GreaterThan 0.
            int target = $"{value}".Trim().Length;

            switch (this.Operation)
            {
                case CompareOperation.Equals:
                    {
                        return (target == this.Length1);
                    }
                case CompareOperation.NotEquals:
                    {
                        return !(target == this.Length1);
                    }
                case CompareOperation.GreaterThan:
                    {
                        return (target > this.Length1);
                    }
                case CompareOperation.GreaterThanEqualTo:
                    {
                        return (target >= this.Length1);
                    }
                case CompareOperation.LessThan:
                    {
                        return (target < this.Length1);
                    }
                case CompareOperation.LessThanEqualTo:
                    {
                        return (target <= this.Length1);
                    }
                case CompareOperation.Between:
                    {
                        // Example: with Length1 2 and Length2 5, the text abc padded with spaces
                        // trims to 3 and passes.
                        return (target >= this.Length1 && target <= this.Length2);
                    }
                case CompareOperation.None:
                    {
                        // Just evaluate true
                        return true;
                    }
                default:
                    return true;
            }
        }

        public ValidationMode ValidationMode
        {
            get; set;
        }
    }
}
