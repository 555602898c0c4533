using System;
using System.Collections.Generic;
using AlviLin.Device.Foundation.Controls;
namespace AlviLin.Device.Foundation.MapClustering
{
    /// <summary>
    /// Event args passed to ClusterClicked.
    /// </summary>
    public sealed class ClusterClickedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets whether the event handler created for which the
        /// <see cref="ClusterClickedEventArgs"/> was reported has indicated
        /// that it has handled the event.
        /// </summary>
        public bool Handled { get; set; }

        /// <summary>
        /// Gets the pins in the cluster that was tapped.
        /// </summary>
        public ICollection<CustomPin> CustomPins { get; }

        /// <summary>
        /// Only code in this assembly raises the event; handlers set Handled to report that they
        /// dealt with the tap.
        /// </summary>
        internal ClusterClickedEventArgs(ICollection<CustomPin> customPins)
        {
            CustomPins = customPins;
        }
    }
}
