/*
 * Models an organisation with its locations, contacts and type links, plus display image URLs,
 * audit fields and a soft delete flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using AlviLin.DataDomain.Common.Models.Auditing.Interfaces;
using AlviLin.DataDomain.Common.Sync;

namespace AlviLin.DataDomain.Common.Models
{
    [DataContract(IsReference = true)]
    public class Organisation : IAuditEntity, ISyncEntity<long>, ISoftDelete
    {
        /// <summary>
        /// Starts OrganisationLocations and OrganisationContacts as empty HashSets so items can be
        /// added at once; OrganisationOrganisationTypes is not set and stays null.
        /// </summary>
        public Organisation()
        {
            OrganisationLocations = new HashSet<OrganisationLocation>();
            OrganisationContacts = new HashSet<OrganisationContact>();
        }
        public Organisation(string name) : this()
        {
            Name = name;            
        }
        /// <summary>
        /// Chains through this(name) and then this(), so new Organisation("A", "B") gets both empty
        /// collections, Name "A" and Description "B".
        /// </summary>
        public Organisation(string name, string description) : this(name)
        {
            Description = description;
        }
        [DataMember]
        public long Id { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Description { get; set; }
        /// <summary>
        /// A plain List rather than a virtual ICollection, so it is not set up for lazy loading
        /// proxies.
        /// </summary>
        [DataMember]
        public List<OrganisationOrganisationType> OrganisationOrganisationTypes { get; set; }
        [DataMember]
        public virtual ICollection<OrganisationLocation> OrganisationLocations { get; set; }

        [DataMember]
        public virtual ICollection<OrganisationContact> OrganisationContacts { get; set; }
        [DataMember]
        public bool IsActive { get; set; }
        [DataMember]
        public string CreatedBy { get; set; }
        [DataMember]
        public System.DateTime CreatedTime { get; set; }
        [DataMember]
        public string ModifiedBy { get; set; }
        [DataMember]
        public System.DateTime ModifiedTime { get; set; }
        [DataMember]
        public string LandscapeImageUrl { get; set; }
        [DataMember]
        public string PortraitImageUrl { get; set; }
        /// <summary>
        /// IsDeleted has no DataMember, so it is left out when serialized under this DataContract.
        /// </summary>
        public bool IsDeleted { get; set; }
    }
}
