// Stand-in for Xamarin.Forms.GoogleMaps' Android start-up (FormsGoogleMaps.Init) and MapRenderer: shows a
// Forms Map on a GoogleMap of the phone stand-in, one marker per pin, and keeps the map's region and camera
// in step.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.GoogleMaps.Android;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Map), typeof(MapRenderer))]

namespace Xamarin
{
    public static class FormsGoogleMaps
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// The activity, bundle and config go unused in this stub, while the library's Init also
        /// starts the Maps SDK with the activity and keeps the config.
        /// </summary>
        public static void Init(Activity activity, Bundle bundle, PlatformConfig config = null)
        {
            Registrar.Registered.Register(typeof(Map), typeof(MapRenderer));
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.GoogleMaps.Android
{
    /// <summary>
    /// This class is empty here, while the library's PlatformConfig carries settings such as its
    /// bitmap descriptor factory.
    /// </summary>
    public sealed class PlatformConfig { }

    public class MapRenderer : ViewRenderer<Map, AView>, IOnMapReadyCallback
    {
        const double MetersPerDegree = 111320d;

        readonly Dictionary<Pin, Marker> _markers = new Dictionary<Pin, Marker>();
        bool _settingRegion;

        public MapRenderer(Context context) : base(context) { }

        protected GoogleMap NativeMap { get; private set; }

        protected Map Map => Element;

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement != null)
                ((INotifyCollectionChanged)e.OldElement.Pins).CollectionChanged -= OnPinsChanged;
            if (e.NewElement == null)
                return;
            ((INotifyCollectionChanged)e.NewElement.Pins).CollectionChanged += OnPinsChanged;
            if (Control == null)
            {
                var mapView = new MapView(Context);
                SetNativeControl(mapView);
                mapView.GetMapAsync(this);
            }
            else if (NativeMap != null)
            {
                OnMapReady(NativeMap, e.NewElement);
            }
        }

        void IOnMapReadyCallback.OnMapReady(GoogleMap googleMap)
        {
            NativeMap = googleMap;
            if (Map != null)
                OnMapReady(googleMap, Map);
        }

        /// <summary>Applies the map's settings, shows its pins and region, and follows the camera.</summary>
        protected virtual void OnMapReady(GoogleMap nativeMap, Map map)
        {
            nativeMap.MyLocationEnabled = map.IsShowingUser;
            nativeMap.UiSettings.MyLocationButtonEnabled = map.UiSettings.MyLocationButtonEnabled;
            nativeMap.UiSettings.MapToolbarEnabled = map.UiSettings.MapToolbarEnabled;
            nativeMap.UiSettings.IndoorLevelPickerEnabled = map.UiSettings.IndoorLevelPickerEnabled;
            nativeMap.UiSettings.ScrollGesturesEnabled = map.HasScrollEnabled;
            nativeMap.UiSettings.ZoomGesturesEnabled = map.HasZoomEnabled;
            nativeMap.SetOnCameraIdleListener(new CameraIdle(this));

            // Only pins become native objects in this stub, while the library's renderer also
            // draws the map's polylines, polygons, circles and tile layers.
            foreach (var marker in _markers.Values)
                marker.Remove();
            _markers.Clear();
            foreach (var pin in map.Pins.ToList())
                AddMarker(pin);

            if (map.Region != null)
                MoveCameraTo(map.Region);
        }

        protected virtual void OnMarkerCreating(Pin outerItem, MarkerOptions innerItem) { }

        protected virtual void OnMarkerCreated(Pin outerItem, Marker innerItem) { }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (NativeMap == null)
                return;
            if (e.PropertyName == nameof(Map.Region) && !_settingRegion && Map.Region != null)
                MoveCameraTo(Map.Region);
            else if (e.PropertyName == Map.IsShowingUserProperty.PropertyName)
                NativeMap.MyLocationEnabled = Map.IsShowingUser;
        }

        void OnPinsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (NativeMap == null)
                return;
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (var marker in _markers.Values)
                    marker.Remove();
                _markers.Clear();
                foreach (var pin in Map.Pins.ToList())
                    AddMarker(pin);
                return;
            }
            foreach (Pin pin in e.OldItems ?? new Pin[0])
            {
                if (_markers.TryGetValue(pin, out var marker))
                {
                    marker.Remove();
                    _markers.Remove(pin);
                }
            }
            foreach (Pin pin in e.NewItems ?? new Pin[0])
                AddMarker(pin);
        }

        void AddMarker(Pin pin)
        {
            // A marker copies the pin's position, label and address once, and this stub does not
            // follow later changes to a pin, while the library applies them to its marker.
            var options = new MarkerOptions()
                .SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude))
                .SetTitle(pin.Label)
                .SetSnippet(pin.Address);
            OnMarkerCreating(pin, options);
            var marker = NativeMap.AddMarker(options);
            _markers[pin] = marker;
            OnMarkerCreated(pin, marker);
        }

        void MoveCameraTo(MapRegion region)
        {
            var bounds = new LatLngBounds(new LatLng(region.NearLeft.Latitude, region.NearLeft.Longitude),
                new LatLng(region.FarRight.Latitude, region.FarRight.Longitude));
            _settingRegion = true;
            try
            {
                NativeMap.MoveCamera(CameraUpdateFactory.NewLatLngBounds(bounds, 0));
            }
            finally
            {
                _settingRegion = false;
            }
        }

        /// <summary>The map's Region follows what the camera shows once it stops.</summary>
        void UpdateRegion()
        {
            if (_settingRegion || Map == null)
                return;
            var bounds = NativeMap.Projection.VisibleRegion.LatLngBounds;
            var center = bounds.Center;
            var radius = (bounds.Northeast.Latitude - bounds.Southwest.Latitude) / 2 * MetersPerDegree;
            _settingRegion = true;
            try
            {
                Map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(center.Latitude, center.Longitude), Distance.FromMeters(radius)), false);
            }
            finally
            {
                _settingRegion = false;
            }
        }

        sealed class CameraIdle : Java.Lang.Object, GoogleMap.IOnCameraIdleListener
        {
            readonly MapRenderer _renderer;

            public CameraIdle(MapRenderer renderer)
            {
                _renderer = renderer;
            }

            public void OnCameraIdle() => _renderer.UpdateRegion();
        }
    }
}
