// Stand-in for Plugin.CurrentActivity: after Init it follows the activity that is in front.
using Android.App;
using Android.OS;
using Android.StandIn;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();
    }

    class CurrentActivityImplementation : ICurrentActivity
    {
        bool _following;

        public Activity Activity { get; set; }

        public void Init(Activity activity, Bundle bundle)
        {
            Activity = activity;
            if (_following)
                return;
            _following = true;
            Phone.ActivityResumed += a => Activity = a;
        }
    }
}
