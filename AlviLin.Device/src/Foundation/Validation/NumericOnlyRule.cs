/*
 * Passes empty values and otherwise accepts only text made wholly of the digits 0 to 9, so signs,
 * decimal points and spaces fail, as in -5 or 1.5.
 */
using AlviLin.DataDomain.Common.Models.Enums;
using AlviLin.Device.Interfaces.Validation;
using System;
using System.Text.RegularExpressions;

namespace AlviLin.Device.Foundation.Validation
{
    public class NumericOnlyRule<T> : IValidationRule<T>
    {
        public string ValidationMessage
        {
            get; set;
        }
        public bool Check(T value)
        {
            if (String.IsNullOrEmpty($"{value}"))
                return true;

            Regex regEx = new Regex(@"^[0-9]*$");

            return regEx.IsMatch($"{value}");
        }

        public ValidationMode ValidationMode
        {
            get; set;
        }
    }
}
