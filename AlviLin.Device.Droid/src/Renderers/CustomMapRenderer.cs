/*
 * Renders a CustomMap on Android. Its markers come either from the base renderer's pin pipeline or
 * from a Google Maps ClusterManager, depending on IsClusterEnabled. OnElementChanged subscribes to
 * the map's HideJobMarkers, RefreshMarkers, GoToCurrentLocation and IsMarkerInRange events, which
 * rebuild or filter markers, fit the camera or test visibility. A shared LatLngBounds builder
 * collects shown pin positions plus the current location so the camera can fit them all. Info
 * windows are inflated per marker and show a pin's address, distance and duration. Info-window
 * taps publish "ViewJobDetails" with the pin's JobId. InitClusterManager needs NativeMap, so it
 * runs from OnMapReady or lazily from the marker events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AlviLin.Device.Foundation.Controls;
using AlviLin.Device.Foundation.MapClustering;
using GoogleApi.Entities.Maps.Directions.Response;
using Com.Google.Maps.Android.Clustering;
using Com.Google.Maps.Android.Clustering.Algo;
using AlviLin.Device;
using AlviLin.Device.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps.Android;
using Xamarin.Forms.Platform.Android;
using Application = Android.App.Application;
using Color = Android.Graphics.Color;
using Point = Android.Graphics.Point;
using Xamarin.Forms.GoogleMaps;

[assembly: ExportRenderer(typeof(CustomMap), typeof(CustomMapRenderer))]
namespace AlviLin.Device.Droid.Renderers
{
    /// <summary>
    /// The renderer is its own info window adapter and its own listener for camera moves, info
    /// window clicks, cluster item info window clicks and cluster clicks.
    /// </summary>
    public class CustomMapRenderer : MapRenderer, GoogleMap.IInfoWindowAdapter, GoogleMap.IOnCameraMoveListener, GoogleMap.IOnInfoWindowClickListener, ClusterManager.IOnClusterItemInfoWindowClickListener, ClusterManager.IOnClusterClickListener
    {
        private readonly Context _currentContext;
        /// <summary>
        /// Stops OnMapReady from repeating setup; OnLayout clears it when the view size changes.
        /// </summary>
        private bool _isDrawn;
        /// <summary>
        /// Decoded from the marker drawable on first use and reused as the source for every tinted
        /// icon.
        /// </summary>
        private Bitmap _baseBitmap;
        /// <summary>
        /// Holds every tinted icon bitmap so Dispose can recycle them.
        /// </summary>
        private readonly List<Bitmap> _markerBitmaps = new List<Bitmap>();
        private CustomMap _customMap;
        /// <summary>
        /// Accumulates positions for camera fitting. The refresh methods replace it, while
        /// HideMarkers, HideClusterMarkers and OnMarkerCreating only add to it, so earlier
        /// positions stay included until the next refresh.
        /// </summary>
        private LatLngBounds.Builder _builder;
        /// <summary>
        /// Stays null until InitClusterManager runs with clustering enabled, which is why most uses
        /// go through the null-conditional operator.
        /// </summary>
        private ClusterManager _clusterManager;

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.GoogleMaps.Map> e)
        {
            base.OnElementChanged(e);

            // _customMap still refers to the previous element here, so its handlers are detached
            // before the new element is attached.
            if (e.OldElement != null && _customMap != null)
            {
                _customMap.HideJobMarkers -= HideMarkers;
                _customMap.RefreshMarkers -= RefreshMarkers;
                _customMap.GoToCurrentLocation -= CurrentLocation;
                _customMap.IsMarkerInRange -= IsMarkerInRange;
            }

            if (e.NewElement != null)
            {
                _customMap = (CustomMap)e.NewElement;
                // GetCustomPin and OnMarkerCreating search the list obtained here, not a fresh
                // read of CustomPins.
                _customPins = _customMap.CustomPins;

                _customMap.HideJobMarkers += HideMarkers;
                _customMap.RefreshMarkers += RefreshMarkers;
                _customMap.GoToCurrentLocation += CurrentLocation;
                _customMap.IsMarkerInRange += IsMarkerInRange;
            }
        }

        /// <summary>
        /// Answers synchronously by writing InRange on the event args: true only when the point
        /// lies inside the camera's current visible bounds.
        /// </summary>
        private void IsMarkerInRange(MarkerInRangeEventArgs e)
        {
            var position = new LatLng(e.Latitude, e.Longitude);
            e.InRange = NativeMap.Projection.VisibleRegion.LatLngBounds.Contains(position);
        }

        private List<CustomPin> _customPins = new List<CustomPin>();

        public CustomMapRenderer(Context context) : base(context)
        {
            _builder = new LatLngBounds.Builder();
            _currentContext = context;
        }

        /// <summary>
        /// Setup errors are swallowed. Rendered is still set in the finally block, so later
        /// non-forced CurrentLocation calls return early even after a failed setup.
        /// </summary>
        protected override void OnMapReady(GoogleMap nativeMap, Xamarin.Forms.GoogleMaps.Map map)
        {
            if (_isDrawn)
            {
                return;
            }

            try
            {
                base.OnMapReady(nativeMap, map);

                // Clustering replaces this adapter with the cluster manager's MarkerManager. The
                // adapter set here stays active only when clustering is off.
                NativeMap.SetInfoWindowAdapter(this);
                NativeMap.SetOnCameraMoveListener(this);
                InitClusterManager();
            }
            catch 
            {
                // ignored
            }
            finally
            {
                _customMap.Rendered = true;
            }

            _isDrawn = true;
        }

        /// <summary>
        /// Does nothing unless clustering is enabled. PreCachingAlgorithmDecorator caches the
        /// distance-based clusters per zoom level, and the camera-idle listener makes the manager
        /// re-cluster after each pan or zoom.
        /// </summary>
        private void InitClusterManager()
        {
            if (_customMap.IsClusterEnabled)
            {
                _clusterManager = new ClusterManager(_currentContext, NativeMap)
                {
                    Algorithm = new PreCachingAlgorithmDecorator(new NonHierarchicalDistanceBasedAlgorithm())
                };

                _clusterManager.Renderer = new ClusterRenderer(_currentContext, _customMap, NativeMap, _clusterManager);
                NativeMap.SetOnCameraIdleListener(_clusterManager);
                // Info windows flow from the map to MarkerManager, then to the marker collection,
                // then to this adapter. That chain lets GetInfoContents still build windows for
                // clustered markers.
                _clusterManager.MarkerCollection.SetOnInfoWindowAdapter(this);


                NativeMap.SetInfoWindowAdapter(_clusterManager.MarkerManager);
                NativeMap.SetOnInfoWindowClickListener(_clusterManager);
                _clusterManager.SetOnClusterItemInfoWindowClickListener(this);


                // Marker taps go to the cluster manager, which forwards taps on cluster icons to
                // OnClusterClick.
                NativeMap.SetOnMarkerClickListener(_clusterManager);
                _clusterManager.SetOnClusterClickListener(this);
            }
        }

        /// <summary>
        /// Shows only pins whose JobId is in showIds. For pins with JobIds A, B and C and showIds
        /// {B}, only B is added back. Without clustering, re-adding to Pins makes the base renderer
        /// recreate markers through OnMarkerCreating.
        /// </summary>
        private void HideMarkers(ICollection<string> showIds)
        {
            _clusterManager?.ClearItems();
            if (!_customMap.IsClusterEnabled)
            {
                NativeMap.Clear();
                _customMap.Pins.Clear();
                foreach (var customPin in _customMap.CustomPins)
                {
                    if (showIds.Contains(customPin.JobId) || showIds.Contains(customPin.JobId))
                    {
                        var position = customPin.Pin.Position;
                        _builder.Include(new LatLng(position.Latitude, position.Longitude));

                        _customMap.Pins.Add(customPin.Pin);
                    }
                }
            }
            else
            {
                // Creates the cluster manager lazily when clustering was enabled after the map
                // became ready.
                if (_clusterManager == null)
                {
                    InitClusterManager();
                }
                HideClusterMarkers(showIds);
            }
        }

        /// <summary>
        /// Each matching pin is wrapped in a ClusteredMarker. The final Cluster call makes the
        /// manager recompute and draw the clusters.
        /// </summary>
        private void HideClusterMarkers(ICollection<string> showIds)
        {
            _clusterManager?.ClearItems();
            NativeMap.Clear();
            foreach (var pin in _customMap.CustomPins)
            {
                if (showIds.Contains(pin.JobId) || showIds.Contains(pin.JobId))
                {
                    var position = pin.Pin.Position;
                    _builder.Include(new LatLng(position.Latitude, position.Longitude));
                    var clusteredMarker = new ClusteredMarker(pin);
                    _clusterManager?.AddItem(clusteredMarker);
                }
            }

            _clusterManager?.Cluster();
        }

        /// <summary>
        /// Rebuilds markers from every CustomPin and re-fits the camera through CurrentLocation.
        /// </summary>
        private void RefreshMarkers()
        {
            _clusterManager?.ClearItems();
            if (!_customMap.IsClusterEnabled)
            {
                NativeMap.Clear();
                // Restores this renderer as adapter and click listener, since an earlier clustered
                // mode may have pointed them at the cluster manager.
                NativeMap.SetInfoWindowAdapter(this);
                NativeMap.SetOnInfoWindowClickListener(this);
                _builder = new LatLngBounds.Builder();
                foreach (var customPin in _customMap.CustomPins)
                {
                    _customMap.Pins.Add(customPin.Pin);
                    var position = customPin.Pin.Position;
                    _builder.Include(new LatLng(position.Latitude, position.Longitude));
                }
                CurrentLocation();
                return;
            }
            else
            {
                // A freshly created manager has already wired itself in InitClusterManager; an
                // existing one has its adapter and click listener re-attached.
                if (_clusterManager == null)
                {
                    InitClusterManager();
                }
                else
                {
                    NativeMap.SetInfoWindowAdapter(_clusterManager.MarkerManager);
                    NativeMap.SetOnInfoWindowClickListener(_clusterManager);
                }
            }
            RefreshClusterMarkers();
        }

        /// <summary>
        /// Starts the bounds over, includes every pin and adds each pin as a cluster item before
        /// clustering and fitting the camera.
        /// </summary>
        private void RefreshClusterMarkers()
        {
            NativeMap?.Clear();
            _clusterManager?.ClearItems();

            _builder = new LatLngBounds.Builder();
            foreach (var pin in _customMap.CustomPins)
            {
                var position = pin.Pin.Position;
                _builder.Include(new LatLng(position.Latitude, position.Longitude));
                var clusteredMarker = new ClusteredMarker(pin);

                _clusterManager?.AddItem(clusteredMarker);
            }

            _clusterManager?.Cluster();
            CurrentLocation();
        }

        /// <summary>
        /// Fits the camera to the accumulated bounds plus the current location, with 200 pixels of
        /// padding, and only when Map.Region is set. After the map is rendered, it moves only when
        /// forceMove is true. Any exception from building the bounds or moving the camera is
        /// swallowed.
        /// </summary>
        private void CurrentLocation(bool forceMove = false)
        {
            if (_customMap.Rendered && !forceMove)
            {
                return;
            }

            try
            {
                var position = new LatLng(_customMap.CurrentLocation.Latitude, _customMap.CurrentLocation.Longitude);
                CameraPosition.Builder cameraPosition = CameraPosition.InvokeBuilder();
                cameraPosition.Target(position);

                if (Map.Region != null)
                {
                    _builder.Include(position);
                    var cu = CameraUpdateFactory.NewLatLngBounds(_builder.Build(), 200);
                    NativeMap?.MoveCamera(cu);
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// When the view size changes, setup is allowed to run again on the next OnMapReady and a
        /// camera fit is attempted.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);
            if (changed)
            {
                _isDrawn = false;
                CurrentLocation();
            }
        }

        /// <summary>
        /// Runs only without clustering. The pin is matched by comparing its Id with the Tag text.
        /// The snippet is set to LocationId, which GetCustomPin later uses to find the pin from the
        /// native marker. The icon is tinted with the pin's color.
        /// </summary>
        protected override void OnMarkerCreating(Pin outerItem, MarkerOptions innerItem)
        {
            if (!_customMap.IsClusterEnabled)
            {

                var marker = _customPins.FirstOrDefault(a => a.Id.Equals($"{outerItem.Tag}"));
                if (marker != null)
                {
                    innerItem.SetPosition(new LatLng(outerItem.Position.Latitude, outerItem.Position.Longitude));
                    innerItem.SetTitle(outerItem.Label);
                    innerItem.SetSnippet(marker.LocationId);
                    innerItem.SetIcon(GetCustomBitmapDescriptor(marker.Color));
                    _builder.Include(new LatLng(outerItem.Position.Latitude, outerItem.Position.Longitude));
                }
                base.OnMarkerCreating(outerItem, innerItem);
            }
        }

        /// <summary>
        /// Returning a view here fills the default info window frame. GetInfoWindow returns null,
        /// so that default frame is always used.
        /// </summary>
        public Android.Views.View GetInfoContents(Marker marker)
        {
            return GetInfo(marker);
        }

        /// <summary>
        /// Returns null when no inflater is available, when no pin matches the marker, or on any
        /// exception. Null leaves the map to show its default contents. The method waits for
        /// CalculateRoute to finish before filling in the text.
        /// </summary>
        private Android.Views.View GetInfo(Marker marker)
        {
            try
            {
                if (Application.Context.GetSystemService(Context.LayoutInflaterService) is LayoutInflater inflater)
                {
                    CustomPin pin = GetCustomPin(marker);
                    if (pin == null)
                    {
                        return null;
                    }

                    var view = inflater.Inflate(Resource.Layout.map_info_window, null);

                    var infoTitle = view.FindViewById<TextView>(Resource.Id.info_title);
                    var detailText = view.FindViewById<TextView>(Resource.Id.info_message);

                    DirectionsResponse directions = null;
                    var distances = "";

                    Task.Run(async () =>
                    {
                        directions = await _customMap.CalculateRoute(_customMap.CurrentLocation, pin.Pin.Position);

                    }).Wait();

                    if (infoTitle != null)
                    {
                        infoTitle.Text = marker.Title;
                    }

                    if (detailText != null)
                    {
                        GoogleApi.Entities.Maps.Common.Distance distance = null;
                        GoogleApi.Entities.Maps.Common.Duration duration = null;

                        if (directions != null)
                        {

                            var polylineOptions = new PolylineOptions();

                            // Each route and leg overwrites distance and duration, so the text
                            // shows the last leg of the last route.
                            foreach (Route item in directions.Routes)
                            {
                                polylineOptions.InvokeColor((int)Color.Red);
                                polylineOptions.InvokeWidth(5);

                                LatLng destination = new LatLng(pin.Pin.Position.Latitude, pin.Pin.Position.Longitude);

                                polylineOptions.Add(destination);

                                foreach (var leg in item.Legs)
                                {
                                    distance = leg.Distance;
                                    duration = leg.Duration;
                                }
                            }

                            NativeMap?.AddPolyline(polylineOptions);
                        }

                        if (distance != null)
                        {
                            distances = distance.Text ?? "";
                        }
                        else
                        {
                            // Without directions, or without a leg distance, the straight-line
                            // distance is shown.
                            distances = _customMap.GetDistance(_customMap.CurrentLocation, pin.Pin.Position);
                        }

                        // For example, "12 Main St", "3.4 km" and "8 mins" give the text "12 Main
                        // St\nDistance: 3.4 km\nDuration : 8 mins". Without a duration, the last
                        // line ends after the colon.
                        var text = $"{pin.Pin.Address}\nDistance: {distances}\nDuration : {duration?.Text}";

                        detailText.Text = text;
                    }

                    return view;
                }
            }
            catch (Exception)
            {
                return null;
            }

            return null;
        }

        public Android.Views.View GetInfoWindow(Marker marker)
        {
            return null;
        }

        /// <summary>
        /// Finds the pin whose LocationId equals the marker snippet. When several pins share a
        /// LocationId, the first in list order is returned.
        /// </summary>
        private CustomPin GetCustomPin(Marker marker)
        {
            if (_customPins?.Count > 0)
            {
                foreach (var item in _customPins)
                {
                    var snippet = marker.Snippet;
                    if (item.LocationId == snippet)
                    {
                        return item;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Scales the base marker to 70 by 111 pixels and tints it with SrcAtop, so the colour
        /// lands only where the marker is opaque. Each call creates a new bitmap. An unparsable
        /// colour string makes ParseColor throw, and the untinted drawable resource is returned
        /// instead.
        /// </summary>
        private BitmapDescriptor GetCustomBitmapDescriptor(string color)
        {
            try
            {
                if (_baseBitmap == null)
                {
                    _baseBitmap = BitmapFactory.DecodeResource(Resources, Resource.Drawable.marker);
                }

                if (_baseBitmap != null)
                {
                    var resizedBitmap = Bitmap.CreateScaledBitmap(_baseBitmap, 70, 111, false);
                    Paint paint = new Paint();
                    ColorFilter filter = new PorterDuffColorFilter(Color.ParseColor(color), PorterDuff.Mode.SrcAtop);
                    paint.SetColorFilter(filter);
                    Canvas canvas = new Canvas(resizedBitmap);
                    canvas.DrawBitmap(resizedBitmap, new Matrix(), paint);
                    var bitmapDescriptor = BitmapDescriptorFactory.FromBitmap(resizedBitmap);
                    _markerBitmaps.Add(resizedBitmap);
                    return bitmapDescriptor;
                }
            }
            catch
            {
                // ignored
            }

            return BitmapDescriptorFactory.FromResource(Resource.Drawable.marker);
        }

        /// <summary>
        /// Recycles only the tinted copies kept in _markerBitmaps; _baseBitmap is not in that list.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                foreach (var bitmap in _markerBitmaps)
                {
                    bitmap.Recycle();
                }
                _markerBitmaps.Clear();
            }
        }

        /// <summary>
        /// The item is cast to ClusteredMarker. Navigation is requested only for pins that allow
        /// clicks and have a non-blank JobId.
        /// </summary>
        public void OnClusterItemInfoWindowClick(Java.Lang.Object p0)
        {
            var pin = ((ClusteredMarker)p0).CustomPin;

            if (pin == null)
            {
                return;
            }

            if (pin.AllowClick && !string.IsNullOrWhiteSpace(pin.JobId))
            {
                MessagingCenter.Send<object, string>(this, "ViewJobDetails", pin.JobId);
            }
        }

        /// <summary>
        /// Passes the cluster's pins to SendClusterClicked and zooms to a 100 m radius around the
        /// cluster. Returning true consumes the tap, so the map's default tap handling does not
        /// run, even for an empty cluster.
        /// </summary>
        public bool OnClusterClick(Com.Google.Maps.Android.Clustering.ICluster p0)
        {
            var clusteredMarkers = p0.Items;
            List<CustomPin> customPins = new List<CustomPin>();

            if (clusteredMarkers.Count > 0)
            {
                foreach (ClusteredMarker item in clusteredMarkers)
                {
                    customPins.Add(item.CustomPin);
                }

                _customMap.SendClusterClicked(customPins);

                Map.MoveToRegion(
                    MapSpan.FromCenterAndRadius(
                        new Position(p0.Position.Latitude, p0.Position.Longitude),
                        Distance.FromMeters(100)), false);
                _customMap.FilterMarkers = true;
            }

            return true;
        }

        /// <summary>
        /// Every camera movement sets FilterMarkers to true; nothing in this renderer sets it back
        /// to false.
        /// </summary>
        public void OnCameraMove()
        {
            _customMap.FilterMarkers = true;
        }

        /// <summary>
        /// Non-clustered counterpart of OnClusterItemInfoWindowClick. It finds the pin through the
        /// marker snippet instead of a cluster item.
        /// </summary>
        public void OnInfoWindowClick(Marker marker)
        {

            var pin = GetCustomPin(marker);

            if (pin == null)
            {
                return;
            }

            if (pin.AllowClick && !string.IsNullOrWhiteSpace(pin.JobId))
            {
                MessagingCenter.Send<object, string>(this, "ViewJobDetails", pin.JobId);
            }
        }
    }
}
