// Stand-in for Mono.Android's Android.Net, Android.Media, Android.Manifest, Android.Util and Android.Provider
// types: URIs, network state and traffic counters of this machine, permission names, sparse arrays, the
// device id.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Android.OS;
using Android.StandIn;

namespace Android.Net
{
    public abstract class Uri : Java.Lang.Object, IParcelable
    {
        public static Uri Empty { get; } = Parse("");

        /// <summary>
        /// A null string becomes an empty URI here, while Android's Uri.parse throws
        /// NullPointerException.
        /// </summary>
        public static Uri Parse(string uriString) => new StringUri(uriString ?? "");

        public static Uri FromFile(Java.IO.File file) => Parse("file://" + file.AbsolutePath);

        public abstract string Scheme { get; }
        public abstract string Path { get; }

        sealed class StringUri : Uri
        {
            readonly string _value;

            public StringUri(string value)
            {
                _value = value;
            }

            public override string Scheme
            {
                get
                {
                    var colon = _value.IndexOf(':');
                    return colon > 0 ? _value.Substring(0, colon) : null;
                }
            }

            /// <summary>
            /// The path keeps its percent-encoding, and opaque URIs such as mailto: still give one,
            /// while Android's getPath decodes the path and gives null for opaque URIs.
            /// </summary>
            public override string Path => System.Uri.TryCreate(_value, UriKind.Absolute, out var u) ? u.AbsolutePath : _value;

            public override string ToString() => _value;
        }
    }

    public enum ConnectivityType
    {
        Mobile = 0,
        Wifi = 1,
        Ethernet = 9
    }

    public class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo(ConnectivityType type)
        {
            Type = type;
        }

        public ConnectivityType Type { get; }
        public string TypeName => Type == ConnectivityType.Wifi ? "WIFI" : Type == ConnectivityType.Mobile ? "MOBILE" : "ETHERNET";
        /// <summary>
        /// Both are fixed at true here, and an offline phone gives no NetworkInfo at all through
        /// ActiveNetworkInfo.
        /// </summary>
        public bool IsConnected => true;
        public bool IsConnectedOrConnecting => true;
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        /// <summary>The network in use, null when the phone is offline.</summary>
        public NetworkInfo ActiveNetworkInfo => Phone.Online ? new NetworkInfo(Phone.NetworkType) : null;
    }

    /// <summary>Traffic counters: the app is the only one on the phone, so its bytes are this machine's.</summary>
    public static class TrafficStats
    {
        public const long Unsupported = -1;

        public static long GetUidTxBytes(int uid) => uid == Phone.Uid ? Sum(s => s.BytesSent) : Unsupported;

        public static long GetUidRxBytes(int uid) => uid == Phone.Uid ? Sum(s => s.BytesReceived) : Unsupported;

        static long Sum(Func<IPInterfaceStatistics, long> bytes)
        {
            try
            {
                return NetworkInterface.GetAllNetworkInterfaces().Sum(n => bytes(n.GetIPStatistics()));
            }
            catch (NetworkInformationException)
            {
                return Unsupported;
            }
        }
    }
}

namespace Android.Media
{
    public class AudioAttributes : Java.Lang.Object { }
}

namespace Android
{
    public sealed class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.Util
{
    public class AndroidException : Java.Lang.Exception
    {
        public AndroidException(string message) : base(message) { }
    }

    public class AndroidRuntimeException : Java.Lang.RuntimeException
    {
        public AndroidRuntimeException(string message) : base(message) { }
    }

    /// <summary>Objects by int key, kept in key order.</summary>
    public class SparseArray : Java.Lang.Object
    {
        readonly SortedList<int, Java.Lang.Object> _items = new SortedList<int, Java.Lang.Object>();

        public void Append(int key, Java.Lang.Object value) => _items[key] = value;
        public void Put(int key, Java.Lang.Object value) => _items[key] = value;
        public Java.Lang.Object Get(int key) => _items.TryGetValue(key, out var v) ? v : null;
        public int Size() => _items.Count;
        public int KeyAt(int index) => _items.Keys[index];
        public Java.Lang.Object ValueAt(int index) => _items.Values[index];
        public void Clear() => _items.Clear();
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>ANDROID_ID: 16 hex digits fixed for this app on this machine.</summary>
            public static string GetString(Android.Content.ContentResolver resolver, string name)
            {
                if (name != AndroidId)
                    return null;
                using (var sha = System.Security.Cryptography.SHA256.Create())
                {
                    var hash = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(System.Environment.MachineName + "/" + Phone.PackageName));
                    return string.Concat(hash.Take(8).Select(b => b.ToString("x2")));
                }
            }
        }
    }
}
