/*
 * Requires the untrimmed text to have at least MinLength characters but passes empty or null
 * values, so a MinLength of 3 rejects ab yet accepts a field left blank.
 */
using AlviLin.DataDomain.Common.Models.Enums;
using AlviLin.Device.Interfaces.Validation;
using System;

namespace AlviLin.Device.Foundation.Validation
{
    public class MinLengthRule<T> : IValidationRule<T>
    {
        public int MinLength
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

            return $"{value}".Length >= MinLength;
        }

        public ValidationMode ValidationMode
        {
            get; set;
        }
    }
}
