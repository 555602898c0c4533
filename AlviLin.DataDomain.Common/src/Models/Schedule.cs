/*
 * Describes a calendar entry with a start and an end, an all-day flag, recurrence data held as
 * plain strings, and audit fields. Unlike most entities beside it, it has no soft-delete flag.
 */
using AlviLin.DataDomain.Common.Models.Auditing.Interfaces;
using System;
using System.Runtime.Serialization;

namespace AlviLin.DataDomain.Common.Models
{
    /// <summary>
    /// IsReference makes the data contract serializer keep object identity, so an instance reached
    /// twice is written once and then referenced.
    /// </summary>
    [DataContract(IsReference = true, Name = "Schedule")]
    public class Schedule : IAuditEntity
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public Boolean IsAllDay { get; set; }

        [DataMember]
        public DateTime StartDate { get; set; }

        [DataMember]
        public DateTime EndDate { get; set; }

        [DataMember]
        public string RecurrenceId { get; set; }

        [DataMember]
        public string RecurrenceRule { get; set; }

        [DataMember]
        public string RecurrenceException { get; set; }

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
