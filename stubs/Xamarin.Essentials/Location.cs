// Stand-in for Xamarin.Essentials' Location, DistanceUnits and the distance between two locations
// (great-circle distance on the earth's mean radius).
using System;

namespace Xamarin.Essentials
{
    public enum DistanceUnits
    {
        Kilometers,
        Miles
    }

    public class Location
    {
        const double EarthRadiusKm = 6371.0088;
        const double MilesPerKm = 0.621371192;

        public Location() { }

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Timestamp = DateTimeOffset.UtcNow;
        }

        public DateTimeOffset Timestamp { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Accuracy { get; set; }

        public static double CalculateDistance(Location locationStart, Location locationEnd, DistanceUnits units)
        {
            var lat1 = Radians(locationStart.Latitude);
            var lat2 = Radians(locationEnd.Latitude);
            var dLat = lat2 - lat1;
            var dLng = Radians(locationEnd.Longitude - locationStart.Longitude);
            var h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
            var km = 2 * EarthRadiusKm * Math.Asin(Math.Min(1, Math.Sqrt(h)));
            return units == DistanceUnits.Miles ? km * MilesPerKm : km;
        }

        static double Radians(double degrees) => degrees * Math.PI / 180;

        public override string ToString() => FormattableString.Invariant($"Latitude: {Latitude}, Longitude: {Longitude}, Accuracy: {Accuracy}");
    }
}
