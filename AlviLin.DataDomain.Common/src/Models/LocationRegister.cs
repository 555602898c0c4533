/*
 * Holds the current address details of a location together with its external references and its
 * versions. The address is split into unit, number, building, street, locality, state, country and
 * post code fields, each length limited, with an optional GPS point and nullable precision and
 * confidence scores. LocationReference and LocationVersion rows both point back here through a
 * required LocationRegisterId.
 */
using AlviLin.DataDomain.Common.Models.Auditing;
using AlviLin.DataDomain.Common.Models.Auditing.Interfaces;
using AlviLin.DataDomain.Common.Models.Interface;
using AlviLin.DataDomain.Common.Models.Spatial;
using AlviLin.DataDomain.Common.Sync;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace AlviLin.DataDomain.Common.Models
{
    /// <summary>
    /// Contains the base details of the location.
    /// Location may exists in different systems. In order to refer to the correct location, we provide the reference type and value.
    /// </summary>
    public class LocationRegister : IAuditEntity
    {
        [DataMember]
        public long Id { get; set; }
        [DataMember]
        [StringLength(100)]        
        public string FlatOrUnit { get; set; }
        [StringLength(50)]
        [DataMember]
        public string StreetNumber { get; set; }
        [DataMember]
        [StringLength(100)]
        public string Apartment { get; set; }
        [StringLength(100)]
        [DataMember]
        public string BuildingName { get; set; }
        [DataMember]
        [StringLength(100)]
        public string StreetName { get; set; }
        [DataMember]
        [StringLength(50)]
        public string StreetType { get; set; }
        [DataMember]
        [StringLength(100)]
        public string Suburb { get; set; }
        [DataMember]
        [StringLength(100)]
        public string TownCity { get; set; }
        [StringLength(100)]
        [DataMember]
        public string StateTerritory { get; set; }
        [DataMember]
        [StringLength(100)]
        public string Country { get; set; }
        [DataMember]
        [StringLength(25)]
        public string PostCode { get; set; }        
        [StringLength(500)]
        [DataMember]
        public string LocationDescription { get; set; }
        [DataMember]
        [StringLength(10)]
        public string Zone { get; set; }
        [DataMember]
        public GeoPoint GPSCoordinate { get; set; }
        /// <summary>
        /// Range limits Precision to 0.0 through 1.0 inclusive during validation: null passes, 0.75
        /// passes and 1.2 fails. Confidence below follows the same rule.
        /// </summary>
        [Range(typeof(float), "0.0", "1.0")]
        [DataMember]
        public float? Precision { get; set; }
        [DataMember]
        [Range(typeof(float), "0.0", "1.0")]
        public  float? Confidence { get; set; }
        /// <summary>
        /// CreatedBy and ModifiedBy are capped at 50 characters here, unlike the audit strings in
        /// most other models, which have no limit.
        /// </summary>
        [DataMember]
        [StringLength(50)]
        public string CreatedBy { get; set; }
        [DataMember]
        public System.DateTime CreatedTime { get; set; }
        [StringLength(50)]
        [DataMember]
        public string ModifiedBy { get; set; }
        [DataMember]
        public System.DateTime ModifiedTime { get; set; }
        /// <summary>
        /// Both collections are lazily loadable and not initialised in this class, so they are null
        /// on a new instance until set or loaded.
        /// </summary>
        [DataMember]
        public virtual ICollection<LocationReference> LocationReferences { get; set; }
        [DataMember]
        public virtual ICollection<LocationVersion> LocationVersions { get; set; }

    }
}
