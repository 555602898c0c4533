/*
 * Lists the parts an address or position can be split into, each with a Description attribute that
 * holds its display label.
 */
using System;
using System.ComponentModel;

namespace AlviLin.DataDomain.Common.Models.Enums
{
    /// <summary>
    /// No member has an explicit value, so values follow declaration order, from FlatOrUnit at 0 to
    /// Confidence at 18.
    /// </summary>
    public enum AddressComponents
    {
        [Description("Flat Or Unit")]
        FlatOrUnit,

        /// <summary>
        /// Label spacing varies: StreetNumber and PostCode have no space, unlike Street Name, so
        /// code matching on labels must use them exactly.
        /// </summary>
        [Description("StreetNumber")]
        StreetNumber,

        [Description("Apartment")]
        Apartment,

        [Description("Building Name")]
        BuildingName,

        [Description("Street Name")]
        StreetName,

        [Description("Street Type")]
        StreetType,

        [Description("Suburb")]
        Suburb,

        [Description("Town or City")]
        TownCity,

        [Description("State or Territory")]
        StateTerritory,

        [Description("Country")]
        Country,

        [Description("PostCode")]
        PostCode,

        [Description("Location Description")]
        LocationDescription,

        [Description("Zone")]
        Zone,

        [Description("Latitude")]
        Latitude,

        [Description("Longitude")]
        Longitude,

        [Description("Hdop")]
        Hdop,

        /// <summary>
        /// This label names three values separated by commas, where the members around it each name
        /// one.
        /// </summary>
        [Description("Lat,Long,Hdop")]
        LatLongHdopString,

        [Description("Precision")]
        Precision,

        [Description("Confidence")]
        Confidence
    }
}
