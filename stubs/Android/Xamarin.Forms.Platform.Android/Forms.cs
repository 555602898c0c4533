// Stand-in for Xamarin.Forms' Android platform start-up (Forms.Init) and ExportRenderer: installs the platform
// services Xamarin.Forms needs so that Forms runs on plain .NET inside the phone stand-in, and registers the
// exported renderers.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.DatePicker), typeof(DatePickerRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.TimePicker), typeof(TimePickerRenderer))]

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            // The idiom is always a phone here, while the library chooses it from the device's
            // configuration and makes a tablet of a smallest width of 600 dp or more.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            IsInitialized = true;
        }

        /// <summary>A phone screen of 1080 x 1920 pixels at 420 dpi.</summary>
        sealed class AndroidDeviceInfo : DeviceInfo
        {
            const double Density = 2.625;

            /// <summary>
            /// These sizes are fixed, while the library reads the screen size and density from the
            /// display's metrics.
            /// </summary>
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(1080 / Density, 1920 / Density);
            public override double ScalingFactor => Density;
        }

        sealed class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources()
            {
                var resources = new ResourceDictionary();
                resources[Device.Styles.TitleStyleKey] = TextStyle(24);
                resources[Device.Styles.SubtitleStyleKey] = TextStyle(16);
                resources[Device.Styles.BodyStyleKey] = TextStyle(16);
                resources[Device.Styles.CaptionStyleKey] = TextStyle(12);
                resources[Device.Styles.ListItemTextStyleKey] = TextStyle(16);
                resources[Device.Styles.ListItemDetailTextStyleKey] = TextStyle(14);
                return resources;
            }

            static Style TextStyle(double size) =>
                new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = size } } };
        }

        sealed class AndroidPlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => Looper.MainLooper != null && !Looper.MainLooper.IsCurrentThread;

            public string RuntimePlatform => Device.Android;

            /// <summary>
            /// The theme is always Light here, while the library follows the system's night mode.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => Looper.PostToMain(action);

            public Ticker CreateTicker() => new TimerTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                    return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }

            /// <summary>Android's text sizes in scaled pixels.</summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
            {
                NamedSize.Micro => 10,
                NamedSize.Small => 14,
                NamedSize.Medium => 17,
                NamedSize.Large => 22,
                NamedSize.Body => 16,
                NamedSize.Caption => 12,
                NamedSize.Title => 24,
                NamedSize.Subtitle => 16,
                _ => 14
            };

            public Color GetNamedColor(string name) => Color.Default;

            /// <summary>Files and this machine's own addresses only: the phone reaches nothing else.</summary>
            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                if (uri.IsFile)
                    return File.OpenRead(uri.LocalPath);
                if (!uri.IsLoopback)
                    return null;
                using (var client = new HttpClient())
                {
                    var response = await client.GetAsync(uri, cancellationToken).ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                        return null;
                    var copy = new MemoryStream(await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false));
                    return copy;
                }
            }

            /// <summary>
            /// The store is a folder under the Personal folder here, while the library wraps .NET's
            /// isolated storage store for the application.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() =>
                new IsolatedStorage(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), ".isolated-storage"));

            public void OpenUriAction(Uri uri)
            {
                var intent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(uri.ToString()));
                intent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask);
                global::Android.App.Application.Context.StartActivity(intent);
            }

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => Looper.PostToMain(() =>
                {
                    if (!callback())
                        timer.Dispose();
                }), null, interval, interval);
            }

            public void QuitApplication() => global::Android.StandIn.Phone.CurrentActivity?.Finish();

            /// <summary>A view's natural size: its text at about 8 units a character, one line high.</summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                // The library measures the element's native Android view, while this stub only
                // estimates from a Text property. A view without text has a width of 8 * 0 + 16 =
                // 16 and a height of 20 * 1 + 20 = 40, each limited by its constraint.
                var text = view.GetType().GetProperty("Text")?.GetValue(view) as string ?? "";
                var width = Math.Min(double.IsPositiveInfinity(widthConstraint) ? double.MaxValue : widthConstraint, 8 * text.Length + 16);
                var lines = Math.Max(1, Math.Ceiling(8.0 * text.Length / Math.Max(1, width)));
                var height = Math.Min(double.IsPositiveInfinity(heightConstraint) ? double.MaxValue : heightConstraint, 20 * lines + 20);
                return new SizeRequest(new Size(width, height), new Size(Math.Min(width, 40), 40));
            }
        }

        sealed class TimerTicker : Ticker
        {
            Timer _timer;

            protected override void EnableTimer() =>
                _timer = new Timer(_ => Looper.PostToMain(() => SendSignals()), null, 16, 16);

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        sealed class IsolatedStorage : IIsolatedStorageFile
        {
            readonly string _root;

            public IsolatedStorage(string root)
            {
                _root = root;
                Directory.CreateDirectory(root);
            }

            string Full(string path) => Path.Combine(_root, path);

            public Task CreateDirectoryAsync(string path)
            {
                Directory.CreateDirectory(Full(path));
                return Task.CompletedTask;
            }

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
                Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
                Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }
}
