// Stand-in for Xamarin.Essentials' Android Geolocation: reads the phone stand-in's LocationManager, the last
// fix of its providers or the next fix to come.
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using AndroidLocation = Android.Locations.Location;

namespace Xamarin.Essentials
{
    public enum GeolocationAccuracy
    {
        Default,
        Lowest,
        Low,
        Medium,
        High,
        Best
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy)
        {
            DesiredAccuracy = accuracy;
        }

        public GeolocationAccuracy DesiredAccuracy { get; set; }
        public TimeSpan Timeout { get; set; }
    }

    public static class Geolocation
    {
        static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(10);

        static LocationManager Manager =>
            (LocationManager)Android.App.Application.Context.GetSystemService(Context.LocationService);

        /// <summary>The newest fix any enabled provider holds; null when none has one.</summary>
        public static Task<Location> GetLastKnownLocationAsync()
        {
            var manager = Manager;
            var best = new[] { LocationManager.GpsProvider, LocationManager.NetworkProvider }
                .Where(manager.IsProviderEnabled)
                .Select(manager.GetLastKnownLocation)
                .Where(l => l != null)
                .OrderByDescending(l => l.Time)
                .FirstOrDefault();
            return Task.FromResult(best == null ? null : ToLocation(best));
        }

        /// <summary>The next fix of the provider the accuracy asks for (GPS for high and best); null on time-out.</summary>
        public static async Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            var manager = Manager;
            var wanted = request.DesiredAccuracy >= GeolocationAccuracy.High ? LocationManager.GpsProvider : LocationManager.NetworkProvider;
            var provider = manager.IsProviderEnabled(wanted)
                ? wanted
                : new[] { LocationManager.GpsProvider, LocationManager.NetworkProvider }.FirstOrDefault(manager.IsProviderEnabled);
            // Throws InvalidOperationException here, where Xamarin.Essentials throws
            // FeatureNotEnabledException; this stub also makes no location permission check first.
            if (provider == null)
                throw new InvalidOperationException("Location services are not enabled on the device.");

            var listener = new SingleFix();
            manager.RequestLocationUpdates(provider, 0, 0, listener);
            try
            {
                var timeout = request.Timeout > TimeSpan.Zero ? request.Timeout : DefaultTimeout;
                var done = await Task.WhenAny(listener.Fix.Task, Task.Delay(timeout)).ConfigureAwait(false);
                return done == listener.Fix.Task ? ToLocation(listener.Fix.Task.Result) : null;
            }
            finally
            {
                manager.RemoveUpdates(listener);
            }
        }

        /// <summary>
        /// Only position, accuracy and time are copied, unlike Xamarin.Essentials, which also fills
        /// altitude, speed and course when the fix has them.
        /// </summary>
        static Location ToLocation(AndroidLocation l) => new Location(l.Latitude, l.Longitude)
        {
            Accuracy = l.Accuracy,
            Timestamp = DateTimeOffset.FromUnixTimeMilliseconds(l.Time)
        };

        sealed class SingleFix : Java.Lang.Object, ILocationListener
        {
            public TaskCompletionSource<AndroidLocation> Fix { get; } =
                new TaskCompletionSource<AndroidLocation>(TaskCreationOptions.RunContinuationsAsynchronously);

            public void OnLocationChanged(AndroidLocation location) => Fix.TrySetResult(location);
            public void OnProviderDisabled(string provider) { }
            public void OnProviderEnabled(string provider) { }
            public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras) { }
        }
    }
}
