/*
 * Lists the places a value can be drawn from, with fixed numbers 0 to 11 and a Description label
 * for each.
 */
using System;
using System.ComponentModel;

namespace AlviLin.DataDomain.Common.Models.Enums
{
    public enum DataSource
    {
        [Description("Not Set")]
        NotSet = 0,

        [Description("Asset Attribute")]
        AssetAttribute = 1,

        [Description("Job Number")]
        JobNumber = 2,

        /// <summary>
        /// Several labels drop the Job prefix; for example, JobAssignedUser shows as Assigned User,
        /// so a label and its member name can differ.
        /// </summary>
        [Description("Assigned User")]
        JobAssignedUser = 3,

        [Description("Organisation")]
        JobOrganisation = 4,

        [Description("Location")]
        JobLocation = 5,

        [Description("Contacts")]
        JobContacts = 6,

        [Description("Job Attribute")]
        JobAttribute = 7,

        [Description("Task Item")]
        TaskItem = 8,

        [Description("Static Value")]
        StaticValue = 9,

        [Description("Expression")]
        Expression = 10,

        [Description("Job Description")]
        JobDescription = 11,
    }
}
