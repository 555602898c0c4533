/*
 * Named rate grouped by category; Category and Name are capped at 100 characters, and the Range
 * attribute accepts Rate only from 0.0 to 1.0 inclusive.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

namespace AlviLin.DataDomain.Common.Models.Geocode
{
    public class GeocodeReliabilityMatrix
    {
        [DataMember]
        public long Id { get; set; }

        [StringLength(100)]
        [DataMember]
        public string Category { get; set; }
        
        [DataMember]
        [StringLength(100)]
        public string Name { get; set; }
        [Range(typeof(float), "0.0", "1.0")]
        [DataMember]
        public float Rate { get; set; }
    }
}
