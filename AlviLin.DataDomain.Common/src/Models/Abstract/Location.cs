/*
 * Abstract address record with a Guid key, postal fields, a free-text description, a GPS point,
 * audit fields and a soft-delete flag. Its data contract keeps object references and names
 * organisation, asset and job locations as known subtypes, so a location typed as this base reads
 * back as its concrete kind.
 */
using AlviLin.DataDomain.Common.Models.Auditing.Interfaces;
using AlviLin.DataDomain.Common.Models.Geocode;
using AlviLin.DataDomain.Common.Models.Spatial;
using AlviLin.DataDomain.Common.Sync;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace AlviLin.DataDomain.Common.Models.Abstract
{
    /// <summary>
    /// Without these KnownType entries, an OrganisationLocation, AssetLocation or JobLocation held
    /// through a Location member would be rejected when the data is read back.
    /// </summary>
    [DataContract(IsReference = true)]
    [KnownType(typeof(OrganisationLocation))]
    [KnownType(typeof(AssetLocation))]
    [KnownType(typeof(JobModels.JobLocation))]
    public abstract class Location : IAuditEntity, ISyncEntity<Guid>
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string StreetNo { get; set; }

        [DataMember]
        public string StreetName { get; set; }

        [DataMember]
        public string Apartment { get; set; }

        [DataMember]
        public string Suburb { get; set; }

        [DataMember]
        public string City { get; set; }

        [DataMember]
        public string State { get; set; }

        [DataMember]
        public string Country { get; set; }

        [DataMember]
        public string PostCode { get; set; }

        [DataMember]
        public string LocationDescription { get; set; }

        /// <summary>
        /// GeoPoint is a separate type, while the street fields are plain strings with no length
        /// limits set here.
        /// </summary>
        [DataMember]
        public GeoPoint GPS { get; set; }

        [DataMember]
        public string CreatedBy { get; set; }
        [DataMember]
        public DateTime CreatedTime { get; set; }
        [DataMember]
        public string ModifiedBy { get; set; }
        [DataMember]
        public DateTime ModifiedTime { get; set; }

        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public bool IsDeleted { get; set; }

        [DataMember]
        public string Discriminator { get; set; }
    }
}
