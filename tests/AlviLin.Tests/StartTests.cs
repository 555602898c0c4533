/*
 * Starts the stub server and the Android host in-process and checks that the host's first screen
 * is an empty login form. The host reaches the stub through the http_proxy variable. The
 * process-wide state the test touches (HOME, current directory, synchronization context, proxy) is
 * saved first and put back afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using AlviLin.Stubs.Server;
using Xunit;

namespace AlviLin.Tests
{
    // The host sets up the phone for the whole process (main looper, data folder, proxy), so nothing runs beside it.
    [CollectionDefinition(nameof(StartTests), DisableParallelization = true)]
    public class StartTestsCollection { }

    [Collection(nameof(StartTests))]
    public class StartTests
    {
        [Fact]
        public void TheStartShowsTheLoginPage()
        {
            // Each run gets its own temp folder, so settings and server data from other runs are
            // not picked up.
            var folder = Path.Combine(Path.GetTempPath(), "alvilin-start-" + Guid.NewGuid().ToString("N"));
            var data = Path.Combine(folder, "app-data");
            Directory.CreateDirectory(data);
            // The settings the start writes before the first start.
            File.WriteAllText(Path.Combine(data, "Settings.json"),
                "{ \"Portal\": \"demo\", \"ApiProtocol\": \"http\", \"AzureImageStore\": \"UseDevelopmentStorage=true\" }");
            // The server's address is not fixed here; it is read back from Urls after the server
            // starts.
            var server = ServerApp.Create(new[] { "--Port", "0", "--DataFolder", Path.Combine(folder, "server-data") });
            server.StartAsync().GetAwaiter().GetResult();
            // Saved before the host starts so the finally block can restore them for later tests
            // in the process.
            var home = Environment.GetEnvironmentVariable("HOME");
            var directory = Environment.CurrentDirectory;
            var context = SynchronizationContext.Current;
            try
            {
                Environment.SetEnvironmentVariable("http_proxy", server.Urls.First());
                var host = AlviLin.AndroidHost.Program.Start(data);

                var screen = host.Screen.Show();

                Assert.StartsWith("== LoginPage \"Login\"", screen);
                Assert.Contains("Entry placeholder=\"User Name\" text=\"\"", screen);
                Assert.Contains("Entry placeholder=\"Password\" text=\"\"", screen);
                Assert.Contains("Button \"Login\"", screen);
                host.Stop();
            }
            finally
            {
                Environment.SetEnvironmentVariable("http_proxy", null);
                Environment.SetEnvironmentVariable("HOME", home);
                Environment.CurrentDirectory = directory;
                SynchronizationContext.SetSynchronizationContext(context);
                server.StopAsync().GetAwaiter().GetResult();
            }
        }
    }
}
