using System;
using System.IO;
using System.Linq;
using System.Threading;
using AlviLin.AndroidHost;
using AlviLin.Device.Foundation;
using AlviLin.Stubs.Server;
using Microsoft.AspNetCore.Builder;
using Prism;
using Xunit;

namespace AlviLin.Tests
{
    /// <summary>
    /// Settings, map, Ask Debi, background work and the pages the menu does not list, each from the start:
    /// the host starts MainActivity on the phone stand-in, the server stand-in runs in-process behind the phone's proxy.
    /// </summary>
    [Collection(nameof(StartTests))]
    public class OtherJobsTests
    {
        [Fact]
        public void SettingsAreKeptAcrossARestart()
        {
            using (var run = new AppRun())
            {
                run.Login("field1", "Field1-pass");
                run.Do("menu", "tap Settings", "type #11 15", "tap Camera Options");
                run.Do("pick #22 High", "pick #24 Low", "toggle #26");

                run.Restart();
                var screen = run.Do("menu", "tap Settings", "tap Camera Options");

                Assert.Contains("Entry placeholder=\"Set Sync Interval\" text=\"15\"", screen);
                Assert.Contains("#22 Picker title=\"\" selected=\"High\"", screen);
                Assert.Contains("#24 Picker title=\"\" selected=\"Low\"", screen);
                Assert.Contains("#26 Switch on", screen);
            }
        }

        /// <summary>The start with its own data folder, settings and server; the user's commands through the host.</summary>
        private sealed class AppRun : IDisposable
        {
            private readonly string _folder = Path.Combine(Path.GetTempPath(), "alvilin-jobs-" + Guid.NewGuid().ToString("N"));
            private readonly string _home = Environment.GetEnvironmentVariable("HOME");
            private readonly string _directory = Environment.CurrentDirectory;
            private readonly SynchronizationContext _context = SynchronizationContext.Current;

            public AppRun(string settings = "")
            {
                Data = Path.Combine(_folder, "app-data");
                Directory.CreateDirectory(Data);
                File.WriteAllText(Path.Combine(Data, "Settings.json"),
                    "{ \"Portal\": \"demo\", \"ApiProtocol\": \"http\", \"AzureImageStore\": \"UseDevelopmentStorage=true\"" + settings + " }");
                Server = ServerApp.Create(new[] { "--Port", "0", "--DataFolder", Path.Combine(_folder, "server-data") });
                Server.StartAsync().GetAwaiter().GetResult();
                Environment.SetEnvironmentVariable("http_proxy", Server.Urls.First());
                Host = AndroidHost.Program.Start(Data);
            }

            public string Data { get; }
            public WebApplication Server { get; }
            public Host Host { get; private set; }

            public T Resolve<T>() => (T)((PrismApplicationBase)Host.App).Container.Resolve(typeof(T));

            /// <summary>Carries out the commands; returns the screen after the last.</summary>
            public string Do(params string[] commands)
            {
                var screen = "";
                foreach (var command in commands)
                    screen = Host.Touch.Do(command);
                return screen;
            }

            public string Login(string user, string password) =>
                Do("type #5 " + user, "type #6 " + password, "tap Login", "wait 2");

            /// <summary>The user leaves the app and starts it again.</summary>
            public void Restart()
            {
                Host.Stop();
                Host = AndroidHost.Program.Start(Data);
            }

            public void Dispose()
            {
                Host.Stop();
                Environment.SetEnvironmentVariable("http_proxy", null);
                Environment.SetEnvironmentVariable("HOME", _home);
                Environment.CurrentDirectory = _directory;
                SynchronizationContext.SetSynchronizationContext(_context);
                Server.StopAsync().GetAwaiter().GetResult();
            }
        }
    }
}
