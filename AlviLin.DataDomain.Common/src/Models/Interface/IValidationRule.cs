/*
 * Declares a validation rule with an id, a type string and a message, linked to one
 * WorkflowTaskItem.
 */
using System;

namespace AlviLin.DataDomain.Common.Models.Interface
{
    public interface IValidationRule
    {
        long Id { get; set; }
        string Type { get; set; }
        string ValidationMessage { get; set; }
        WorkflowTaskItem WorkflowTaskItem { get; set; }
    }
}
