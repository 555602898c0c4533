/*
 * Supplies device positions as map Position values, either the last known one or a fresh reading
 * at an optional Xamarin.Essentials accuracy, and runs periodic location updates.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms.GoogleMaps;

namespace AlviLin.Device.Interfaces
{
    public interface ILocationUpdater
    {
        Position GetLastKnownLocation();
        Task<Position> GetCurrentLocation();
        Task<Position> GetCurrentLocation(GeolocationAccuracy accuracy);

        int MinRefreshTime { get; set; }
        void StartLocationUpdates(int locationRefreshInterval = 60);

        double? HdopValue { get; set; }
        void StopUpdates();
    }
}
