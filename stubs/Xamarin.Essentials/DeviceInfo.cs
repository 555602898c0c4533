// Stand-in for Xamarin.Essentials' DeviceInfo.Platform on Android.
namespace Xamarin.Essentials
{
    public readonly struct DevicePlatform
    {
        readonly string _name;

        DevicePlatform(string name)
        {
            _name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public override string ToString() => _name ?? "";
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// Always Android here, unlike Xamarin.Essentials, which reports the running platform.
        /// </summary>
        public static DevicePlatform Platform => DevicePlatform.Android;
    }
}
