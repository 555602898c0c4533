/*
 * Defines a check on a value of type T, together with the message to show and a ValidationMode.
 */
using AlviLin.DataDomain.Common.Models.Enums;

namespace AlviLin.Device.Interfaces.Validation
{
    public interface IValidationRule<T>
    {
        string ValidationMessage { get; set; }
        bool Check(T value);
        ValidationMode ValidationMode { get; set; }

    }
}
