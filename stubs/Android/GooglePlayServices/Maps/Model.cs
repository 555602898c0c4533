// Stand-in for Google Play services' map model (Android.Gms.Maps.Model): coordinates, bounds, camera
// positions, markers, polylines and marker icons.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;

namespace Android.Gms.Common
{
    public enum ConnectionResult
    {
        Success = 0,
        ServiceMissing = 1
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>The stand-in's services are always there.</summary>
        public int IsGooglePlayServicesAvailable(Android.Content.Context context) => (int)ConnectionResult.Success;
    }
}

namespace Android.Gms.Maps.Model
{
    public class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude)
        {
            Latitude = Math.Max(-90, Math.Min(90, latitude));
            Longitude = longitude >= -180 && longitude < 180 ? longitude : ((longitude - 180) % 360 + 360) % 360 - 180;
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public override string ToString() => FormattableString.Invariant($"lat/lng: ({Latitude},{Longitude})");
    }

    public class LatLngBounds : Java.Lang.Object
    {
        /// <summary>
        /// Takes any corners without a check, whereas the real constructor throws
        /// IllegalArgumentException when the southern latitude is greater than the northern one.
        /// </summary>
        public LatLngBounds(LatLng southwest, LatLng northeast)
        {
            Southwest = southwest;
            Northeast = northeast;
        }

        public LatLng Southwest { get; }
        public LatLng Northeast { get; }

        public LatLng Center => new LatLng((Southwest.Latitude + Northeast.Latitude) / 2,
            Southwest.Longitude <= Northeast.Longitude
                ? (Southwest.Longitude + Northeast.Longitude) / 2
                : (Southwest.Longitude + Northeast.Longitude + 360) / 2);

        public bool Contains(LatLng point)
        {
            if (point.Latitude < Southwest.Latitude || point.Latitude > Northeast.Latitude)
                return false;
            // Bounds that cross the 180th meridian have their west edge east of their east edge.
            return Southwest.Longitude <= Northeast.Longitude
                ? point.Longitude >= Southwest.Longitude && point.Longitude <= Northeast.Longitude
                : point.Longitude >= Southwest.Longitude || point.Longitude <= Northeast.Longitude;
        }

        public override string ToString() => $"LatLngBounds{{southwest={Southwest}, northeast={Northeast}}}";

        public sealed class Builder : Java.Lang.Object
        {
            double _south = double.PositiveInfinity, _north = double.NegativeInfinity;
            double _west = double.NaN, _east = double.NaN;

            public Builder Include(LatLng point)
            {
                _south = Math.Min(_south, point.Latitude);
                _north = Math.Max(_north, point.Latitude);
                if (double.IsNaN(_west))
                {
                    _west = _east = point.Longitude;
                }
                else if (!InLongitudes(point.Longitude))
                {
                    // Widens toward the side that adds less longitude.
                    if (Mod360(_west - point.Longitude) < Mod360(point.Longitude - _east))
                        _west = point.Longitude;
                    else
                        _east = point.Longitude;
                }
                return this;
            }

            public LatLngBounds Build()
            {
                if (double.IsNaN(_west))
                    throw new Java.Lang.IllegalStateException("no included points");
                return new LatLngBounds(new LatLng(_south, _west), new LatLng(_north, _east));
            }

            bool InLongitudes(double lng) => _west <= _east ? lng >= _west && lng <= _east : lng >= _west || lng <= _east;

            static double Mod360(double v) => (v % 360 + 360) % 360;
        }
    }

    public class VisibleRegion : Java.Lang.Object
    {
        /// <summary>
        /// Holds only the bounds, whereas the real VisibleRegion also gives the four corner points
        /// nearLeft, nearRight, farLeft and farRight.
        /// </summary>
        public VisibleRegion(LatLngBounds latLngBounds)
        {
            LatLngBounds = latLngBounds;
        }

        public LatLngBounds LatLngBounds { get; }
    }

    public class CameraPosition : Java.Lang.Object
    {
        /// <summary>
        /// No check on the values here, whereas the real constructor throws on a null target and on
        /// a tilt outside 0 to 90 degrees.
        /// </summary>
        public CameraPosition(LatLng target, float zoom, float tilt, float bearing)
        {
            Target = target;
            Zoom = zoom;
            Tilt = tilt;
            Bearing = bearing;
        }

        public LatLng Target { get; }
        public float Zoom { get; }
        public float Tilt { get; }
        public float Bearing { get; }

        public static Builder InvokeBuilder() => new Builder();

        public sealed class Builder : Java.Lang.Object
        {
            /// <summary>
            /// Starts at 0,0, so Build without Target gives a camera there, whereas the real
            /// builder has no target until one is set and building then fails on the null target;
            /// tilt and bearing are always 0 here, whereas the real builder has setters for both.
            /// </summary>
            LatLng _target = new LatLng(0, 0);
            float _zoom;

            public Builder Target(LatLng location)
            {
                _target = location;
                return this;
            }

            public Builder Zoom(float zoom)
            {
                _zoom = zoom;
                return this;
            }

            public CameraPosition Build() => new CameraPosition(_target, _zoom, 0, 0);
        }
    }

    /// <summary>A marker image: a bitmap, a drawable of the app, or a description of what is drawn.</summary>
    public class BitmapDescriptor : Java.Lang.Object
    {
        internal BitmapDescriptor(Bitmap bitmap, int resourceId, string description)
        {
            Bitmap = bitmap;
            ResourceId = resourceId;
            Description = description;
        }

        public Bitmap Bitmap { get; }
        public int ResourceId { get; }
        public string Description { get; }

        public override string ToString() => Description;
    }

    public static class BitmapDescriptorFactory
    {
        /// <summary>The image is taken at once, so the bitmap may be recycled afterwards.</summary>
        public static BitmapDescriptor FromBitmap(Bitmap image) =>
            new BitmapDescriptor(image.Copy(Bitmap.Config.Argb8888, false), 0, $"bitmap {image.Width}x{image.Height}");

        public static BitmapDescriptor FromResource(int resourceId) =>
            new BitmapDescriptor(null, resourceId, "drawable 0x" + resourceId.ToString("x"));

        public static BitmapDescriptor DefaultMarker() => new BitmapDescriptor(null, 0, "default marker");

        internal static BitmapDescriptor Described(string description) => new BitmapDescriptor(null, 0, description);
    }

    public class MarkerOptions : Java.Lang.Object
    {
        public LatLng Position { get; private set; }
        public string Title { get; private set; }
        public string Snippet { get; private set; }
        public BitmapDescriptor Icon { get; private set; }

        public MarkerOptions SetPosition(LatLng position) { Position = position; return this; }
        public MarkerOptions SetTitle(string title) { Title = title; return this; }
        public MarkerOptions SetSnippet(string snippet) { Snippet = snippet; return this; }
        public MarkerOptions SetIcon(BitmapDescriptor icon) { Icon = icon; return this; }
    }

    public class Marker : Java.Lang.Object
    {
        readonly GoogleMap _map;

        internal Marker(GoogleMap map, string id, MarkerOptions options)
        {
            _map = map;
            Id = id;
            Position = options.Position ?? throw new Java.Lang.IllegalArgumentException("no position");
            Title = options.Title;
            Snippet = options.Snippet;
            Icon = options.Icon ?? BitmapDescriptorFactory.DefaultMarker();
        }

        public string Id { get; }
        public LatLng Position { get; set; }
        public string Title { get; set; }
        public string Snippet { get; set; }
        public BitmapDescriptor Icon { get; private set; }
        public Java.Lang.Object Tag { get; set; }
        public bool IsInfoWindowShown => _map.InfoWindowMarker == this;

        public void SetIcon(BitmapDescriptor icon) => Icon = icon;
        public void Remove() => _map.Remove(this);
        public void ShowInfoWindow() => _map.ShowInfoWindow(this);
        public void HideInfoWindow() => _map.HideInfoWindow(this);

        public override string ToString() => $"Marker {Id} \"{Title}\" {Position} [{Icon}]";
    }

    public class PolylineOptions : Java.Lang.Object
    {
        public List<LatLng> Points { get; } = new List<LatLng>();
        public int Color { get; private set; } = unchecked((int)0xFF000000);
        public float Width { get; private set; } = 10;

        public PolylineOptions Add(params LatLng[] points)
        {
            Points.AddRange(points);
            return this;
        }

        public PolylineOptions InvokeColor(int color) { Color = color; return this; }
        public PolylineOptions InvokeWidth(float width) { Width = width; return this; }
    }

    public class Polyline : Java.Lang.Object
    {
        readonly GoogleMap _map;

        internal Polyline(GoogleMap map, PolylineOptions options)
        {
            _map = map;
            Points = options.Points.ToList();
            Color = options.Color;
            Width = options.Width;
        }

        public IList<LatLng> Points { get; }
        public int Color { get; }
        public float Width { get; }

        public void Remove() => _map.Remove(this);
    }
}
