// Stand-in for android-maps-utils' marker clustering (Com.Google.Maps.Android.Clustering, .Algo, .View):
// the cluster manager, a distance-based clustering algorithm with a per-zoom cache, and the default
// renderer that puts cluster and item markers on the map and routes their clicks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Com.Google.Maps.Android.Clustering.Algo;
using Com.Google.Maps.Android.Clustering.View;

namespace Com.Google.Maps.Android.Clustering
{
    public interface IClusterItem
    {
        LatLng Position { get; }
        string Title { get; }
        string Snippet { get; }
    }

    public interface ICluster
    {
        ICollection Items { get; }
        LatLng Position { get; }
        int Size { get; }
    }

    public class ClusterManager : Java.Lang.Object, GoogleMap.IOnCameraIdleListener, GoogleMap.IOnMarkerClickListener, GoogleMap.IOnInfoWindowClickListener
    {
        public interface IOnClusterClickListener
        {
            bool OnClusterClick(ICluster p0);
        }

        public interface IOnClusterItemClickListener
        {
            bool OnClusterItemClick(Java.Lang.Object p0);
        }

        public interface IOnClusterItemInfoWindowClickListener
        {
            void OnClusterItemInfoWindowClick(Java.Lang.Object p0);
        }

        readonly GoogleMap _map;
        IClusterRenderer _renderer;
        float _clusteredZoom = -1;

        public ClusterManager(Context context, GoogleMap map)
        {
            _map = map;
            MarkerManager = new MarkerManager(map);
            MarkerCollection = MarkerManager.NewCollection();
            ClusterMarkerCollection = MarkerManager.NewCollection();
            Algorithm = new PreCachingAlgorithmDecorator(new NonHierarchicalDistanceBasedAlgorithm());
            Renderer = new DefaultClusterRenderer(context, map, this);
        }

        public MarkerManager MarkerManager { get; }
        public MarkerManager.Collection MarkerCollection { get; }
        public MarkerManager.Collection ClusterMarkerCollection { get; }
        public IAlgorithm Algorithm { get; set; }

        public IClusterRenderer Renderer
        {
            get => _renderer;
            set
            {
                _renderer?.OnRemove();
                _renderer = value;
                _renderer.OnAdd();
            }
        }

        internal IOnClusterClickListener ClusterClick { get; private set; }
        internal IOnClusterItemClickListener ItemClick { get; private set; }
        internal IOnClusterItemInfoWindowClickListener ItemInfoWindowClick { get; private set; }

        public void SetOnClusterClickListener(IOnClusterClickListener listener) => ClusterClick = listener;
        public void SetOnClusterItemClickListener(IOnClusterItemClickListener listener) => ItemClick = listener;
        public void SetOnClusterItemInfoWindowClickListener(IOnClusterItemInfoWindowClickListener listener) => ItemInfoWindowClick = listener;

        public void AddItem(Java.Lang.Object item) => Algorithm.AddItem(item);
        public void RemoveItem(Java.Lang.Object item) => Algorithm.RemoveItem(item);
        public void ClearItems() => Algorithm.ClearItems();

        /// <summary>Groups the items for the map's zoom and has the renderer show the groups.</summary>
        public void Cluster()
        {
            // Groups and redraws at once on the calling thread, whereas the library's cluster()
            // runs the algorithm on a background task and renders when it finishes.
            _clusteredZoom = _map.CameraPosition.Zoom;
            _renderer.OnClustersChanged(Algorithm.GetClusters(_clusteredZoom));
        }

        /// <summary>
        /// Does nothing until Cluster has run once, because the stored zoom is -1 until then,
        /// whereas the library's listener also clusters on the first idle, when it has no earlier
        /// camera position.
        /// </summary>
        public void OnCameraIdle()
        {
            // Only a zoom change regroups the items.
            if (Math.Abs(_map.CameraPosition.Zoom - _clusteredZoom) > 1e-6 && _clusteredZoom >= 0)
                Cluster();
        }

        public bool OnMarkerClick(Marker marker) => MarkerManager.OnMarkerClick(marker);

        public void OnInfoWindowClick(Marker marker) => MarkerManager.OnInfoWindowClick(marker);
    }
}

namespace Com.Google.Maps.Android.Clustering.Algo
{
    public interface IAlgorithm
    {
        void AddItem(Java.Lang.Object item);
        void RemoveItem(Java.Lang.Object item);
        void ClearItems();
        ICollection Items { get; }
        ICollection<ICluster> GetClusters(double zoom);
    }

    public class StaticCluster : Java.Lang.Object, ICluster
    {
        readonly List<Java.Lang.Object> _items = new List<Java.Lang.Object>();

        public StaticCluster(LatLng center)
        {
            Position = center;
        }

        public ICollection Items => _items;
        public LatLng Position { get; }
        public int Size => _items.Count;

        public bool Add(Java.Lang.Object item)
        {
            _items.Add(item);
            return true;
        }
    }

    /// <summary>
    /// Takes the items in turn; an item not yet in a cluster starts one, which gathers the free items within
    /// 100 screen units of it at that zoom. An item within reach of several clusters joins the nearest.
    /// </summary>
    public class NonHierarchicalDistanceBasedAlgorithm : Java.Lang.Object, IAlgorithm
    {
        const double ReachAtZoom0 = 100.0 / 256;

        readonly List<Java.Lang.Object> _items = new List<Java.Lang.Object>();

        public ICollection Items
        {
            get { lock (_items) return _items.ToList(); }
        }

        public void AddItem(Java.Lang.Object item)
        {
            lock (_items)
                _items.Add(item);
        }

        public void RemoveItem(Java.Lang.Object item)
        {
            lock (_items)
                _items.Remove(item);
        }

        public void ClearItems()
        {
            lock (_items)
                _items.Clear();
        }

        public ICollection<ICluster> GetClusters(double zoom)
        {
            var reach = ReachAtZoom0 / Math.Pow(2, Math.Floor(zoom));
            List<(Java.Lang.Object Item, double X, double Y)> points;
            lock (_items)
                points = _items.Select(i => (i, ((IClusterItem)i).Position)).Select(p => (p.i, X(p.Position), Y(p.Position))).ToList();

            var clusters = new List<ICluster>();
            var assigned = new Dictionary<Java.Lang.Object, (StaticCluster Cluster, double Distance)>();
            foreach (var seed in points)
            {
                if (assigned.ContainsKey(seed.Item))
                    continue;
                // The box reaches the full reach on each side of the seed, so it is twice as wide
                // as the library's, whose box spans that distance in all, half on each side.
                var near = points.Where(p => Math.Abs(p.X - seed.X) <= reach && Math.Abs(p.Y - seed.Y) <= reach).ToList();
                if (near.Count == 1)
                {
                    var single = new StaticCluster(((IClusterItem)seed.Item).Position);
                    single.Add(seed.Item);
                    clusters.Add(single);
                    assigned[seed.Item] = (single, 0);
                    continue;
                }
                var cluster = new StaticCluster(((IClusterItem)seed.Item).Position);
                clusters.Add(cluster);
                foreach (var p in near)
                {
                    var distance = (p.X - seed.X) * (p.X - seed.X) + (p.Y - seed.Y) * (p.Y - seed.Y);
                    if (assigned.TryGetValue(p.Item, out var current))
                    {
                        if (current.Distance <= distance)
                            continue;
                        ((List<Java.Lang.Object>)current.Cluster.Items).Remove(p.Item);
                    }
                    cluster.Add(p.Item);
                    assigned[p.Item] = (cluster, distance);
                }
            }
            return clusters.Where(c => c.Size > 0).ToList();
        }

        static double X(LatLng p) => (p.Longitude + 180) / 360;

        static double Y(LatLng p)
        {
            var s = Math.Sin(p.Latitude * Math.PI / 180);
            return 0.5 - Math.Log((1 + s) / (1 - s)) / (4 * Math.PI);
        }
    }

    /// <summary>Keeps the clusters worked out per whole zoom level until the items change.</summary>
    public class PreCachingAlgorithmDecorator : Java.Lang.Object, IAlgorithm
    {
        readonly IAlgorithm _algorithm;
        readonly Dictionary<int, ICollection<ICluster>> _cache = new Dictionary<int, ICollection<ICluster>>();

        public PreCachingAlgorithmDecorator(IAlgorithm algorithm)
        {
            _algorithm = algorithm;
        }

        public ICollection Items => _algorithm.Items;

        public void AddItem(Java.Lang.Object item)
        {
            _algorithm.AddItem(item);
            ClearCache();
        }

        public void RemoveItem(Java.Lang.Object item)
        {
            _algorithm.RemoveItem(item);
            ClearCache();
        }

        public void ClearItems()
        {
            _algorithm.ClearItems();
            ClearCache();
        }

        /// <summary>
        /// Works out and keeps only the level asked for, with no bound on how many levels are kept,
        /// whereas the library's decorator also fills the levels just above and below on background
        /// threads and keeps only a few levels.
        /// </summary>
        public ICollection<ICluster> GetClusters(double zoom)
        {
            var level = (int)zoom;
            lock (_cache)
            {
                if (!_cache.TryGetValue(level, out var clusters))
                    _cache[level] = clusters = _algorithm.GetClusters(level);
                return clusters;
            }
        }

        void ClearCache()
        {
            lock (_cache)
                _cache.Clear();
        }
    }
}

namespace Com.Google.Maps.Android.Clustering.View
{
    public interface IClusterRenderer
    {
        void OnClustersChanged(ICollection<ICluster> clusters);
        void OnAdd();
        void OnRemove();
    }

    /// <summary>
    /// Shows a cluster of MinClusterSize or more items as one marker, the rest as a marker per item (with the
    /// item's title and snippet), and sends marker clicks to the manager's cluster and item listeners.
    /// </summary>
    public class DefaultClusterRenderer : Java.Lang.Object, IClusterRenderer
    {
        readonly ClusterManager _manager;
        readonly Dictionary<Marker, ICluster> _clusters = new Dictionary<Marker, ICluster>();
        readonly Dictionary<Marker, Java.Lang.Object> _items = new Dictionary<Marker, Java.Lang.Object>();

        public DefaultClusterRenderer(Context context, GoogleMap map, ClusterManager clusterManager)
        {
            Context = context;
            Map = map;
            _manager = clusterManager;
        }

        protected Context Context { get; }
        protected GoogleMap Map { get; }
        public int MinClusterSize { get; set; } = 4;

        public ICluster GetCluster(Marker marker) => _clusters.TryGetValue(marker, out var c) ? c : null;
        public Java.Lang.Object GetClusterItem(Marker marker) => _items.TryGetValue(marker, out var i) ? i : null;

        public void OnAdd()
        {
            _manager.MarkerCollection.SetOnMarkerClickListener(new MarkerClick(m =>
                GetClusterItem(m) is Java.Lang.Object item && _manager.ItemClick != null && _manager.ItemClick.OnClusterItemClick(item)));
            _manager.MarkerCollection.SetOnInfoWindowClickListener(new InfoWindowClick(m =>
            {
                if (GetClusterItem(m) is Java.Lang.Object item)
                    _manager.ItemInfoWindowClick?.OnClusterItemInfoWindowClick(item);
            }));
            _manager.ClusterMarkerCollection.SetOnMarkerClickListener(new MarkerClick(m =>
                GetCluster(m) is ICluster cluster && _manager.ClusterClick != null && _manager.ClusterClick.OnClusterClick(cluster)));
        }

        public void OnRemove()
        {
            _manager.MarkerCollection.SetOnMarkerClickListener(null);
            _manager.MarkerCollection.SetOnInfoWindowClickListener(null);
            _manager.ClusterMarkerCollection.SetOnMarkerClickListener(null);
        }

        /// <summary>
        /// Removes every marker and adds new ones at once, whereas the library's renderer does this
        /// on a background task, keeps markers that stay where they are and animates the ones that
        /// move.
        /// </summary>
        public void OnClustersChanged(ICollection<ICluster> clusters)
        {
            _manager.MarkerCollection.Clear();
            _manager.ClusterMarkerCollection.Clear();
            _clusters.Clear();
            _items.Clear();
            foreach (var cluster in clusters)
            {
                if (ShouldRenderAsCluster(cluster))
                {
                    var options = new MarkerOptions().SetPosition(cluster.Position);
                    OnBeforeClusterRendered(cluster, options);
                    _clusters[_manager.ClusterMarkerCollection.AddMarker(options)] = cluster;
                    continue;
                }
                foreach (Java.Lang.Object item in cluster.Items)
                {
                    var clusterItem = (IClusterItem)item;
                    var options = new MarkerOptions().SetPosition(clusterItem.Position);
                    if (clusterItem.Title != null)
                        options.SetTitle(clusterItem.Title);
                    if (clusterItem.Snippet != null)
                        options.SetSnippet(clusterItem.Snippet);
                    OnBeforeClusterItemRendered(item, options);
                    _items[_manager.MarkerCollection.AddMarker(options)] = item;
                }
            }
        }

        protected virtual bool ShouldRenderAsCluster(ICluster cluster) => cluster.Size >= MinClusterSize;

        /// <summary>The cluster's icon shows how many items it holds.</summary>
        protected virtual void OnBeforeClusterRendered(ICluster cluster, MarkerOptions markerOptions) =>
            markerOptions.SetIcon(BitmapDescriptorFactory.Described("cluster of " + cluster.Size));

        protected virtual void OnBeforeClusterItemRendered(Java.Lang.Object item, MarkerOptions markerOptions) { }

        sealed class MarkerClick : Java.Lang.Object, GoogleMap.IOnMarkerClickListener
        {
            readonly Func<Marker, bool> _click;
            public MarkerClick(Func<Marker, bool> click) => _click = click;
            public bool OnMarkerClick(Marker marker) => _click(marker);
        }

        sealed class InfoWindowClick : Java.Lang.Object, GoogleMap.IOnInfoWindowClickListener
        {
            readonly Action<Marker> _click;
            public InfoWindowClick(Action<Marker> click) => _click = click;
            public void OnInfoWindowClick(Marker marker) => _click(marker);
        }
    }
}
