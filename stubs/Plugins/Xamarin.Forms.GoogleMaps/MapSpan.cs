// Stand-in for Xamarin.Forms.GoogleMaps' Distance, MapSpan and MapRegion: the area a map shows.
using System;

namespace Xamarin.Forms.GoogleMaps
{
    public struct Distance
    {
        Distance(double meters)
        {
            Meters = meters;
        }

        /// <summary>
        /// Meters is internal and FromMeters is the only factory here, while the library's Distance
        /// exposes Meters, Kilometers and Miles publicly and can also be made from kilometres or
        /// miles.
        /// </summary>
        internal double Meters { get; }

        public static Distance FromMeters(double meters) => new Distance(meters);
    }

    public sealed class MapSpan
    {
        const double MetersPerDegree = 111320d;

        MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = latitudeDegrees;
            LongitudeDegrees = longitudeDegrees;
        }

        internal Position Center { get; }
        internal double LatitudeDegrees { get; }
        internal double LongitudeDegrees { get; }

        /// <summary>The square around center reaching radius to each side.</summary>
        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            var latitudeDegrees = 2 * radius.Meters / MetersPerDegree;
            var cos = Math.Cos(center.Latitude * Math.PI / 180);
            var longitudeDegrees = cos > 1e-9 ? Math.Min(360, latitudeDegrees / cos) : 360;
            return new MapSpan(center, latitudeDegrees, longitudeDegrees);
        }
    }

    /// <summary>The area the map shows, by its south-west (near left) and north-east (far right) corners.</summary>
    public sealed class MapRegion
    {
        internal MapRegion(Position nearLeft, Position farRight)
        {
            NearLeft = nearLeft;
            FarRight = farRight;
        }

        public Position NearLeft { get; }
        public Position FarRight { get; }

        internal static MapRegion FromSpan(MapSpan span)
        {
            var c = span.Center;
            var lat = span.LatitudeDegrees / 2;
            var lng = span.LongitudeDegrees / 2;
            return new MapRegion(new Position(Math.Max(-90, c.Latitude - lat), c.Longitude - lng),
                new Position(Math.Min(90, c.Latitude + lat), c.Longitude + lng));
        }
    }
}
