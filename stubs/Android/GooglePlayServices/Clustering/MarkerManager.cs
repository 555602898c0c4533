// Stand-in for android-maps-utils' MarkerManager: groups a map's markers into collections, each with its own
// info window adapter and click listeners, and routes the map's calls to the collection owning the marker.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;

namespace Com.Google.Maps.Android
{
    public class MarkerManager : Java.Lang.Object, GoogleMap.IInfoWindowAdapter, GoogleMap.IOnInfoWindowClickListener, GoogleMap.IOnMarkerClickListener
    {
        readonly GoogleMap _map;
        readonly Dictionary<Marker, Collection> _owner = new Dictionary<Marker, Collection>();

        public MarkerManager(GoogleMap map)
        {
            _map = map;
        }

        public Collection NewCollection() => new Collection(this);

        Collection OwnerOf(Marker marker)
        {
            lock (_owner)
                return _owner.TryGetValue(marker, out var c) ? c : null;
        }

        public global::Android.Views.View GetInfoWindow(Marker marker) => OwnerOf(marker)?.Adapter?.GetInfoWindow(marker);

        public global::Android.Views.View GetInfoContents(Marker marker) => OwnerOf(marker)?.Adapter?.GetInfoContents(marker);

        public void OnInfoWindowClick(Marker marker) => OwnerOf(marker)?.InfoWindowClick?.OnInfoWindowClick(marker);

        public bool OnMarkerClick(Marker marker) => OwnerOf(marker)?.MarkerClick?.OnMarkerClick(marker) ?? false;

        public class Collection : Java.Lang.Object
        {
            readonly MarkerManager _manager;
            readonly List<Marker> _markers = new List<Marker>();

            internal Collection(MarkerManager manager)
            {
                _manager = manager;
            }

            internal GoogleMap.IInfoWindowAdapter Adapter { get; private set; }
            internal GoogleMap.IOnInfoWindowClickListener InfoWindowClick { get; private set; }
            internal GoogleMap.IOnMarkerClickListener MarkerClick { get; private set; }

            /// <summary>
            /// Returns a copy taken now, unlike android-maps-utils, whose collection gives a
            /// read-only view that follows later adds and removes.
            /// </summary>
            public IList<Marker> Markers => _markers.ToList();

            public Marker AddMarker(MarkerOptions options)
            {
                var marker = _manager._map.AddMarker(options);
                _markers.Add(marker);
                lock (_manager._owner)
                    _manager._owner[marker] = this;
                return marker;
            }

            public bool Remove(Marker marker)
            {
                if (!_markers.Remove(marker))
                    return false;
                lock (_manager._owner)
                    _manager._owner.Remove(marker);
                marker.Remove();
                return true;
            }

            public void Clear()
            {
                foreach (var marker in _markers.ToList())
                    Remove(marker);
            }

            public void SetOnInfoWindowAdapter(GoogleMap.IInfoWindowAdapter adapter) => Adapter = adapter;
            public void SetOnInfoWindowClickListener(GoogleMap.IOnInfoWindowClickListener listener) => InfoWindowClick = listener;
            public void SetOnMarkerClickListener(GoogleMap.IOnMarkerClickListener listener) => MarkerClick = listener;
        }
    }
}
