/*
 * Shows Android toasts over the activity that Plugin.CurrentActivity reports as current. The
 * one-argument ToastMessage uses the short length.
 */
using Android.Content;
using Android.OS;
using Android.Widget;
using AlviLin.Device.Interfaces;
using Plugin.CurrentActivity;
using Prism;

namespace AlviLin.Device.Droid.DependencyServices
{
    public class AndroidNotificationService : INotification
    {
        public void ToastMessage(string message) 
        {
            ToastMessage(message, false);
        }

        /// <summary>
        /// Nothing is shown while the current activity is finishing, and any exception from
        /// creating or showing the toast is swallowed.
        /// </summary>
        public void ToastMessage(string message, bool isLong)
        {
            var curActivity = CrossCurrentActivity.Current.Activity;
            if (!curActivity.IsFinishing)
            {
                ToastLength length = (isLong) ? ToastLength.Long : ToastLength.Short;
                try
                {
                    Toast.MakeText(curActivity, message, length).Show();
                }
                catch { }
            }
        }
    }
}
