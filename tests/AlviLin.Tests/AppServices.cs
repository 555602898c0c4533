using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using AlviLin.AndroidHost;
using Looper = Android.OS.Looper;
using Prism;
using Prism.Ioc;

namespace AlviLin.Tests
{
    /// <summary>
    /// The app as the start runs it on the phone stand-in (MainActivity, App with DroidInitializer), with the
    /// settings the start writes before the first start and the phone's proxy set to the server. Its services
    /// come from the App's container; work runs on the phone's main thread (this thread), as the app's does.
    /// </summary>
    internal sealed class AppServices : IDisposable
    {
        private readonly Host _host;
        private readonly string _home = Environment.GetEnvironmentVariable("HOME");
        private readonly string _directory = Environment.CurrentDirectory;
        private readonly SynchronizationContext _context = SynchronizationContext.Current;

        public AppServices(string dataFolder, string serverUrl)
        {
            Directory.CreateDirectory(dataFolder);
            var settings = Path.Combine(dataFolder, "Settings.json");
            if (!File.Exists(settings))
                File.WriteAllText(settings, "{ \"Portal\": \"demo\", \"ApiProtocol\": \"http\" }");
            Environment.SetEnvironmentVariable("http_proxy", serverUrl);
            _host = Program.Start(dataFolder);
        }

        /// <summary>The phone's screen and touch, for the user's part.</summary>
        public Host Host => _host;

        public T Resolve<T>() => (T)((PrismApplicationBase)_host.App).Container.Resolve(typeof(T));

        /// <summary>Runs the work on the main thread, pumping it until the work is done.</summary>
        public void Run(Func<Task> work)
        {
            var task = work();
            var end = DateTime.UtcNow.AddMinutes(2);
            while (!task.IsCompleted && DateTime.UtcNow < end)
            {
                if (Looper.MainLooper.RunPending() == 0)
                    Thread.Sleep(5);
            }
            task.GetAwaiter().GetResult();
        }

        public void Dispose()
        {
            _host.Stop();
            Environment.SetEnvironmentVariable("http_proxy", null);
            Environment.SetEnvironmentVariable("HOME", _home);
            Environment.CurrentDirectory = _directory;
            SynchronizationContext.SetSynchronizationContext(_context);
        }
    }
}
