// Stand-in for Xamarin.Forms' FormsAppCompatActivity: the activity that hosts a Forms Application and passes
// the activity's lifecycle and the back button on to it.
using System;
using Android.App;
using Android.OS;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        bool _started;
        bool _stopped;

        protected FormsAppCompatActivity() { }

        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        /// <summary>The Forms application the activity shows.</summary>
        public Xamarin.Forms.Application FormsApplication { get; private set; }

        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            if (!Forms.IsInitialized)
                throw new InvalidOperationException("Call Forms.Init (Activity, Bundle) before LoadApplication.");
            FormsApplication = application ?? throw new ArgumentNullException(nameof(application));
            Xamarin.Forms.Application.SetCurrentApplication(application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!_started)
            {
                _started = true;
                FormsApplication?.SendStart();
            }
            else if (_stopped)
            {
                FormsApplication?.SendResume();
            }
            _stopped = false;
        }

        protected override void OnStop()
        {
            base.OnStop();
            _stopped = true;
            FormsApplication?.SendSleep();
        }

        /// <summary>The page gets the back button first; unhandled, the activity closes.</summary>
        public override void OnBackPressed()
        {
            if (FormsApplication?.MainPage?.SendBackButtonPressed() == true)
                return;
            base.OnBackPressed();
        }
    }
}
