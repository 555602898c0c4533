/*
 * Exposes a location updater and controls its refresh interval and stopping.
 */
namespace AlviLin.Device.Interfaces
{
    public interface ILocationService
    {
        ILocationUpdater GetLocationService();
        void UpdateRefreshInterval();
        void StopUpdates();
    }
}
