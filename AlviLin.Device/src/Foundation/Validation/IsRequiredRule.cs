/*
 * Fails any value whose text is empty or only whitespace, so null, empty and blank strings fail
 * and every other value passes.
 */
using AlviLin.DataDomain.Common.Models.Enums;
using AlviLin.Device.Interfaces.Validation;
using System;

namespace AlviLin.Device.Foundation.Validation
{
    public class IsRequiredRule<T> : IValidationRule<T>
    {
        public bool Check(T value)
        {
            if (String.IsNullOrEmpty($"{value}"))
                return false;

            return !String.IsNullOrWhiteSpace($"{value}");
        }

        public string ValidationMessage
        {
            get; set;
        }

        public ValidationMode ValidationMode
        {
            get; set;
        }
    }
}
