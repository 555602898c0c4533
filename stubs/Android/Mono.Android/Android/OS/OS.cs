// Stand-in for Mono.Android's Android.OS types: Bundle, Build, Environment, Process, IBinder, IParcelable,
// BatteryManager (the phone's battery).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.StandIn;

namespace Android.OS
{
    public interface IParcelable { }

    public interface IBinder { }

    /// <summary>A key/value bag (saved state, intent extras, manifest meta-data).</summary>
    public class Bundle : Java.Lang.Object, IParcelable
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public ICollection<string> KeySet() => _values.Keys.ToList();
        public bool ContainsKey(string key) => _values.ContainsKey(key);
        public bool IsEmpty => _values.Count == 0;

        public string GetString(string key) => _values.TryGetValue(key, out var v) ? v as string : null;
        public void PutString(string key, string value) => _values[key] = value;
        public string[] GetStringArray(string key) => _values.TryGetValue(key, out var v) ? v as string[] : null;
        public void PutStringArray(string key, string[] value) => _values[key] = value;
        public IParcelable GetParcelable(string key) => _values.TryGetValue(key, out var v) ? v as IParcelable : null;
        public void PutParcelable(string key, IParcelable value) => _values[key] = value;

        internal void PutObject(string key, object value) => _values[key] = value;

        public override string ToString() =>
            "Bundle[{" + string.Join(", ", _values.Select(p => p.Key + "=" + Show(p.Value))) + "}]";

        static string Show(object value) => value is System.Collections.IEnumerable e && !(value is string)
            ? "[" + string.Join(", ", e.Cast<object>()) + "]"
            : $"{value}";
    }

    public enum BuildVersionCodes
    {
        Kitkat = 19,
        Lollipop = 21,
        M = 23,
        N = 24,
        NMr1 = 25,
        O = 26,
        OMr1 = 27,
        P = 28,
        Q = 29,
        R = 30
    }

    public static class Build
    {
        public static string Model => Phone.Model;
        public static string Manufacturer => Phone.Manufacturer;

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => Phone.SdkInt;
            /// <summary>
            /// Every level from 30 up gives "11" and every level below 23 gives "5.0", while
            /// Android reports the release the device actually runs.
            /// </summary>
            public static string Release => ((int)Phone.SdkInt) switch
            {
                >= 30 => "11",
                29 => "10",
                28 => "9",
                27 => "8.1.0",
                26 => "8.0.0",
                25 => "7.1",
                24 => "7.0",
                23 => "6.0",
                _ => "5.0"
            };
        }
    }

    /// <summary>The shared storage; its folder is the phone's.</summary>
    public static class Environment
    {
        public static Java.IO.File ExternalStorageDirectory
        {
            get
            {
                System.IO.Directory.CreateDirectory(Phone.ExternalStorageDirectory);
                return new Java.IO.File(Phone.ExternalStorageDirectory);
            }
        }

        public static string DirectoryDownloads => "Download";
    }

    public static class Process
    {
        public static int MyUid() => Phone.Uid;
    }

    public enum BatteryProperty
    {
        Capacity = 4
    }

    /// <summary>The battery the host sets on the phone.</summary>
    public class BatteryManager : Java.Lang.Object
    {
        public bool IsCharging => Phone.Charging;

        public int GetIntProperty(int id) => id == (int)BatteryProperty.Capacity ? Phone.BatteryLevel : int.MinValue;
    }
}
