/*
 * Note attached to a job item by an optional JobItemId; the JobItem navigation is not serialized,
 * so only the id travels with the note.
 */
using AlviLin.DataDomain.Common.Models.Auditing.Interfaces;
using AlviLin.DataDomain.Common.Models.Abstract;
using AlviLin.DataDomain.Common.Sync;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations.Schema;
using System;

namespace AlviLin.DataDomain.Common.Models.JobModels
{
    [DataContract(IsReference = true)]
    public class JobTaskNote : Note
    {
 
        [DataMember]
        public Guid? JobItemId { get; set; }
        [ForeignKey("JobItemId")]
        [IgnoreDataMember]
        public virtual JobItem JobItem { get; set; }
 
    }
}
