// Stand-in for the phone itself (no Android type): the state the OS and the user hold, filled by the host,
// and the record of what the app asked of the OS (activities, services, broadcasts, toasts, dialogs,
// notifications, permission requests), which the host shows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;

namespace Android.StandIn
{
    /// <summary>A permission request the app made and the user has not answered yet.</summary>
    public sealed class PermissionRequest
    {
        internal PermissionRequest(Activity activity, string[] permissions, int requestCode)
        {
            Activity = activity;
            Permissions = permissions;
            RequestCode = requestCode;
        }

        public Activity Activity { get; }
        public string[] Permissions { get; }
        public int RequestCode { get; }
    }

    public static class Phone
    {
        static readonly object Gate = new object();
        static Application _app;
        static LocationManager _locationManager;
        static readonly Dictionary<string, Java.Lang.Object> Services = new Dictionary<string, Java.Lang.Object>();
        static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context)> Receivers = new List<(BroadcastReceiver, IntentFilter, Context)>();
        static readonly List<Service> RunningServices = new List<Service>();
        static int _startId;

        // ---- what the host sets up (the installed app, its manifest and the phone's state) ----

        public static string PackageName { get; set; } = "alvilin.device.droid";
        public static string VersionName { get; set; } = "1.0";
        public static long VersionCode { get; set; } = 1;
        public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.P;
        public static string Model { get; set; } = "Stand-in Phone";
        public static string Manufacturer { get; set; } = "AlviLin";
        public static int Uid { get; set; } = 10100;

        /// <summary>The manifest's application meta-data.</summary>
        public static Bundle MetaData { get; } = new Bundle();

        /// <summary>Authorities of the manifest's FileProviders.</summary>
        public static HashSet<string> FileProviderAuthorities { get; } = new HashSet<string>();

        /// <summary>Permissions the user has granted; by default those the app asks for.</summary>
        public static HashSet<string> GrantedPermissions { get; } = new HashSet<string>
        {
            Manifest.Permission.Camera, Manifest.Permission.AccessFineLocation,
            Manifest.Permission.AccessCoarseLocation, Manifest.Permission.WriteExternalStorage
        };

        /// <summary>Folder standing for the shared external storage (/sdcard).</summary>
        public static string ExternalStorageDirectory { get; set; } = Path.Combine(Path.GetTempPath(), "alvilin-sdcard");

        /// <summary>Battery charge in percent, and whether the phone is on its charger.</summary>
        public static int BatteryLevel { get; set; } = 100;
        public static bool Charging { get; set; } = true;

        public static bool Online { get; set; } = true;
        public static Android.Net.ConnectivityType NetworkType { get; set; } = Android.Net.ConnectivityType.Wifi;

        /// <summary>Layout resource id to the layout XML file.</summary>
        public static Dictionary<int, string> Layouts { get; } = new Dictionary<int, string>();
        /// <summary>Drawable resource id to the image file.</summary>
        public static Dictionary<int, string> Drawables { get; } = new Dictionary<int, string>();
        /// <summary>View id name (as in "@+id/name") to its id.</summary>
        public static Dictionary<string, int> Ids { get; } = new Dictionary<string, int>();

        /// <summary>
        /// Fills the resource registry from the app's Resource class (nested Layout, Drawable, Id) and its
        /// Resources folder (layout/NAME.xml, drawable*/NAME.*).
        /// </summary>
        public static void RegisterResources(Type resourceClass, string resourcesDirectory)
        {
            foreach (var nested in resourceClass.GetNestedTypes())
            {
                foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                {
                    var id = (int)field.GetValue(null);
                    switch (nested.Name)
                    {
                        case "Id":
                            Ids[field.Name] = id;
                            break;
                        case "Layout":
                            var layout = Path.Combine(resourcesDirectory, "layout", field.Name + ".xml");
                            if (File.Exists(layout))
                                Layouts[id] = layout;
                            break;
                        case "Drawable":
                            var image = Directory.Exists(resourcesDirectory)
                                ? Directory.GetDirectories(resourcesDirectory, "drawable*")
                                    .SelectMany(d => Directory.GetFiles(d, field.Name + ".*")).FirstOrDefault()
                                : null;
                            if (image != null)
                                Drawables[id] = image;
                            break;
                    }
                }
            }
        }

        // ---- what the app did, for the host to show ----

        /// <summary>Raised for every recorded happening: kind ("activity", "service", "broadcast", "toast",
        /// "dialog", "notification", "permissions", "crash") and the item.</summary>
        public static event Action<string, object> Happened;

        public static List<Intent> StartedActivities { get; } = new List<Intent>();
        public static List<Intent> ServiceIntents { get; } = new List<Intent>();
        public static List<Intent> Broadcasts { get; } = new List<Intent>();
        public static List<Android.Widget.Toast> Toasts { get; } = new List<Android.Widget.Toast>();
        /// <summary>Dialogs on screen now.</summary>
        public static List<Dialog> Dialogs { get; } = new List<Dialog>();
        public static Dictionary<string, NotificationChannel> Channels { get; } = new Dictionary<string, NotificationChannel>();
        public static Dictionary<int, Notification> Notifications { get; } = new Dictionary<int, Notification>();
        public static List<PermissionRequest> PermissionRequests { get; } = new List<PermissionRequest>();
        /// <summary>Failures Android would have ended the app for.</summary>
        public static List<System.Exception> Crashes { get; } = new List<System.Exception>();

        public static Activity CurrentActivity { get; private set; }
        public static event Action<Activity> ActivityResumed;

        public static IReadOnlyList<Service> Running
        {
            get { lock (Gate) return RunningServices.ToList(); }
        }

        internal static void Record<T>(List<T> list, string kind, T item)
        {
            lock (Gate)
                list.Add(item);
            Raise(kind, item);
        }

        internal static void Raise(string kind, object item) => Happened?.Invoke(kind, item);

        internal static void Remove<T>(List<T> list, T item)
        {
            lock (Gate)
                list.Remove(item);
        }

        internal static void Crash(System.Exception e) => Record(Crashes, "crash", e);

        // ---- what the user does ----

        /// <summary>A new fix from a provider ("gps" or "network").</summary>
        public static void SetLocation(double latitude, double longitude, float accuracy = 5, string provider = LocationManager.GpsProvider)
        {
            var location = new Location(provider)
            {
                Latitude = latitude,
                Longitude = longitude,
                Accuracy = accuracy,
                Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
            };
            LocationManager.Receive(location);
        }

        /// <summary>Switches a location provider on or off (as in the phone's settings).</summary>
        public static void SetProviderEnabled(string provider, bool enabled) => LocationManager.SetEnabled(provider, enabled);

        /// <summary>The image file the camera sees from now on; null for darkness.</summary>
        public static string CameraImage { get; private set; }
        public static int CameraImageVersion { get; private set; }
        public static event Action CameraImageChanged;

        public static void SetCameraImage(string path)
        {
            lock (Gate)
            {
                CameraImage = path;
                CameraImageVersion++;
            }
            CameraImageChanged?.Invoke();
        }

        /// <summary>The user answers the oldest open permission request.</summary>
        public static void AnswerPermissions(bool grant)
        {
            PermissionRequest request;
            lock (Gate)
            {
                request = PermissionRequests.FirstOrDefault();
                if (request == null)
                    return;
                PermissionRequests.RemoveAt(0);
            }
            if (grant)
                foreach (var p in request.Permissions)
                    GrantedPermissions.Add(p);
            var results = request.Permissions.Select(p => GrantedPermissions.Contains(p) ? Permission.Granted : Permission.Denied).ToArray();
            Looper.PostToMain(() => request.Activity.OnRequestPermissionsResult(request.RequestCode, request.Permissions, results));
        }

        // ---- the OS side ----

        internal static Application App
        {
            get
            {
                lock (Gate)
                    return _app ??= new Application();
            }
        }

        internal static LocationManager LocationManager
        {
            get
            {
                lock (Gate)
                    return _locationManager ??= new LocationManager();
            }
        }

        internal static Java.Lang.Object GetSystemService(string name, Context context)
        {
            if (name == Context.LayoutInflaterService)
                return new Android.Views.LayoutInflater(context);
            if (name == Context.LocationService)
                return LocationManager;
            lock (Gate)
            {
                if (!Services.TryGetValue(name, out var service))
                {
                    service = name switch
                    {
                        Context.NotificationService => new NotificationManager(),
                        Context.ConnectivityService => new Android.Net.ConnectivityManager(),
                        Context.BatteryService => new BatteryManager(),
                        _ => null
                    };
                    if (service != null)
                        Services[name] = service;
                }
                return service;
            }
        }

        internal static void Resumed(Activity activity)
        {
            CurrentActivity = activity;
            ActivityResumed?.Invoke(activity);
        }

        internal static void Finished(Activity activity)
        {
            if (CurrentActivity == activity)
                CurrentActivity = null;
        }

        internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode) =>
            Record(PermissionRequests, "permissions", new PermissionRequest(activity, permissions, requestCode));

        internal static void StartActivity(Context context, Intent intent)
        {
            if (!(context is Activity) && (intent.Flags & ActivityFlags.NewTask) == 0)
                throw new Android.Util.AndroidRuntimeException("Calling startActivity() from outside of an Activity context requires the FLAG_ACTIVITY_NEW_TASK flag.");
            // The intent is only recorded and raised to the host; no activity is created or
            // started, unlike Android, which launches the activity the intent resolves to.
            Record(StartedActivities, "activity", intent);
        }

        internal static ComponentName StartService(Context context, Intent intent, bool foreground)
        {
            var type = intent.Component?.Type;
            Record(ServiceIntents, "service", intent);
            // An intent with no component type, or one naming a type that is not a Service, is
            // recorded and gives null; Android throws IllegalArgumentException for an implicit
            // service intent when the app targets API 21 or later.
            if (type == null || !typeof(Service).IsAssignableFrom(type))
                return null;

            // As on Android the service is created and started later, on the main thread; a failure
            // there would end the app.
            Looper.PostToMain(() =>
            {
                try
                {
                    Service service;
                    lock (Gate)
                        service = RunningServices.FirstOrDefault(s => s.GetType() == type);
                    if (service == null)
                    {
                        service = (Service)Activator.CreateInstance(type);
                        lock (Gate)
                            RunningServices.Add(service);
                        service.OnCreate();
                    }
                    service.OnStartCommand(intent, 0, System.Threading.Interlocked.Increment(ref _startId));
                    if (foreground)
                        ExpectForeground(service);
                }
                catch (System.Exception e)
                {
                    Crash(e is System.Reflection.TargetInvocationException t && t.InnerException != null ? t.InnerException : e);
                }
            });
            return intent.Component;
        }

        static void ExpectForeground(Service service)
        {
            // A service started with StartForegroundService must call StartForeground within 5 s.
            System.Threading.Tasks.Task.Delay(5000).ContinueWith(_ =>
            {
                if (!service.IsForeground && IsRunning(service))
                {
                    Crash(new Android.App.RemoteServiceException("Context.startForegroundService() did not then call Service.startForeground(): " + service.GetType().FullName));
                    Stopped(service);
                }
            });
        }

        internal static bool IsRunning(Service service)
        {
            lock (Gate)
                return RunningServices.Contains(service);
        }

        internal static bool StopService(Type type)
        {
            Service service;
            lock (Gate)
                service = RunningServices.FirstOrDefault(s => s.GetType() == type);
            if (service == null)
                return false;
            Stopped(service);
            return true;
        }

        internal static void Stopped(Service service)
        {
            lock (Gate)
            {
                if (!RunningServices.Remove(service))
                    return;
            }
            Looper.PostToMain(service.OnDestroy);
        }

        internal static void Register(BroadcastReceiver receiver, IntentFilter filter, Context context)
        {
            lock (Gate)
                Receivers.Add((receiver, filter, context));
        }

        internal static void Unregister(BroadcastReceiver receiver)
        {
            lock (Gate)
                Receivers.RemoveAll(r => r.Receiver == receiver);
        }

        internal static void SendBroadcast(Intent intent)
        {
            Record(Broadcasts, "broadcast", intent);
            List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context)> matching;
            lock (Gate)
                matching = Receivers.Where(r => r.Filter.Matches(intent.Action)).ToList();
            foreach (var r in matching)
                Looper.PostToMain(() => r.Receiver.OnReceive(r.Context, intent));
        }
    }
}
