/*
 * Carries a position and whether it lies within range.
 */
using System;

namespace AlviLin.Device.Foundation.Controls
{
    public class MarkerInRangeEventArgs : EventArgs
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public bool InRange { get; set; }
    }
}
