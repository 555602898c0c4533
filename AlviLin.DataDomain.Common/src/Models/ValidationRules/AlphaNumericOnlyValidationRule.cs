/*
 * Defines an input validation rule whose type tag is fixed by the constructor to the TypeName
 * constant.
 */
using AlviLin.DataDomain.Common.Models.Abstract;
using System;
using System.Runtime.Serialization;

namespace AlviLin.DataDomain.Common.Models.ValidationRules
{
    [DataContract(IsReference = true, Name = "AlphaNumericOnlyValidationRule")]
    public class AlphaNumericOnlyValidationRule : InputValidationRule
    {
        public const string TypeName = "ALPHA NUMERIC ONLY";
        /// <summary>
        /// Constructor for AlphaNumericOnlyValidationRule
        /// </summary>
        public AlphaNumericOnlyValidationRule()
        {
            Type = TypeName;
            // The message starts empty, so the rule carries no default text.
            ValidationMessage = "";
        }     
     
    }
}
