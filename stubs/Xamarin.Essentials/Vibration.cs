// Stand-in for Xamarin.Essentials' Vibration on Android: the stand-in phone has no vibrator, so it answers as
// a device without one does, with FeatureNotSupportedException.
using System;

namespace Xamarin.Essentials
{
    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException(string message) : base(message)
        {
        }
    }

    public static class Vibration
    {
        public static void Vibrate(TimeSpan duration) =>
            throw new FeatureNotSupportedException("This phone has no vibrator.");
    }
}
