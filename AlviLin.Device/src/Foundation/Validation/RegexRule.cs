/*
 * Passes empty values and otherwise tests the value's text against RegularExpression, which is
 * compiled anew on each Check.
 */
using AlviLin.DataDomain.Common.Models.Enums;
using AlviLin.Device.Interfaces.Validation;
using System;
using System.Text.RegularExpressions;

namespace AlviLin.Device.Foundation.Validation
{
    public class RegexRule<T> : IValidationRule<T>
    {
        public string RegularExpression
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

            Regex regEx = new Regex(RegularExpression);

            // IsMatch succeeds on a match anywhere in the text unless the pattern is anchored, so
            // the pattern [0-9] accepts a1.
            return regEx.IsMatch($"{value}");
        }

        public ValidationMode ValidationMode
        {
            get; set;
        }
    }
}
