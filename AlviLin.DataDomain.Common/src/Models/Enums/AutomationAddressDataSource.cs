/*
 * Lists where automation reads address data from, each with a Description display label.
 */
using System;
using System.ComponentModel;

namespace AlviLin.DataDomain.Common.Models.Enums
{
    public enum AutomationAddressDataSource
    {
        [Description("Task")]
        Task,

        [Description("Job Attribute")]
        JobAttribute,

        [Description("Asset Attribute")]
        AssetAttribute,

        /// <summary>
        /// The label reads Location although the member is JobLocation; its value is 3 by
        /// declaration order.
        /// </summary>
        [Description("Location")]
        JobLocation,

        [Description("Task Item")]
        TaskItem,

        [Description("Static Value")]
        StaticValue
    }
}
