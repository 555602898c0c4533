/*
 * Holds a named report template whose Parameters are kept as one string with no length limit,
 * while Name and Description are length-limited.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using AlviLin.DataDomain.Common.Models.Enums;
using AlviLin.DataDomain.Common.Models.JobModels;


namespace AlviLin.DataDomain.Common.Models
{
    public class ReportTemplate
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        [StringLength(100)]
        public string Name { get; set; }

        [DataMember]
        public string Parameters { get; set; }

        /// <summary>
        /// Description is capped at 1000 characters, ten times the Name limit.
        /// </summary>
        [DataMember]
        [StringLength(1000)]
        public string Description { get; set; }

    }
}
