/*
 * Wraps a location updater and starts its updates at construction, using the interval from
 * settings, or 60 when settings or the value is null. GetLocationService applies the current
 * setting again as the minimum refresh time before it hands out the updater, so a changed setting
 * takes effect on each fetch.
 */
using AlviLin.Device.Foundation;
using AlviLin.Device.Interfaces;
using AlviLin.Device.Interfaces.Logging;

namespace AlviLin.Device.Services
{ 
    public class AlviLinLocationService : ILocationService
    { 
        private readonly ILocationUpdater _locationUpdater;
        private readonly IAlviLinSettings _settings; 

        public AlviLinLocationService(ILocationUpdater locationUpdater, IAlviLinSettings settings)
        {  
            _locationUpdater = locationUpdater;
            _settings = settings; 
            _locationUpdater.StartLocationUpdates(settings?.LocationRefreshInterval ?? 60);
        }

        public ILocationUpdater GetLocationService()
        {
            UpdateRefreshInterval();
            return _locationUpdater;
        }

        public void UpdateRefreshInterval()
        {
           _locationUpdater.MinRefreshTime = _settings?.LocationRefreshInterval ?? 60; 
        }

        public void StopUpdates()
        {
            _locationUpdater?.StopUpdates();
        }
    }
}
