using AlviLin.DataDomain.Common.Models.Abstract;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace AlviLin.DataDomain.Common.Models.ValidationRules
{
    /// <summary>
    /// Should throw an error if any of the values is not an alphabet e.g. C, D, R, C etc.
    /// </summary>
    [DataContract(IsReference = true, Name = "AlphaOnlyValidationRule")]
    public class AlphaOnlyValidationRule : InputValidationRule
    {
        /// <summary>
        /// Stored as the rule's Type; existing rows hold this exact text, so it must stay
        /// unchanged.
        /// </summary>
        public const string TypeName = "ALPHA ONLY";

        public AlphaOnlyValidationRule() 
        {
            Type = TypeName; 
            // Starts as an empty string rather than null.
            ValidationMessage = "";
        }     
     
    }
}
