// Stand-in for Mono.Android's Android.App activity, application and service classes and their attributes.
// The lifecycle callbacks are protected as on Android; the host drives them through the Perform* methods.
using System;
using System.Collections.Concurrent;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.StandIn;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public bool Exported { get; set; }
    }

    public class Activity : Context
    {
        public bool IsFinishing { get; private set; }
        public bool IsDestroyed { get; private set; }
        public Intent Intent { get; set; }

        public virtual void Finish()
        {
            IsFinishing = true;
            Phone.Finished(this);
        }

        public void RunOnUiThread(Action action) => Looper.PostToMain(action);

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        public virtual void OnBackPressed() => Finish();

        // The host plays the system's part of the lifecycle through these.
        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        public void PerformStart() => OnStart();
        public void PerformRestart() => OnRestart();

        public void PerformResume()
        {
            OnResume();
            Phone.Resumed(this);
        }

        public void PerformPause() => OnPause();
        public void PerformStop() => OnStop();

        public void PerformDestroy()
        {
            OnDestroy();
            IsDestroyed = true;
            Phone.Finished(this);
        }
    }

    /// <summary>The app's process-wide context.</summary>
    public class Application : Context
    {
        public static Context Context => Phone.App;
    }

    public enum StartCommandResult
    {
        StickyCompatibility = 0,
        Sticky = 1,
        NotSticky = 2,
        RedeliverIntent = 3
    }

    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2
    }

    public abstract class Service : Context
    {
        /// <summary>True once the service called StartForeground.</summary>
        public bool IsForeground { get; private set; }

        public virtual void OnCreate() { }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnDestroy() { }

        public void StartForeground(int id, Notification notification)
        {
            IsForeground = true;
            ((NotificationManager)GetSystemService(NotificationService)).Notify(id, notification);
        }

        /// <summary>
        /// The argument is ignored here, so the notification stays posted; on Android, true removes
        /// it.
        /// </summary>
        public void StopForeground(bool removeNotification) => IsForeground = false;

        public void StopSelf() => Phone.Stopped(this);
    }

    /// <summary>Handles each start intent in turn on one worker thread, then stops itself.</summary>
    public abstract class IntentService : Service
    {
        readonly BlockingCollection<Intent> _intents = new BlockingCollection<Intent>();
        Thread _worker;

        protected IntentService() { }

        /// <summary>
        /// The name is ignored in this stub; Android's IntentService uses it to name its worker
        /// thread.
        /// </summary>
        protected IntentService(string name) { }

        protected abstract void OnHandleIntent(Intent intent);

        public override IBinder OnBind(Intent intent) => null;

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            _intents.Add(intent);
            if (_worker == null)
            {
                _worker = new Thread(Work) { IsBackground = true, Name = "IntentService[" + GetType().Name + "]" };
                _worker.Start();
            }
            return StartCommandResult.NotSticky;
        }

        void Work()
        {
            // The worker waits up to 100 ms for another intent and then stops the service, whereas
            // Android's IntentService calls stopSelf with the start id after each intent.
            while (_intents.TryTake(out var intent, 100))
            {
                try
                {
                    OnHandleIntent(intent);
                }
                catch (System.Exception e)
                {
                    Phone.Crash(e);
                }
            }
            _worker = null;
            StopSelf();
        }
    }

    /// <summary>What Android reports when a service breaks its contract with the system.</summary>
    public class RemoteServiceException : Android.Util.AndroidRuntimeException
    {
        public RemoteServiceException(string message) : base(message) { }
    }
}
