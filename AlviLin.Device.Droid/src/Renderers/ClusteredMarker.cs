using Android.Gms.Maps.Model;
using Com.Google.Maps.Android.Clustering;
using AlviLin.Device.Foundation.Controls;

namespace AlviLin.Device.Droid.Renderers
{
    /// <summary>
    /// A job pin as an item of the cluster manager.
    /// </summary>
    public class ClusteredMarker : Java.Lang.Object, IClusterItem
    {
        public ClusteredMarker(CustomPin customPin)
        {
            CustomPin = customPin;
            Position = new LatLng(customPin.Pin.Position.Latitude, customPin.Pin.Position.Longitude);
        }

        public CustomPin CustomPin { get; }

        public LatLng Position { get; }

        public string Title => CustomPin.Pin.Label;

        /// <summary>
        /// The info window finds the pin by the marker's snippet, so the snippet is the LocationId.
        /// </summary>
        public string Snippet => CustomPin.LocationId;
    }
}
