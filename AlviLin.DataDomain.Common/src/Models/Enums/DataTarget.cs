/*
 * Lists where a value can be written, with fixed numbers 0 to 3.
 */
using System;
using System.ComponentModel;

namespace AlviLin.DataDomain.Common.Models.Enums
{
    public enum DataTarget
    {
        [Description("Not Set")]
        NotSet = 0,

        /// <summary>
        /// These names repeat DataSource members but with different numbers; JobAttribute is 1 here
        /// and 7 there, so convert between the two by name.
        /// </summary>
        [Description("Job Attribute")]
        JobAttribute = 1,

        [Description("Task Item")]
        TaskItem = 2,

        [Description("Asset Attribute")]
        AssetAttribute = 3
    }
}
