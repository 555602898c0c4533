// Stand-in for Mono.Android's Android.Content.PM and Android.Content.Res: package manager, application and
// package info (from the phone's manifest data), permission and config enums, resources.
using System;
using Android.OS;
using Android.StandIn;

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Keyboard = 0x10,
        KeyboardHidden = 0x20,
        Orientation = 0x80,
        ScreenLayout = 0x100,
        UiMode = 0x200,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 0x1,
        MetaData = 0x80
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }
        public Bundle MetaData { get; internal set; }
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
        public int VersionCode { get; internal set; }
        public long LongVersionCode { get; internal set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        public class NameNotFoundException : Android.Util.AndroidException
        {
            public NameNotFoundException(string name) : base(name) { }
        }

        /// <summary>Only the app itself is installed; MetaData is filled only when asked for.</summary>
        public ApplicationInfo GetApplicationInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != Phone.PackageName)
                throw new NameNotFoundException(packageName);
            return new ApplicationInfo
            {
                PackageName = packageName,
                MetaData = (flags & PackageInfoFlags.MetaData) != 0 && !Phone.MetaData.IsEmpty ? Phone.MetaData : null
            };
        }

        /// <summary>
        /// The flags argument is ignored here, so asking for activities or meta-data adds nothing,
        /// while Android fills the matching fields of PackageInfo.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != Phone.PackageName)
                throw new NameNotFoundException(packageName);
            return new PackageInfo
            {
                PackageName = packageName,
                VersionName = Phone.VersionName,
                VersionCode = (int)Phone.VersionCode,
                LongVersionCode = Phone.VersionCode
            };
        }
    }
}

namespace Android.Content.Res
{
    public partial class Resources : Java.Lang.Object { }
}
