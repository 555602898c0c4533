/*
 * Captures one version of a location's address, repeating every address field and limit of
 * LocationRegister and adding how the version was produced. Operation, Method, LocationSource and
 * LocationSourceTag record its origin, while IsPartialMatch, LocationType, ServiceProviderPlaceId
 * and ServiceAddressType hold further details. Each version belongs to exactly one register entry
 * through the required LocationRegisterId.
 */
using AlviLin.DataDomain.Common.Models.Auditing;
using AlviLin.DataDomain.Common.Models.Auditing.Interfaces;
using AlviLin.DataDomain.Common.Models.Enums;
using AlviLin.DataDomain.Common.Models.Interface;
using AlviLin.DataDomain.Common.Models.Spatial;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace AlviLin.DataDomain.Common.Models
{
    public class LocationVersion : IAuditEntity
    {
        /// <summary>
        /// The address fields below keep the same StringLength limits as LocationRegister, so a
        /// value that fits one side fits the other.
        /// </summary>
        [DataMember]
        public long Id { get; set; }
        [DataMember]
        [StringLength(100)]
        public string FlatOrUnit { get; set; }
        [DataMember]
        [StringLength(50)]
        public string StreetNumber { get; set; }
        [DataMember]
        [StringLength(100)]
        public string Apartment { get; set; }
        [DataMember]
        [StringLength(100)]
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
        [DataMember]
        [StringLength(100)]
        public string StateTerritory { get; set; }
        [DataMember]
        [StringLength(100)]
        public string Country { get; set; }
        [DataMember]
        [StringLength(25)]
        public string PostCode { get; set; }
        [DataMember]
        [StringLength(500)]
        public string LocationDescription { get; set; }
        [DataMember]
        [StringLength(10)]
        public string Zone { get; set; }
        [DataMember]
        public GeoPoint GPSCoordinate { get; set; }
        /// <summary>
        /// Same 0.0 to 1.0 inclusive Range as on LocationRegister; a null value skips the check.
        /// </summary>
        [DataMember]
        [Range(typeof(float), "0.0", "1.0")]
        public float? Precision { get; set; }
        [DataMember]
        [Range(typeof(float), "0.0", "1.0")]
        public float? Confidence { get; set; }
        [DataMember]
        [StringLength(50)]
        public string CreatedBy { get; set; }
        [DataMember]
        public System.DateTime CreatedTime { get; set; }
        [DataMember]
        [StringLength(50)]
        public string ModifiedBy { get; set; }
        [DataMember]
        public System.DateTime ModifiedTime { get; set; }
        // location register association
        [DataMember]
        public long LocationRegisterId { get; set; }
        /// <summary>
        /// ForeignKey binds this navigation to the non-nullable LocationRegisterId above.
        /// </summary>
        [DataMember]
        [ForeignKey("LocationRegisterId")]
        public virtual LocationRegister LocationRegister { get; set; }
        /// <summary>
        /// Operation and Method are free strings capped at 50 characters.
        /// </summary>
        [DataMember]
        [StringLength(50)]
        public string Operation { get; set; }
        [DataMember]
        [StringLength(50)]
        public string Method { get; set; }
        /// <summary>
        /// LocationSource is an enum value; LocationSourceTag adds up to 100 characters of free
        /// text beside it.
        /// </summary>
        [DataMember]
        public LocationSource LocationSource { get; set; }
        [DataMember]
        [StringLength(100)]
        public string LocationSourceTag { get; set; }
        /// <summary>
        /// A nullable bool gives three states: true, false or not recorded.
        /// </summary>
        [DataMember]
        public bool? IsPartialMatch { get; set; }
        /// <summary>
        /// LocationType, ServiceProviderPlaceId and ServiceAddressType have no StringLength, unlike
        /// the fields above.
        /// </summary>
        [DataMember]
        public string LocationType { get; set; }
        [DataMember]
        public string ServiceProviderPlaceId { get; set; }
        [DataMember]
        public string ServiceAddressType { get; set; }
    }
}
