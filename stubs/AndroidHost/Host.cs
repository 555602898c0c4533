// The start's Android (no Android type): installs the app on the phone stand-in (its manifest, resources,
// assets and data folder), runs the main looper on the calling thread, creates the launcher activity and
// drives its lifecycle, and plays the Xamarin.Forms platform's part for what is on screen: pages appear and
// disappear, elements get their renderers, alerts and action sheets open as dialogs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Application = Xamarin.Forms.Application;
using Environment = System.Environment;

namespace AlviLin.AndroidHost
{
    public sealed class Host
    {
        /// <summary>Environment variable the start sets to the app's data folder.</summary>
        public const string DataFolderVariable = "APP_DATA_DIR";

        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        readonly HashSet<Page> _shown = new HashSet<Page>();
        readonly HashSet<VisualElement> _rendered = new HashSet<VisualElement>();

        /// <param name="dataFolder">The app's data folder (default: APP_DATA_DIR, else ./.run/app-data).</param>
        /// <param name="appFolder">The installed package: Properties/AndroidManifest.xml, Resources, assets (default: beside the program, where 004's build puts them).</param>
        public Host(string dataFolder = null, string appFolder = null)
        {
            DataFolder = Path.GetFullPath(dataFolder ?? Environment.GetEnvironmentVariable(DataFolderVariable) ?? Path.Combine(".run", "app-data"));
            AppFolder = Path.GetFullPath(appFolder ?? AppContext.BaseDirectory);
            Screen = new Screen(this);
            Touch = new Touch(this);
        }

        public string DataFolder { get; }
        public string AppFolder { get; }
        public Screen Screen { get; }
        public Touch Touch { get; }
        public Activity Activity { get; private set; }

        public Application App => (Activity as FormsAppCompatActivity)?.FormsApplication;

        /// <summary>
        /// Sets up the phone for the app: the data folder (the app's files folder, external storage), the
        /// manifest's package name, versions, meta-data and file providers, the app's resources, the main
        /// looper on this thread, and the Forms platform's alerts and action sheets.
        /// </summary>
        public void Install(Type resourceClass)
        {
            Directory.CreateDirectory(DataFolder);
            Environment.SetEnvironmentVariable(DataFolderVariable, DataFolder);
            // The app's private files folder (Environment.SpecialFolder.Personal: $HOME/Documents on this system).
            Environment.SetEnvironmentVariable("HOME", DataFolder);
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify));
            Phone.ExternalStorageDirectory = Path.Combine(DataFolder, "sdcard");
            Directory.CreateDirectory(Phone.ExternalStorageDirectory);

            // The phone's proxy setting (http_proxy, given by the start): the app's requests go through it,
            // this machine's own addresses go direct.
            var proxy = Environment.GetEnvironmentVariable("http_proxy");
            if (!string.IsNullOrEmpty(proxy))
                HttpClient.DefaultProxy = new WebProxy(proxy, true);

            ReadManifest(Path.Combine(AppFolder, "Properties", "AndroidManifest.xml"));
            Phone.RegisterResources(resourceClass, Path.Combine(AppFolder, "Resources"));

            // The app reads its assets ("assets/...") relative to the package.
            Directory.SetCurrentDirectory(AppFolder);

            Looper.PrepareMainLooper();

            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => Activity.RunOnUiThread(() => ShowAlert(args)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => Activity.RunOnUiThread(() => ShowActionSheet(args)));
        }

        /// <summary>Starts the activity as the launcher does: create, start, resume; then lets it settle.</summary>
        public void Launch(Activity activity)
        {
            Activity = activity;
            activity.Intent = new Intent("android.intent.action.MAIN");
            activity.PerformCreate(null);
            activity.PerformStart();
            activity.PerformResume();
            Settle();
        }

        /// <summary>The user leaves the app: pause, stop, destroy; the services stop with the process.</summary>
        public void Stop()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            if (Activity == null || Activity.IsDestroyed)
                return;
            Activity.PerformPause();
            Activity.PerformStop();
            Activity.PerformDestroy();
            Looper.MainLooper?.RunPending();
        }

        /// <summary>Runs the main thread's work until it has been quiet for a moment (at most the given time),
        /// bringing the screen up to date in between.</summary>
        public void Settle(double maxSeconds = 10)
        {
            var end = DateTime.UtcNow.AddSeconds(maxSeconds);
            var quietSince = DateTime.UtcNow;
            while (DateTime.UtcNow < end)
            {
                var ran = Looper.MainLooper.RunPending() + Refresh();
                if (ran > 0)
                    quietSince = DateTime.UtcNow;
                else if (DateTime.UtcNow - quietSince > TimeSpan.FromMilliseconds(300))
                    break;
                Thread.Sleep(20);
            }
        }

        /// <summary>Lets the app and its background work run for the given time.</summary>
        public void Wait(double seconds)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < end)
            {
                Looper.MainLooper.RunFor(TimeSpan.FromMilliseconds(Math.Min(200, Math.Max(1, (end - DateTime.UtcNow).TotalMilliseconds))));
                Refresh();
            }
            Settle(2);
        }

        /// <summary>
        /// The platform's part for the pages on screen now: pages that came on screen appear (and are
        /// laid out on the phone's screen), those gone disappear; every element shown is platform-enabled
        /// and gets the renderer registered for it. Returns how many changes it made.
        /// </summary>
        internal int Refresh()
        {
            var changes = 0;
            var pages = Screen.ShownPages();
            try
            {
                foreach (var gone in _shown.Where(p => !pages.Contains(p)).ToList())
                {
                    _shown.Remove(gone);
                    changes++;
                    gone.SendDisappearing();
                }
                foreach (var page in pages.Where(p => !_shown.Contains(p)))
                {
                    _shown.Add(page);
                    changes++;
                    page.IsPlatformEnabled = true;
                    page.SendAppearing();
                }
                // The page fills the phone's screen.
                var root = pages.FirstOrDefault();
                var size = Xamarin.Forms.Device.Info.ScaledScreenSize;
                if (root != null && root.Bounds.Width <= 0)
                    root.Layout(new Rectangle(0, 0, size.Width, size.Height));
                else if (root != null && changes > 0)
                    root.ForceLayout();
            }
            catch (Exception e)
            {
                Screen.Fail(e);
            }
            foreach (var element in Screen.ShownElements())
            {
                if (!element.IsPlatformEnabled)
                {
                    element.IsPlatformEnabled = true;
                    changes++;
                }
                if (_rendered.Add(element) && Activity != null)
                {
                    try
                    {
                        var renderer = Platform.CreateRendererWithContext(element, Activity);
                        if (renderer != null)
                        {
                            var width = element.Width > 0 ? (int)element.Width : 400;
                            var height = element.Height > 0 ? (int)element.Height : 700;
                            renderer.View.Layout(0, 0, width, height);
                            changes++;
                        }
                    }
                    catch (Exception e)
                    {
                        Screen.Fail(e);
                    }
                }
            }
            return changes;
        }

        void ReadManifest(string path)
        {
            if (!File.Exists(path))
                return;
            var manifest = XDocument.Load(path).Root;
            var package = (string)manifest.Attribute("package");
            if (!string.IsNullOrEmpty(package))
                Phone.PackageName = package;
            if (long.TryParse((string)manifest.Attribute(AndroidNs + "versionCode"), out var code))
                Phone.VersionCode = code;
            Phone.VersionName = (string)manifest.Attribute(AndroidNs + "versionName") ?? Phone.VersionName;
            var application = manifest.Element("application");
            if (application == null)
                return;
            foreach (var meta in application.Elements("meta-data"))
                Phone.MetaData.PutString((string)meta.Attribute(AndroidNs + "name"), (string)meta.Attribute(AndroidNs + "value"));
            foreach (var provider in application.Elements("provider"))
            {
                var authorities = ((string)provider.Attribute(AndroidNs + "authorities") ?? "").Replace("${applicationId}", Phone.PackageName);
                foreach (var authority in authorities.Split(';', StringSplitOptions.RemoveEmptyEntries))
                    Phone.FileProviderAuthorities.Add(authority);
            }
        }

        // ---- the Forms platform's popups: alerts and action sheets as the phone's dialogs ----

        void ShowAlert(AlertArguments args)
        {
            var dialog = new AlertDialog(Activity);
            dialog.SetTitle(args.Title);
            dialog.SetMessage(args.Message);
            if (args.Accept != null)
                dialog.SetButton((int)DialogButtonType.Positive, args.Accept, (s, e) => args.Result.TrySetResult(true));
            dialog.SetButton((int)DialogButtonType.Negative, args.Cancel, (s, e) => args.Result.TrySetResult(false));
            dialog.DismissEvent += (s, e) => args.Result.TrySetResult(false);
            dialog.Show();
        }

        void ShowActionSheet(ActionSheetArguments args)
        {
            var dialog = new AlertDialog(Activity);
            dialog.SetTitle(args.Title);
            var items = (args.Buttons ?? Enumerable.Empty<string>()).ToArray();
            for (var i = 0; i < items.Length; i++)
            {
                var item = items[i];
                dialog.SetButton(i, item, (s, e) => args.Result.TrySetResult(item));
            }
            if (args.Cancel != null)
                dialog.SetButton((int)DialogButtonType.Positive, args.Cancel, (s, e) => args.Result.TrySetResult(args.Cancel));
            if (args.Destruction != null)
                dialog.SetButton((int)DialogButtonType.Negative, args.Destruction, (s, e) => args.Result.TrySetResult(args.Destruction));
            dialog.DismissEvent += (s, e) => args.Result.TrySetResult(null);
            dialog.Show();
        }
    }
}
