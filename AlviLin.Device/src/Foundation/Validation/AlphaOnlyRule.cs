/*
 * Validation rule that accepts only ASCII letters and spaces in the value's string form, and
 * accepts empty input.
 */
using AlviLin.DataDomain.Common.Models.Enums;
using AlviLin.Device.Interfaces.Validation;
using System;
using System.Text.RegularExpressions;

namespace AlviLin.Device.Foundation.Validation
{
    public class AlphaOnlyRule<T> : IValidationRule<T>
    {
        public string ValidationMessage { get; set; }

        public bool Check(T value)
        {
            // A null value formats to an empty string, so null also passes.
            if (String.IsNullOrEmpty(string.Format("{0}", value)))
                return true;

            // For example, "John Smith" passes, while "R2D2" and "O'Neil" fail.
            return Regex.IsMatch(string.Format("{0}", value), @"^[a-zA-Z ]*$");
        }
        public ValidationMode ValidationMode { get; set; }
    }
}
