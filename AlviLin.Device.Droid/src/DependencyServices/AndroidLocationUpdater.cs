/*
 * Supplies the device position by combining Android's LocationManager with Xamarin.Essentials.
 * StartLocationUpdates fetches the LocationManager and registers this object for GPS and network
 * updates at the MinRefreshTime interval. GetLastKnownLocation then reads each provider's cached
 * fix, keeps one whose accuracy is under MaxAccuracy, and derives HdopValue from it.
 * GetCurrentLocation returns that cached fix when it is nonzero and otherwise asks Essentials for
 * a fresh one. The tracking flags, provider names and LocManager are shared state: interval
 * changes, StopUpdates and provider-disabled callbacks clear the flags so the next start call
 * registers again.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using AlviLin.Device.Interfaces;
using Prism;
using Xamarin.Essentials;
using Xamarin.Forms.GoogleMaps;
using Location = Android.Locations.Location;

namespace AlviLin.Device.Droid.DependencyServices
{
    /// <summary>
    /// Acts as its own ILocationListener. It registers with LocationManager so the providers keep
    /// producing fixes, but the fix callback does nothing, and positions are read on demand from
    /// each provider's last-known location.
    /// </summary>
    [Android.App.Activity]
    public class AndroidLocationUpdater : Android.App.Activity, ILocationUpdater, ILocationListener
    {
        #region PROPERTIES
        /// <summary>
        /// Null until StartLocationUpdates runs, and null again after StopUpdates. The tracking
        /// starts and GetLastKnownLocation expect it to be set.
        /// </summary>
        protected LocationManager LocManager;
        private readonly INotification _notifier;
        private int MinimumDistance { get; set; } = 35; //(interval:60  distance:35) provides most frequent and accurate updates for most cases @ 6hdop
        /// <summary>
        /// Fixes whose reported accuracy in metres is 50 or more are discarded. The test is strict,
        /// so exactly 50 is rejected.
        /// </summary>
        private int MaxAccuracy { get; set; } = 50;
        private string GpsProvider { get; set; }
        private string NetworkProvider { get; set; }
        /// <summary>
        /// True only after RequestLocationUpdates succeeded for that provider. It is cleared by
        /// interval changes, StopUpdates and OnProviderDisabled.
        /// </summary>
        public bool IsGpsTracking { get; set; }
        public bool IsNetworkTracking { get; set; }
        public Position LastKnownLocation { get; set; }
        /// <summary>
        /// Set from the chosen fix as accuracy / 6 and reset to 0 on each GetLastKnownLocation
        /// call, so 0 also goes with a (0,0) result.
        /// </summary>
        public double? HdopValue { get; set; }

        /// <summary>
        /// Seconds. It is multiplied by 1000 when passed to RequestLocationUpdates, so 60 becomes a
        /// 60000 ms minimum interval.
        /// </summary>
        private int _minTime = 60; //one minute
        public int MinRefreshTime
        {
            get
            {
                return _minTime;
            }
            set
            {
                // Only a real change drops the current registrations and clears both flags, so the
                // next StartGpsTracking or StartNetworkTracking registers again with the new
                // interval. Setting the same value keeps the existing updates. On the first
                // StartLocationUpdates call LocManager is still null, so the removal is skipped.
                if (_minTime != value)
                {
                    //update needed
                    LocManager?.RemoveUpdates(this);
                    IsGpsTracking = false;
                    IsNetworkTracking = false;
                }
                _minTime = value;
            }
        }
        #endregion

        #region METHODS
        public AndroidLocationUpdater()
        {
            this._notifier = PrismApplicationBase.Current.Container.Resolve(typeof(INotification)) as INotification;
        }

        /// <summary>
        /// Returns (0,0) with HdopValue 0 in several cases: no provider is tracking, neither
        /// provider has a cached fix, the chosen fix is not under MaxAccuracy, or anything throws,
        /// because exceptions are swallowed.
        /// </summary>
        public Position GetLastKnownLocation()
        {
            Position position = new Position(0, 0);
            HdopValue = 0;

            try
            {
                //try start if not started
                if (!IsGpsTracking) StartGpsTracking();
                if (!IsNetworkTracking) StartNetworkTracking();

                //last known locations
                Location gpsLocation = IsGpsTracking ? LocManager.GetLastKnownLocation(GpsProvider) : null;
                Location networkLocation = IsNetworkTracking ? LocManager.GetLastKnownLocation(NetworkProvider) : null;

                //determines which location to use
                if (gpsLocation != null || networkLocation != null)
                {
                    if (gpsLocation == null)
                    {
                        //use network provider
                        if (networkLocation.Accuracy < MaxAccuracy)
                        {
                            position = new Position(networkLocation.Latitude, networkLocation.Longitude);
                            // Example: a reported accuracy of 30 gives HdopValue 5.
                            HdopValue = (networkLocation.Accuracy / 6d);
                        }
                    }
                    else if (networkLocation == null)
                    {
                        //use gps provider
                        if (gpsLocation.Accuracy < MaxAccuracy)
                        {
                            position = new Position(gpsLocation.Latitude, gpsLocation.Longitude);
                            HdopValue = (gpsLocation.Accuracy / 6d);
                        }
                    }
                    else
                    {
                        //both has value
                        Location location = gpsLocation;
                        // GPS is preferred, and the network fix replaces it only when it is newer
                        // and itself accurate enough. Example: GPS at time 1000 with accuracy 60
                        // and network at time 2000 with accuracy 20 gives the network fix, with
                        // HdopValue 20 / 6 ≈ 3.33. If the network accuracy were 70, the GPS fix
                        // would stay and, at accuracy 60, be rejected by the next check.
                        if (gpsLocation.Time < networkLocation.Time && networkLocation.Accuracy < MaxAccuracy) location = networkLocation;

                        if (location.Accuracy < MaxAccuracy)
                        {
                            position = new Position(location.Latitude, location.Longitude);
                            HdopValue = (location.Accuracy / 6d);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return position;
        }

        /// <summary>
        /// Both coordinates must be nonzero for the cached fix to count, because
        /// GetLastKnownLocation signals no fix with (0,0). Otherwise a fresh fix at Best accuracy
        /// is requested.
        /// </summary>
        public async Task<Position> GetCurrentLocation()
        {
            LastKnownLocation = this.GetLastKnownLocation();
            if (Math.Abs(LastKnownLocation.Latitude) > 0)
            {
                if (Math.Abs(LastKnownLocation.Longitude) > 0)
                {
                    return LastKnownLocation;
                }
            }
            return await GetCurrentLocation(GeolocationAccuracy.Best);
        }

        /// <summary>
        /// A fresh fix is returned without touching LastKnownLocation. The fallback to Essentials'
        /// own last-known fix is also stored there. Both a null result and any exception end in
        /// (0,0).
        /// </summary>
        public async Task<Position> GetCurrentLocation(GeolocationAccuracy accuracy)
        {
            try
            {
                var location = await Geolocation.GetLocationAsync(new GeolocationRequest(accuracy));
                if (location != null)
                {
                    return new Position(location.Latitude, location.Longitude);
                }
                else
                {
                    location = await Geolocation.GetLastKnownLocationAsync();
                    if (location != null)
                    {
                        return LastKnownLocation = new Position(location.Latitude, location.Longitude);
                    }
                }
            }
            catch (Exception)
            {
                // Handle exception that may have occurred in geolocation code
            }

            return new Position(0,0);
        }

        /// <summary>
        /// Sets the interval before taking the LocationManager, so a changed interval removes the
        /// old registrations first. A provider that is already tracking with an unchanged interval
        /// is not registered again. Any exception is swallowed.
        /// </summary>
        public void StartLocationUpdates(int locationRefreshInterval = 60)
        {
            this.MinRefreshTime = locationRefreshInterval;

            try
            {
                // Get reference to location service
                LocManager = (LocationManager)Android.App.Application.Context.GetSystemService(Context.LocationService);

                //start tracking
                if (!IsGpsTracking) StartGpsTracking();
                if (!IsNetworkTracking) StartNetworkTracking();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Clearing the flags lets a later StartLocationUpdates register both providers again.
        /// </summary>
        public void StopUpdates()
        {
            //Stop Updates
            LocManager?.RemoveUpdates(this);
            LocManager = null;
            IsGpsTracking = false;
            IsNetworkTracking = false;
        }

        /// <summary>
        /// Calls GetBestProvider with enabledOnly true and proceeds only when the best
        /// fine-accuracy provider is the GPS provider and it is enabled. Any other result leaves
        /// IsGpsTracking unchanged. A failure clears the flag and shows a long toast.
        /// </summary>
        private void StartGpsTracking()
        {
            Criteria locationCriteria = new Criteria
            {
                AltitudeRequired = true,
                BearingRequired = false,
                CostAllowed = false,
                PowerRequirement = Power.High,
                Accuracy = Accuracy.Fine,
            };

            try
            {
                GpsProvider = LocManager.GetBestProvider(locationCriteria, true);
                if ((GpsProvider ?? "").Equals(Android.Locations.LocationManager.GpsProvider, StringComparison.OrdinalIgnoreCase) && LocManager.IsProviderEnabled(GpsProvider))
                {
                    LocManager.RequestLocationUpdates(GpsProvider, (MinRefreshTime * 1000), MinimumDistance, this);
                    IsGpsTracking = true;
                }
            }
            catch (Exception ex)
            {
                IsGpsTracking = false;
                _notifier?.ToastMessage("Unable to Start GPS Tracking Services.\nReason: " + ex.Message, true);
            }
        }

        /// <summary>
        /// Mirrors StartGpsTracking with low-power, coarse criteria and accepts only the network
        /// provider.
        /// </summary>
        private void StartNetworkTracking()
        {
            Criteria locationCriteria = new Criteria
            {
                AltitudeRequired = true,
                BearingRequired = false,
                CostAllowed = false,
                PowerRequirement = Power.Low,
                Accuracy = Accuracy.Coarse,
            };

            try
            {
                NetworkProvider = LocManager.GetBestProvider(locationCriteria, true);
                if ((NetworkProvider ?? "").Equals(Android.Locations.LocationManager.NetworkProvider, StringComparison.OrdinalIgnoreCase) && LocManager.IsProviderEnabled(NetworkProvider))
                {
                    LocManager.RequestLocationUpdates(NetworkProvider, (MinRefreshTime * 1000), MinimumDistance, this);
                    IsNetworkTracking = true;
                }
            }
            catch (Exception ex)
            {
                IsNetworkTracking = false;
                _notifier?.ToastMessage("Unable to Start Network Tracking Services.\nReason: " + ex.Message, true);
            }
        }
        #endregion

        #region ILocationListener Implementation
        public void OnLocationChanged(Location location) { }

        public void OnProviderDisabled(string provider)
        {
            // Tracking of that provider stops, so fixes come from the other provider; the next
            // GetLastKnownLocation, or enabling the provider again, starts it anew.
            if (provider.Equals(this.GpsProvider ?? ""))
            {
                this.IsGpsTracking = false;
            }
            else if (provider.Equals(this.NetworkProvider ?? ""))
            {
                this.IsNetworkTracking = false;
            }
        }

        public void OnProviderEnabled(string provider)
        {
            // Only providers this object chose earlier are restarted. Before any start call the
            // stored names are null and are compared as empty strings, so no provider matches.
            if (provider.Equals(this.GpsProvider ?? ""))
            {
                StartGpsTracking();
            }
            else if (provider.Equals(this.NetworkProvider ?? ""))
            {
                StartNetworkTracking();
            }
        }
        public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras) { }
        #endregion
    }
}
