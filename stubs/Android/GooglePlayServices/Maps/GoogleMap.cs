// Stand-in for Google Play services' map (Android.Gms.Maps): the map a MapView shows, with its markers,
// polylines, camera (Web Mercator, as the real map) and listeners. The host taps markers and info windows
// through ClickMarker and ClickInfoWindow.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.Widget;

namespace Android.Gms.Maps
{
    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public class UiSettings : Java.Lang.Object
    {
        public bool MyLocationButtonEnabled { get; set; } = true;
        public bool MapToolbarEnabled { get; set; } = true;
        public bool IndoorLevelPickerEnabled { get; set; } = true;
        public bool ScrollGesturesEnabled { get; set; } = true;
        public bool ZoomGesturesEnabled { get; set; } = true;
    }

    /// <summary>A camera move; the target and zoom are worked out against the map's size.</summary>
    public class CameraUpdate : Java.Lang.Object
    {
        internal CameraUpdate(Func<GoogleMap, CameraPosition> apply)
        {
            Apply = apply;
        }

        internal Func<GoogleMap, CameraPosition> Apply { get; }
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewLatLngBounds(LatLngBounds bounds, int padding) =>
            new CameraUpdate(map => map.Fit(bounds, padding));

        public static CameraUpdate NewLatLng(LatLng latLng) =>
            new CameraUpdate(map => new CameraPosition(latLng, map.CameraPosition.Zoom, 0, 0));
    }

    public class Projection : Java.Lang.Object
    {
        internal Projection(VisibleRegion region)
        {
            VisibleRegion = region;
        }

        public VisibleRegion VisibleRegion { get; }
    }

    public class GoogleMap : Java.Lang.Object
    {
        public interface IInfoWindowAdapter
        {
            Android.Views.View GetInfoContents(Marker marker);
            Android.Views.View GetInfoWindow(Marker marker);
        }

        public interface IOnCameraMoveListener
        {
            void OnCameraMove();
        }

        public interface IOnCameraIdleListener
        {
            void OnCameraIdle();
        }

        public interface IOnInfoWindowClickListener
        {
            void OnInfoWindowClick(Marker marker);
        }

        public interface IOnMarkerClickListener
        {
            bool OnMarkerClick(Marker marker);
        }

        const double TileSize = 256;
        const float MaxZoom = 21;

        readonly object _gate = new object();
        readonly List<Marker> _markers = new List<Marker>();
        readonly List<Polyline> _polylines = new List<Polyline>();
        int _nextMarker;
        IInfoWindowAdapter _adapter;
        IOnCameraMoveListener _cameraMove;
        IOnCameraIdleListener _cameraIdle;
        IOnInfoWindowClickListener _infoWindowClick;
        IOnMarkerClickListener _markerClick;

        internal GoogleMap(Context context)
        {
            Context = context;
        }

        internal Context Context { get; }

        /// <summary>Size of the map view in pixels (one pixel is one density-independent unit here).</summary>
        internal int Width { get; set; } = 400;
        /// <summary>
        /// Before any layout the map already has this size, so NewLatLngBounds works at once,
        /// whereas the real map is 0 by 0 until its view is laid out and NewLatLngBounds then
        /// throws as Fit does for a zero size.
        /// </summary>
        internal int Height { get; set; } = 700;

        public CameraPosition CameraPosition { get; private set; } = new CameraPosition(new LatLng(0, 0), 2, 0, 0);
        public UiSettings UiSettings { get; } = new UiSettings();
        public bool MyLocationEnabled { get; set; }
        public bool TrafficEnabled { get; set; }
        public Projection Projection => new Projection(new VisibleRegion(VisibleBounds()));

        // ---- what is on the map, for the host ----

        public IReadOnlyList<Marker> Markers
        {
            get { lock (_gate) return _markers.ToList(); }
        }

        public IReadOnlyList<Polyline> Polylines
        {
            get { lock (_gate) return _polylines.ToList(); }
        }

        /// <summary>The marker whose info window is open, and the window's view (null: title and snippet).</summary>
        public Marker InfoWindowMarker { get; private set; }
        public Android.Views.View InfoWindow { get; private set; }

        /// <summary>The user taps a marker: the click listener may take it, else its info window opens.</summary>
        public void ClickMarker(Marker marker)
        {
            if (_markerClick != null && _markerClick.OnMarkerClick(marker))
                return;
            MoveCamera(CameraUpdateFactory.NewLatLng(marker.Position));
            ShowInfoWindow(marker);
        }

        /// <summary>The user taps the open info window.</summary>
        public void ClickInfoWindow()
        {
            var marker = InfoWindowMarker;
            if (marker != null)
                _infoWindowClick?.OnInfoWindowClick(marker);
        }

        // ---- the map's API ----

        public void SetInfoWindowAdapter(IInfoWindowAdapter adapter) => _adapter = adapter;
        public void SetOnCameraMoveListener(IOnCameraMoveListener listener) => _cameraMove = listener;
        public void SetOnCameraIdleListener(IOnCameraIdleListener listener) => _cameraIdle = listener;
        public void SetOnInfoWindowClickListener(IOnInfoWindowClickListener listener) => _infoWindowClick = listener;
        public void SetOnMarkerClickListener(IOnMarkerClickListener listener) => _markerClick = listener;

        public Marker AddMarker(MarkerOptions options)
        {
            lock (_gate)
            {
                var marker = new Marker(this, "m" + _nextMarker++, options);
                _markers.Add(marker);
                return marker;
            }
        }

        public Polyline AddPolyline(PolylineOptions options)
        {
            var polyline = new Polyline(this, options);
            lock (_gate)
                _polylines.Add(polyline);
            return polyline;
        }

        public void Clear()
        {
            lock (_gate)
            {
                _markers.Clear();
                _polylines.Clear();
            }
            InfoWindowMarker = null;
            InfoWindow = null;
        }

        public void MoveCamera(CameraUpdate update)
        {
            CameraPosition = update.Apply(this);
            _cameraMove?.OnCameraMove();
            _cameraIdle?.OnCameraIdle();
        }

        /// <summary>
        /// Jumps at once, like MoveCamera, whereas the real map moves over a period of time and
        /// reports idle only when the animation ends.
        /// </summary>
        public void AnimateCamera(CameraUpdate update) => MoveCamera(update);

        internal void Remove(Marker marker)
        {
            lock (_gate)
                _markers.Remove(marker);
            if (InfoWindowMarker == marker)
                HideInfoWindow(marker);
        }

        internal void Remove(Polyline polyline)
        {
            lock (_gate)
                _polylines.Remove(polyline);
        }

        internal void ShowInfoWindow(Marker marker)
        {
            // The adapter's window replaces the whole window, its contents only the inside; with neither
            // the map shows title and snippet.
            InfoWindowMarker = marker;
            InfoWindow = _adapter?.GetInfoWindow(marker) ?? _adapter?.GetInfoContents(marker);
        }

        internal void HideInfoWindow(Marker marker)
        {
            if (InfoWindowMarker != marker)
                return;
            InfoWindowMarker = null;
            InfoWindow = null;
        }

        // Web Mercator: x and y of the whole world run from 0 to 1.
        static double X(double lng) => (lng + 180) / 360;
        static double Y(double lat)
        {
            var s = Math.Sin(lat * Math.PI / 180);
            return 0.5 - Math.Log((1 + s) / (1 - s)) / (4 * Math.PI);
        }
        static double Lat(double y) => 90 - 360 * Math.Atan(Math.Exp((y - 0.5) * 2 * Math.PI)) / Math.PI;
        static double Lng(double x) => x * 360 - 180;

        internal CameraPosition Fit(LatLngBounds bounds, int padding)
        {
            if (Width <= 0 || Height <= 0)
                throw new Java.Lang.IllegalStateException("Map size can't be 0. Most likely, layout has not yet occured for the map view.");
            var width = Math.Max(1, Width - 2 * padding);
            var height = Math.Max(1, Height - 2 * padding);
            var dx = X(bounds.Northeast.Longitude) - X(bounds.Southwest.Longitude);
            if (dx < 0)
                dx += 1;
            var dy = Y(bounds.Southwest.Latitude) - Y(bounds.Northeast.Latitude);
            var zoomX = dx > 0 ? Math.Log(width / (TileSize * dx), 2) : MaxZoom;
            var zoomY = dy > 0 ? Math.Log(height / (TileSize * dy), 2) : MaxZoom;
            var zoom = (float)Math.Max(0, Math.Min(MaxZoom, Math.Min(zoomX, zoomY)));
            return new CameraPosition(bounds.Center, zoom, 0, 0);
        }

        LatLngBounds VisibleBounds()
        {
            var camera = CameraPosition;
            var world = TileSize * Math.Pow(2, camera.Zoom);
            var halfX = Width / 2.0 / world;
            var halfY = Height / 2.0 / world;
            var cx = X(camera.Target.Longitude);
            var cy = Y(camera.Target.Latitude);
            var west = halfX >= 0.5 ? -180 : Lng(cx - halfX);
            var east = halfX >= 0.5 ? 180 : Lng(cx + halfX);
            return new LatLngBounds(new LatLng(Lat(Math.Min(1, cy + halfY)), west), new LatLng(Lat(Math.Max(0, cy - halfY)), east));
        }
    }

    /// <summary>The view that shows a GoogleMap; its layout gives the map its size.</summary>
    public class MapView : FrameLayout
    {
        readonly GoogleMap _map;

        public MapView(Context context) : base(context)
        {
            _map = new GoogleMap(context);
        }

        /// <summary>
        /// Gives the map on the next pass of the view's message queue, whereas the real MapView
        /// needs the activity's lifecycle calls forwarded to it, from OnCreate on, before the map
        /// is ready.
        /// </summary>
        public void GetMapAsync(IOnMapReadyCallback callback) => Post(() => callback.OnMapReady(_map));

        /// <summary>
        /// The base layout is not called, so child views get no layout here, unlike a real
        /// FrameLayout.
        /// </summary>
        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            if (right > left && bottom > top)
            {
                _map.Width = right - left;
                _map.Height = bottom - top;
            }
        }
    }
}
