/*
 * Main Android activity: it sets up Xamarin.Forms, the maps and current-activity plugins, then
 * loads App with the Android registrations. It also creates a silent notification channel and
 * starts the sync background service after a short delay. Each time the activity starts, it
 * configures AppCenter if not yet done and asks for any missing camera, fine-location or storage
 * permissions. All async work is fire-and-forget.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Gms.Common;
using Android.Runtime;
using System.Threading.Tasks;
using Android.Widget;
using System.Collections.Generic;
using Android.Content;
using Android.Support.V4.Content;
using Android.Support.V4.App;
using Android.Net;
using Android.Media;
using AlviLin.Device.Droid.Services;
using AlviLin.Device.ViewModels;

namespace AlviLin.Device.Droid
{
    [Activity(Label = "AlviLin.Device", Icon = "@drawable/icon", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        /// <summary>
        /// Intent for SyncBackgroundService; it stays null until StartServices runs, about 500 ms
        /// after OnCreate.
        /// </summary>
        public Intent SyncServiceToStart;


        public static readonly int NOTIFICATION_ID = 1000;
        /// <summary>
        /// Id of the channel registered in CreateNotificationChannel; notifications posted to it on
        /// Android 8+ take that channel's silent, minimal-importance settings.
        /// </summary>
        public static readonly string CHANNEL_ID = "location_notification";

        protected override void OnCreate(Bundle bundle)
        {
            // Layout resources must be assigned before base.OnCreate so the Forms activity uses
            // them when it inflates its chrome.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;
            base.OnCreate(bundle);

            // Forms, maps and current-activity plugins are initialised before LoadApplication, so
            // App and its pages can use them.
            Xamarin.Forms.Forms.Init(this, bundle);

            Xamarin.FormsGoogleMaps.Init(this, bundle);

            Plugin.CurrentActivity.CrossCurrentActivity.Current.Init(this, bundle);

            // DroidInitializer.RegisterTypes is how the Android services reach the shared
            // container.
            var app = new App(new DroidInitializer());
            LoadApplication(app);

            CreateNotificationChannel();

            // The empty continuation discards the task's outcome, so OnCreate returns without
            // waiting for the service start.
            _ = StartServices().ContinueWith(a => { });
        }


        private async Task StartServices()
        {
            // Postpones the service start by half a second after OnCreate.
            await Task.Delay(500);

            SyncServiceToStart = new Intent(this, typeof(SyncBackgroundService));
            // From API 26 a background start must go through StartForegroundService, and the
            // service is then required by the platform to call StartForeground promptly.
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                StartForegroundService(SyncServiceToStart);
            }
            else
            {
                StartService(SyncServiceToStart);
            }
        }

        private async Task CheckPermissions()
        {
            await Task.Delay(100);
            string[] permissions = new string[]
            {
                Android.Manifest.Permission.Camera,
                Android.Manifest.Permission.AccessFineLocation,
                Android.Manifest.Permission.WriteExternalStorage
            };

            List<string> permissionsNameList = new List<string>();

            // Only permissions not yet granted are collected; if all three are granted, no request
            // is made.
            foreach (string permission in permissions)
            {
                if (!(ContextCompat.CheckSelfPermission(this, permission) == Permission.Granted))
                {
                    permissionsNameList.Add(permission);
                }
            }
            if (permissionsNameList.Count > 0)
            {
                // Request code 0; the user's answers come back through OnRequestPermissionsResult.
                ActivityCompat.RequestPermissions(this, permissionsNameList.ToArray(), 0);
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Results are handed to the Permissions plugin; the activity does not act on them
            // itself.
            Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        protected override void OnStart()
        {
            base.OnStart();
            
            // OnStart runs every time the activity becomes visible, so both tasks repeat.
            // AppCenter is guarded by Configured, and the permission check re-asks for anything
            // still denied.
            _ = StartAppCenter().ContinueWith(a => { });
            _ = CheckPermissions().ContinueWith(a => { });
        }

        void CreateNotificationChannel()
        {
            // Notification channels exist only from API 26, so older versions skip this.
            if (Android.OS.Build.VERSION.SdkInt < BuildVersionCodes.O)
                return;
            var name = "AlviLin Cloud";
            var description = "AlviLin Cloud Notification Channel";
            NotificationChannel channel = new NotificationChannel(CHANNEL_ID, name, NotificationImportance.Min)
            {
                Description = description
            };
            channel.SetShowBadge(true);
            channel.EnableVibration(false);
            // An empty sound URI with null attributes, plus vibration off, makes the channel
            // silent.
            channel.SetSound(Android.Net.Uri.Empty, null);
            var notificationManager = (NotificationManager)GetSystemService(NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }

        protected override void OnPause()
        {
            base.OnPause();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        

        private async Task StartAppCenter()
        {
            await Task.Delay(100);
            if (!Microsoft.AppCenter.AppCenter.Configured)
            {
                // The app key comes from the application's manifest meta-data rather than from
                // code.
                string appCenterAppSecret = this.PackageManager.GetApplicationInfo(this.PackageName, PackageInfoFlags.MetaData).MetaData.GetString("appCenter.appSecret");

                Microsoft.AppCenter.AppCenter.Start(
                    appCenterAppSecret,
                    typeof(Microsoft.AppCenter.Analytics.Analytics),
                    typeof(Microsoft.AppCenter.Crashes.Crashes));
            }
        }
    }
}
