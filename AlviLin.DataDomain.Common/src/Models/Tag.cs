/*
 * Describes a named tag linked to job filters, with audit fields but no soft-delete flag.
 */
using AlviLin.DataDomain.Common.Models.Auditing.Interfaces;
using AlviLin.DataDomain.Common.Models.JobModels;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace AlviLin.DataDomain.Common.Models
{
    [DataContract(IsReference = true, Name = "Tag")]
    public class Tag: IAuditEntity
    {
        /// <summary>
        /// The key is an int, where the other entities here use long.
        /// </summary>
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Starts as an empty list, so filters can be added to a new tag without a null check.
        /// </summary>
        [DataMember]
        public ICollection<JobFilter> JobFilters { get; set; } = new List<JobFilter>();


        /* Auditing properties */
        [DataMember]
        public string CreatedBy { get; set; }

        [DataMember]
        public DateTime CreatedTime { get; set; }

        [DataMember]
        public string ModifiedBy { get; set; }

        [DataMember]
        public DateTime ModifiedTime { get; set; }
    }
}
