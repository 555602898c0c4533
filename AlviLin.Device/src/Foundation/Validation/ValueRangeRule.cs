/*
 * Parses a value's text as a double and requires it to lie between MinValue and MaxValue
 * inclusive; empty values pass.
 */
using AlviLin.DataDomain.Common.Models.Enums;
using AlviLin.Device.Interfaces.Validation;
using System;

namespace AlviLin.Device.Foundation.Validation
{
    public class ValueRangeRule<T> : IValidationRule<T>
    {
        public double MinValue
        {
            get; set;
        }

        public double MaxValue
        {
            get; set;
        }

        public string ValidationMessage
        {
            get; set;
        }

        public bool Check(T value)
        {
            if (String.IsNullOrEmpty($"{value}"))
                return true;

            double target = 0;

            // TryParse uses the current culture and leaves target at 0 when it fails, so text such
            // as abc passes only when the range includes 0.
            Double.TryParse($"{value}", out target);
            return (target >= this.MinValue && target <= this.MaxValue);
        }

        public ValidationMode ValidationMode
        {
            get; set;
        }
    }
}
