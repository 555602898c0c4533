using System.Collections.Generic;
using AlviLin.Device.Foundation.Controls;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace AlviLin.Device.Foundation.MapClustering
{
    /// <summary>
    /// A map whose renderer groups nearby pins into clusters; a tapped cluster is reported through
    /// ClusterClicked.
    /// </summary>
    public class ClusteredMap : Map
    {
        public static readonly BindableProperty ClusterProperty = BindableProperty.Create(nameof(Cluster),
            typeof(bool), typeof(ClusteredMap), true);

        public bool Cluster
        {
            get => (bool)GetValue(ClusterProperty);
            set => SetValue(ClusterProperty, value);
        }

        public event System.EventHandler<ClusterClickedEventArgs> ClusterClicked;

        /// <summary>
        /// Called by the renderer with the pins of the tapped cluster; returns whether a handler
        /// dealt with the tap.
        /// </summary>
        public bool SendClusterClicked(ICollection<CustomPin> customPins)
        {
            var args = new ClusterClickedEventArgs(customPins);
            ClusterClicked?.Invoke(this, args);
            return args.Handled;
        }
    }
}
