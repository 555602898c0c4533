// Stand-in for Mono.Android's Android.Locations: the location manager with its GPS and network providers,
// fed with fixes by the host (Phone.SetLocation), and the listener, criteria and location types.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Runtime;
using Android.StandIn;

namespace Android.Locations
{
    public enum Power
    {
        NoRequirement = 0,
        Low = 1,
        Medium = 2,
        High = 3
    }

    public enum Accuracy
    {
        NoRequirement = 0,
        Fine = 1,
        Coarse = 2
    }

    public enum Availability
    {
        OutOfService = 0,
        TemporarilyUnavailable = 1,
        Available = 2
    }

    public interface ILocationListener
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras);
    }

    public class Criteria : Java.Lang.Object
    {
        public bool AltitudeRequired { get; set; }
        public bool BearingRequired { get; set; }
        public bool CostAllowed { get; set; }
        public Power PowerRequirement { get; set; }
        public Accuracy Accuracy { get; set; }
    }

    public class Location : Java.Lang.Object
    {
        public Location(string provider)
        {
            Provider = provider;
        }

        public string Provider { get; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public float Accuracy { get; set; }
        /// <summary>UTC time of the fix in milliseconds since 1970.</summary>
        public long Time { get; set; }
    }

    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";

        readonly object _gate = new object();
        readonly Dictionary<string, bool> _enabled = new Dictionary<string, bool> { [GpsProvider] = true, [NetworkProvider] = true };
        readonly Dictionary<string, Location> _last = new Dictionary<string, Location>();
        readonly List<(string Provider, ILocationListener Listener)> _listeners = new List<(string, ILocationListener)>();

        internal LocationManager() { }

        public IList<string> AllProviders => _enabled.Keys.ToList();

        /// <summary>GPS answers fine accuracy or high power, the network the rest; the other is taken when the first is off.</summary>
        public string GetBestProvider(Criteria criteria, bool enabledOnly)
        {
            var wantGps = criteria.Accuracy == Accuracy.Fine || criteria.PowerRequirement == Power.High;
            var order = wantGps ? new[] { GpsProvider, NetworkProvider } : new[] { NetworkProvider, GpsProvider };
            lock (_gate)
                return order.FirstOrDefault(p => !enabledOnly || _enabled[p]);
        }

        public bool IsProviderEnabled(string provider)
        {
            lock (_gate)
                return _enabled.TryGetValue(Check(provider), out var on) && on;
        }

        public Location GetLastKnownLocation(string provider)
        {
            CheckPermission();
            lock (_gate)
                return _last.TryGetValue(Check(provider), out var l) ? l : null;
        }

        /// <summary>
        /// minTimeMs and minDistanceM are ignored, so each fix that Receive accepts goes to the
        /// listener, while Android spaces updates by them.
        /// </summary>
        public void RequestLocationUpdates(string provider, long minTimeMs, float minDistanceM, ILocationListener listener)
        {
            CheckPermission();
            Check(provider);
            lock (_gate)
            {
                if (!_listeners.Contains((provider, listener)))
                    _listeners.Add((provider, listener));
            }
        }

        public void RemoveUpdates(ILocationListener listener)
        {
            lock (_gate)
                _listeners.RemoveAll(l => l.Listener == listener);
        }

        static string Check(string provider)
        {
            if (provider == null || (provider != GpsProvider && provider != NetworkProvider))
                throw new Java.Lang.IllegalArgumentException("invalid provider: " + provider);
            return provider;
        }

        static void CheckPermission()
        {
            if (!Phone.GrantedPermissions.Contains(Manifest.Permission.AccessFineLocation) &&
                !Phone.GrantedPermissions.Contains(Manifest.Permission.AccessCoarseLocation))
                throw new Java.Lang.SecurityException("Client must have ACCESS_FINE_LOCATION or ACCESS_COARSE_LOCATION permission.");
        }

        List<ILocationListener> ListenersOf(string provider)
        {
            lock (_gate)
                return _listeners.Where(l => l.Provider == provider).Select(l => l.Listener).ToList();
        }

        internal void Receive(Location location)
        {
            lock (_gate)
            {
                if (!_enabled[Check(location.Provider)])
                    return;
                _last[location.Provider] = location;
            }
            // Listeners are called on the main looper, or at once on the calling thread when no
            // main looper is prepared, while Android calls them on the looper of the thread that
            // registered them.
            foreach (var listener in ListenersOf(location.Provider))
                Looper.PostToMain(() => listener.OnLocationChanged(location));
        }

        internal void SetEnabled(string provider, bool enabled)
        {
            lock (_gate)
                _enabled[Check(provider)] = enabled;
            foreach (var listener in ListenersOf(provider))
                Looper.PostToMain(() =>
                {
                    if (enabled)
                        listener.OnProviderEnabled(provider);
                    else
                        listener.OnProviderDisabled(provider);
                });
        }
    }
}
