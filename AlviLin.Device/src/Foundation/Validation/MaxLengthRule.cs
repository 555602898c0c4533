/*
 * Passes empty values and otherwise requires the untrimmed text to have at most MaxLength
 * characters; with the default MaxLength of 0, every non-empty value fails.
 */
using AlviLin.DataDomain.Common.Models.Enums;
using AlviLin.Device.Interfaces.Validation;
using System;

namespace AlviLin.Device.Foundation.Validation
{
    public class MaxLengthRule<T> : IValidationRule<T>
    {
        public int MaxLength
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

            return $"{value}".Length <= MaxLength;
        }

        public ValidationMode ValidationMode
        {
            get; set;
        }
    }
}
