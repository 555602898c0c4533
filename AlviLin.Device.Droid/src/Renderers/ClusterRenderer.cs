using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Com.Google.Maps.Android.Clustering;
using Com.Google.Maps.Android.Clustering.View;
using AlviLin.Device.Foundation.Controls;
using Color = Android.Graphics.Color;

namespace AlviLin.Device.Droid.Renderers
{
    /// <summary>
    /// Draws the cluster manager's markers: each job pin with its title, its LocationId as snippet
    /// and the marker icon tinted in the pin's colour. Groups become cluster markers only while
    /// the map's Cluster property is on.
    /// </summary>
    public class ClusterRenderer : DefaultClusterRenderer
    {
        private readonly CustomMap _customMap;
        private Bitmap _baseBitmap;

        public ClusterRenderer(Context context, CustomMap customMap, GoogleMap map, ClusterManager clusterManager) : base(context, map, clusterManager)
        {
            _customMap = customMap;
        }

        protected override bool ShouldRenderAsCluster(ICluster cluster)
        {
            return _customMap.Cluster && base.ShouldRenderAsCluster(cluster);
        }

        protected override void OnBeforeClusterItemRendered(Java.Lang.Object item, MarkerOptions markerOptions)
        {
            var clusteredMarker = (ClusteredMarker)item;
            markerOptions.SetTitle(clusteredMarker.Title);
            markerOptions.SetSnippet(clusteredMarker.Snippet);
            markerOptions.SetIcon(GetMarkerIcon(clusteredMarker.CustomPin.Color));
            base.OnBeforeClusterItemRendered(item, markerOptions);
        }

        /// <summary>
        /// The same icon as CustomMapRenderer draws for plain markers; a missing or malformed colour
        /// leaves the icon untinted.
        /// </summary>
        private BitmapDescriptor GetMarkerIcon(string color)
        {
            try
            {
                if (_baseBitmap == null)
                {
                    _baseBitmap = BitmapFactory.DecodeResource(Context.Resources, Resource.Drawable.marker);
                }

                if (_baseBitmap != null && !string.IsNullOrEmpty(color))
                {
                    var resizedBitmap = Bitmap.CreateScaledBitmap(_baseBitmap, 70, 111, false);
                    Paint paint = new Paint();
                    paint.SetColorFilter(new PorterDuffColorFilter(Color.ParseColor(color), PorterDuff.Mode.SrcAtop));
                    Canvas canvas = new Canvas(resizedBitmap);
                    canvas.DrawBitmap(resizedBitmap, new Matrix(), paint);
                    return BitmapDescriptorFactory.FromBitmap(resizedBitmap);
                }
            }
            catch
            {
                // ignored
            }

            return BitmapDescriptorFactory.FromResource(Resource.Drawable.marker);
        }
    }
}
