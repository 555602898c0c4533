/*
 * Records one user activity with its user, optional job and task, platform, version, position and
 * times. Unlike the other models it has no ModifiedTime or IsDeleted and is not an ISyncEntity, so
 * GetSyncMetaData does not apply to it. Its DataContract has no IsReference, so it is written as
 * plain values.
 */
using AlviLin.DataDomain.Common.Models.Auditing;
using AlviLin.DataDomain.Common.Models.Spatial;
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace AlviLin.DataDomain.Common.Models
{
    /// <summary>
    /// One timed user activity (application or task start and stop), kept on the device until it
    /// is pushed to the server.
    /// </summary>
    [DataContract]
    public class UserActivityLog
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public ActivityType ActivityType { get; set; }

        /// <summary>
        /// Limited to 50 characters, as is AssignedUserId.
        /// </summary>
        [DataMember]
        [StringLength(50)]
        public string UserId { get; set; }

        [DataMember]
        [StringLength(50)]
        public string AssignedUserId { get; set; }

        /// <summary>
        /// Nullable with JobTaskId, so an activity can be logged with no job or task.
        /// </summary>
        [DataMember]
        public Guid? JobId { get; set; }

        [DataMember]
        public Guid? JobTaskId { get; set; }

        [DataMember]
        public MessageSource Platform { get; set; }

        [DataMember]
        [StringLength(50)]
        public string VersionInfo { get; set; }

        [DataMember]
        public GeoPoint GPS { get; set; }

        [DataMember]
        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// Nullable, so a log can be saved before this time is set.
        /// </summary>
        [DataMember]
        public DateTime? ProcessDateTime { get; set; }
    }
}
