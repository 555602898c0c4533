/*
 * Holds a bindable value together with a list of validation rules, and turns rule failures into
 * error and warning messages for the UI. Validate runs the rules against ValueToRequire when that
 * has a non-default value with non-empty text, and against Value otherwise. Errors is filled from
 * rules in Error mode, and Warnings from rules in Warning mode only when none of the error rules
 * fail. IsValid is set from Errors, and GetErrors and GetWarnings format the current lists for
 * display.
 */
using AlviLin.DataDomain.Common.Models.Enums;
using AlviLin.Device.Interfaces.Validation;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AlviLin.Device.Foundation.Validation
{
    /// <summary>
    /// Validatable object.
    /// This class allows to perform the validations configured for this object.
    /// </summary>
    public class ValidatableObject<T> : BindableBase
    {
        #region Atributos

        /// <summary>
        /// Callers add rules through Validations, and the order of the rules sets the order of the
        /// messages.
        /// </summary>
        private readonly List<IValidationRule<T>> _validations;
        private List<string> _errors;
        private List<string> _warnings;
        private T _value;
        private bool _isValid;
        #endregion

        #region Propiedades

        public List<IValidationRule<T>> Validations => _validations;

        public List<string> Errors
        {
            get => _errors;
            set => SetProperty(ref _errors, value, nameof(Errors));
        }

        public List<string> Warnings
        {
            get => _warnings;
            set => SetProperty(ref _warnings, value, nameof(Warnings));
        }

        public T Value
        {
            get => _value;
            set => SetProperty(ref _value, value);
        }

        /// <summary>
        /// Raises no change notification; when it holds a non-default value with non-empty text, it
        /// replaces Value as the input to every rule.
        /// </summary>
        public T ValueToRequire { get; set; }

        public bool IsValid
        {
            get => _isValid;
            set => SetProperty(ref _isValid, value);
        }

        #endregion

        #region Constructores

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="ValidatableObject{T}" /> class.
        /// </summary>
        public ValidatableObject()
        {
            _isValid = true;
            _errors = new List<string>();
            _warnings = new List<string>();
            _validations = new List<IValidationRule<T>>();
        }

        #endregion

        #region Métodos Públicos

        /// <summary>
        /// Perform all the validations.
        /// </summary>
        /// <returns><c>true</c>, if is valid, <c>false</c> otherwise.</returns>
        public bool Validate()
        {
            // Empties the existing list in place before a new list replaces it, so a caller
            // holding the old reference also sees it cleared.
            Errors.Clear();

            // Example: for an int object a ValueToRequire of 0 equals default(int), so Value is
            // checked instead; for strings, both null and empty fall back to Value.
            if (!String.IsNullOrEmpty($"{ValueToRequire}") && !EqualityComparer<T>.Default.Equals(ValueToRequire, default(T)))
            {
                var errors = _validations.Where(v => v.ValidationMode == ValidationMode.Error && !v.Check(ValueToRequire))
                     .Select(v => v.ValidationMessage);

                Errors = errors.ToList();
            }
            else
            {
                var errors = _validations.Where(v => v.ValidationMode == ValidationMode.Error && !v.Check(Value))
                     .Select(v => v.ValidationMessage);

                Errors = errors.ToList();
            }

            // Warnings are not recomputed when errors exist, so Warnings keeps its contents from
            // the previous Validate call.
            IsValid = !Errors.Any();

            if (IsValid)
            {
                // Now lets do the warnings
                if (!String.IsNullOrEmpty($"{ValueToRequire}") && !EqualityComparer<T>.Default.Equals(ValueToRequire, default(T)))
                {
                    var errors = _validations.Where(v => v.ValidationMode == ValidationMode.Warning && !v.Check(ValueToRequire))
                         .Select(v => v.ValidationMessage);

                    Warnings = errors.ToList();
                }
                else
                {
                    var errors = _validations.Where(v => v.ValidationMode == ValidationMode.Warning && !v.Check(Value))
                     .Select(v => v.ValidationMessage);

                    Warnings = errors.ToList();
                }
            }

            return IsValid;
        }

        public string GetWarnings()
        {
            StringBuilder sb = new StringBuilder();

            // Each message goes on its own line after a dash; an empty list gives an empty string.
            foreach (string error in Warnings)
            {
                sb.AppendLine("- " + error);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Compiles all errors into a single string.
        /// </summary>
        /// <returns>A <see cref="string"/>.</returns>
        public string GetErrors()
        {
            StringBuilder sb = new StringBuilder();

            foreach (string error in Errors)
            {
                sb.AppendLine("- " + error);
            }

            return sb.ToString();
        }

        #endregion
    }
}
