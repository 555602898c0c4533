/*
 * Abstract attachment record with a Guid key, a name and a URL, plus audit fields and a
 * soft-delete flag. The data contract keeps object references and accepts images, videos and files
 * as subtypes, so a collection typed as Media, such as a note's attachments, carries each item as
 * its real kind.
 */
using AlviLin.DataDomain.Common.Models.Auditing.Interfaces;
using AlviLin.DataDomain.Common.Models.MediaTypes;
using AlviLin.DataDomain.Common.Sync;
using System;
using System.Runtime.Serialization;

namespace AlviLin.DataDomain.Common.Models.Abstract
{
    /// <summary>
    /// File here is the MediaTypes subtype, because System.IO is not imported in this file.
    /// </summary>
    [DataContract(IsReference = true)]
    [KnownType(typeof(Image))]
    [KnownType(typeof(Video))]
    [KnownType(typeof(File))]
    public abstract class Media : IAuditEntity, ISyncEntity<Guid>
    {
        [DataMember]
        public Guid Id { get; set; }
        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Url { get; set; }

        [DataMember]
        public string CreatedBy { get; set; }

        [DataMember]
        public DateTime CreatedTime { get; set; }

        [DataMember]
        public string ModifiedBy { get; set; }

        [DataMember]
        public DateTime ModifiedTime { get; set; }

        [DataMember]
        public string Discriminator { get; set; }

        /// <summary>
        /// Where the attachment stands remotely (see MediaConstants); sent by the server, not stored.
        /// </summary>
        [DataMember]
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string RemoteLocation { get; set; }

        [DataMember]
        public bool IsDeleted { get; set; }
    }
}
