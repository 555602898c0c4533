/*
 * Gives shared code Android device and app facts through IDeviceInfoService, with every query
 * going through the application context captured at construction. The connectivity checks read the
 * active network anew on each call, so they reflect the moment of the call. GetDeviceInfo combines
 * IsOnline with battery readings and Build fields into one AlviLinDeviceInfo. Version and build
 * come from the app's package info, and the traffic counters take a uid such as the one AppUid
 * returns.
 */
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using AlviLin.Device.Interfaces;
using AlviLin.Device.Models;

namespace AlviLin.Device.Droid.DependencyServices
{
    public class AndroidDeviceInfoService : IDeviceInfoService
    {
        private readonly Context _context;

        public AndroidDeviceInfoService()
        {
            // The application context lets the service work without any activity.
            this._context = global::Android.App.Application.Context;
        }

        /// <summary>
        /// Any connected network counts; with requireFastConnection only a fast one does.
        /// </summary>
        public bool IsOnline(bool requireFastConnection = false)
        {
            var network = GetActiveNetwork();
            // A missing active network and one that is present but not connected both count as
            // offline.
            if (network == null || !network.IsConnected)
            {
                return false;
            }

            // With requireFastConnection false this returns true at once; with it true on mobile
            // data, IsConnectedFast returns false.
            return !requireFastConnection || IsConnectedFast();
        }

        /// <summary>
        /// Wi-Fi and Ethernet count as fast; a mobile connection does not.
        /// </summary>
        public bool IsConnectedFast()
        {
            var network = GetActiveNetwork();
            return network != null && network.IsConnected &&
                (network.Type == ConnectivityType.Wifi || network.Type == ConnectivityType.Ethernet);
        }

        public AlviLinDeviceInfo GetDeviceInfo()
        {
            // If the cast yields null, the charge falls back to 0 and IsCharging to false.
            var battery = _context.GetSystemService(Context.BatteryService) as BatteryManager;

            // DeviceName reuses Build.Model, so it always equals DeviceModel.
            return new AlviLinDeviceInfo
            {
                IsOnline = IsOnline(),
                BatteryChargePercentage = battery?.GetIntProperty((int)BatteryProperty.Capacity) ?? 0,
                IsCharging = battery?.IsCharging ?? false,
                DeviceModel = Build.Model,
                Manufacturer = Build.Manufacturer,
                DeviceName = Build.Model,
                OSVersion = Build.VERSION.Release,
                Platform = Xamarin.Forms.Device.RuntimePlatform,
                Idiom = Xamarin.Forms.Device.Idiom.ToString()
            };
        }

        /// <summary>
        /// The ANDROID_ID, which stays the same for this app on this device.
        /// </summary>
        public string GetIdentifier()
        {
            return global::Android.Provider.Settings.Secure.GetString(_context.ContentResolver, global::Android.Provider.Settings.Secure.AndroidId);
        }

        public string GetVersion()
        {
            return GetPackageInfo().VersionName;
        }

        public string GetBuild()
        {
            // The interpolation turns the package's long version code into a string.
            return $"{GetPackageInfo().LongVersionCode}";
        }

        public int AppUid()
        {
            return global::Android.OS.Process.MyUid();
        }

        /// <summary>
        /// Bytes sent by the app since the device started.
        /// </summary>
        public long GetUidTxBytes(int uid)
        {
            return TrafficStats.GetUidTxBytes(uid);
        }

        /// <summary>
        /// Bytes received by the app since the device started.
        /// </summary>
        public long GetUidRxBytes(int uid)
        {
            return TrafficStats.GetUidRxBytes(uid);
        }

        private NetworkInfo GetActiveNetwork()
        {
            var connectivity = (ConnectivityManager)_context.GetSystemService(Context.ConnectivityService);
            // A null ConnectivityManager gives a null network here, which both callers treat as
            // offline.
            return connectivity?.ActiveNetworkInfo;
        }

        private PackageInfo GetPackageInfo()
        {
            // Flags of 0 ask only for the basic package info; no extra sections are requested.
            return _context.PackageManager.GetPackageInfo(_context.PackageName, 0);
        }
    }
}
