/*
 * Builds the JSON request body that pairs a user id with a GPS position. It serializes as a "user"
 * string and a "location" object that holds "latitude" and "longitude" numbers.
 */
using AlviLin.DataDomain.Common.Models.Identity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using AlviLin.DataDomain.Common.Models.Spatial;


namespace AlviLin.Device.Models
{ 
    public class DebiRequest
    {
        /// <summary>
        /// A null user only leaves User null. The gps point must be non-null and carry both
        /// coordinates, since each one is read through Value.
        /// </summary>
        public DebiRequest(AlviLinUser user, GeoPoint gps)
        {
            User = user?.Id;
            Location = new Dictionary<string, double>();
            Location.Add("latitude", gps.Latitude.Value);
            Location.Add("longitude", gps.Longitude.Value);
        }

        [JsonProperty(PropertyName="user")]
        public String User { get; set; }

        [JsonProperty(PropertyName="location")]
        public Dictionary<string, double> Location { get; set; }
    }
}
