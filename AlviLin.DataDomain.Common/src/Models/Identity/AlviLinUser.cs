/*
 * Application user built on ASP.NET Core Identity's IdentityUser. It adds a name, mobile number,
 * description, active flag, image URL, group memberships, audit fields, soft delete, and the last
 * known location with its time.
 */
using AlviLin.DataDomain.Common.Models.Auditing.Interfaces;
using AlviLin.DataDomain.Common.Models.Spatial;
using AlviLin.DataDomain.Common.Sync;
using Microsoft.AspNetCore.Identity;
using System;
using System.Collections.Generic;

namespace AlviLin.DataDomain.Common.Models.Identity
{
    /// <summary>
    /// ISyncEntity&lt;string&gt; uses a string key because IdentityUser's Id is a string.
    /// </summary>
    public class AlviLinUser : IdentityUser, IAuditEntity, ISyncEntity<string>
    {
        #region IdentityEntities
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string MobileNumber { get; set; }
        public string Description { get; set; }
        public bool IsActive { get; set; }
        public string ImageUrl { get; set; }
        public virtual ICollection<AlviLinUserGroup> AlviLinUserGroups { get; set; }

        #endregion

        #region IAuditEntity

        public string CreatedBy { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime CreatedTime { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime ModifiedTime { get; set; }
        #endregion
        public virtual GeoPoint LastLocation { get; set; }

        /// <summary>
        /// Nullable, so a user with no recorded location time has null here.
        /// </summary>
        public DateTime? LastLocationTimeStamp { get; set; }
    }
}
