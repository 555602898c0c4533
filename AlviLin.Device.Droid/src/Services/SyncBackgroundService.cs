using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Prism;
using AlviLin.Device.Foundation;

namespace AlviLin.Device.Droid.Services
{
    /// <summary>
    /// The foreground service MainActivity starts. It keeps the silent sync notification on the
    /// channel MainActivity creates, starts SyncIntentService every SyncInterval minutes, and shows
    /// the messages SyncIntentService broadcasts in that notification.
    /// </summary>
    [Service]
    public class SyncBackgroundService : Service
    {
        private CancellationTokenSource _cancellation;
        private SyncMessageReceiver _receiver;

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // A service started with StartForegroundService must call StartForeground soon after.
            StartForeground(MainActivity.NOTIFICATION_ID, BuildNotification("Background sync is on"));

            // A second start only refreshes the notification; one loop runs per service.
            if (_cancellation == null)
            {
                var settings = PrismApplicationBase.Current.Container.Resolve(typeof(IAlviLinSettings)) as IAlviLinSettings;

                _receiver = new SyncMessageReceiver(this);
                RegisterReceiver(_receiver, new IntentFilter(SyncIntentService.SyncIntentServiceAction));

                _cancellation = new CancellationTokenSource();
                _ = RunSyncLoop(settings, _cancellation.Token);
            }

            return StartCommandResult.Sticky;
        }

        public override void OnDestroy()
        {
            _cancellation?.Cancel();
            _cancellation = null;
            if (_receiver != null)
            {
                UnregisterReceiver(_receiver);
                _receiver = null;
            }
            StopForeground(true);
            base.OnDestroy();
        }

        /// <summary>
        /// The interval is read again each round, so a changed setting applies from the next wait.
        /// An interval of zero turns background sync off; it is looked at again a minute later.
        /// </summary>
        private async Task RunSyncLoop(IAlviLinSettings settings, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    var interval = settings.SyncInterval;
                    await Task.Delay(TimeSpan.FromMinutes(interval > 0 ? interval : 1), token);

                    if (settings.SyncInterval > 0)
                    {
                        StartService(new Intent(this, typeof(SyncIntentService)));
                    }
                }
                catch (OperationCanceledException)
                {
                    return;
                }
            }
        }

        private Notification BuildNotification(string message)
        {
            // Channels exist only from Android O, as in MainActivity.CreateNotificationChannel.
            var builder = (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                ? new Notification.Builder(this, MainActivity.CHANNEL_ID)
                : new Notification.Builder(this);
            return builder
                .SetContentTitle("AlviLin Cloud")
                .SetContentText(message)
                .SetSmallIcon(Resource.Drawable.icon)
                .SetOngoing(true)
                .Build();
        }

        /// <summary>
        /// Receives the messages SyncIntentService broadcasts and puts each one in the notification.
        /// </summary>
        private class SyncMessageReceiver : BroadcastReceiver
        {
            private readonly SyncBackgroundService _service;

            public SyncMessageReceiver(SyncBackgroundService service)
            {
                _service = service;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                var notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
                notificationManager.Notify(MainActivity.NOTIFICATION_ID, _service.BuildNotification(intent.GetStringExtra("message")));
            }
        }
    }
}
