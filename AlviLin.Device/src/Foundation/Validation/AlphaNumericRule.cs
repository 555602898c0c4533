/*
 * Validation rule that accepts only ASCII letters, digits and spaces in the value's string form,
 * and accepts empty input.
 */
using AlviLin.DataDomain.Common.Models.Enums;
using AlviLin.Device.Interfaces.Validation;
using System;
using System.Text.RegularExpressions;

namespace AlviLin.Device.Foundation.Validation
{
    public class AlphaNumericRule<T> : IValidationRule<T>
    {
        public string ValidationMessage { get; set; }

        public bool Check(T value)
        {
            // "{0}" formatting turns a null value into an empty string, so null and empty both
            // pass here rather than throwing.
            if (String.IsNullOrEmpty(string.Format("{0}", value)))
                return true;

            // For example, "Ab 12" passes, while "A-1" and "é" fail because the pattern is ASCII
            // only.
            return Regex.IsMatch(string.Format("{0}", value), @"^[a-zA-Z0-9 ]*$");
        }
        public ValidationMode ValidationMode { get; set; }
    }
}
