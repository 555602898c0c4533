using AlviLin.DataDomain.Common.Models.Auditing.Interfaces;
using AlviLin.DataDomain.Common.Models.Identity;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AlviLin.DataDomain.Common.Models
{
    /// <summary>
    /// Template of an attachment a task asks for; the attachment itself is made when the task's
    /// results are saved against a job. SecurityOptions are the groups allowed to see it.
    /// </summary>
    [DataContract(IsReference = true)]
    public class AttachmentTypeTemplate : IAuditEntity
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public virtual ICollection<AlviLinGroup> SecurityOptions { get; set; }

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
