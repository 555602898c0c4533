using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using AlviLin.Stubs.Server;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace AlviLin.Tests
{
    /// <summary>
    /// The job list and the side menu on the phone stand-in (the start's host), after logging in as field1 and the
    /// first sync against the server stand-in on 127.0.0.1.
    /// </summary>
    [Collection(nameof(StartTests))]
    public class JobListTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), $"alvilin-list-{Guid.NewGuid():N}");
        private readonly WebApplication _server;
        private readonly AppServices _app;

        public JobListTests()
        {
            // Job 1003 comes without a description.
            var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")));
            seed["Jobs"].AsArray().OfType<JsonObject>().Single(j => (long)j["Number"] == 1003).Remove("Description");
            Directory.CreateDirectory(_folder);
            File.WriteAllText(Path.Combine(_folder, "seed.json"), seed.ToJsonString());
            _server = ServerApp.Create(new[] { "--Port", "0", "--DataFolder", Path.Combine(_folder, "server"), "--Seed", Path.Combine(_folder, "seed.json") });
            _server.StartAsync().GetAwaiter().GetResult();
            _app = new AppServices(Path.Combine(_folder, "app"), _server.Urls.First());
            _app.Host.Screen.Show();
            Assert.Contains("Button \"3 Jobs\"", WaitFor("3 Jobs", "type #5 field1", "type #6 Field1-pass", "tap Login"));
        }

        public void Dispose()
        {
            _app.Dispose();
            _server.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }

        /// <summary>The user's commands, one after the other; returns the screens after each.</summary>
        private string Do(params string[] commands)
        {
            var screens = "";
            foreach (var command in commands)
            {
                var screen = _app.Host.Touch.Do(command);
                Assert.DoesNotContain("\n! ", "\n" + screen);
                screens += screen;
            }
            return screens;
        }

        /// <summary>The commands, then waits until the screen shows the text; returns the last screen.</summary>
        private string WaitFor(string text, params string[] commands)
        {
            var screen = Do(commands);
            for (var i = 0; i < 20 && !screen.Contains(text); i++)
                screen = Do("wait 1");
            return screen;
        }

        [Fact]
        public void JobList_SearchGroupSortCollapseAndOpen()
        {
            var screen = Do("type #4 1002");
            Assert.Contains("Button \"1 Jobs out of 3\"", screen);
            Assert.DoesNotContain("Label \"1001\"", screen);
            Assert.Contains("Button \"3 Jobs\"", Do("tap Show All"));

            // Grouped by the profile's view (current status); regrouped by organisation, sorted by number descending.
            Assert.Contains("Label \"Assigned (1 Jobs)\"", Do("screen"));
            screen = Do("tap Group Jobs", "answer Organisation", "answer Ascending", "tap Sort Jobs", "answer Number", "answer Descending");
            screen = screen.Substring(screen.LastIndexOf("== JobsListPage", StringComparison.Ordinal));
            Assert.Contains("Label \"Riverton Water (3 Jobs)\"", screen);
            Assert.True(screen.IndexOf("\"1003\"", StringComparison.Ordinal) < screen.IndexOf("\"1001\"", StringComparison.Ordinal));

            Assert.DoesNotContain("Label \"1001\"", Do("tap #8"));
            Assert.Contains("Label \"1001\"", Do("tap #8"));
            Assert.StartsWith("== JobDetailMainPage", Do("tap Read meter and check seal"));
        }

        [Fact]
        public void SideMenu_OpensWhatItNames()
        {
            Do("menu");
            Assert.StartsWith("== SettingsPage", Do("tap Settings"));
            Do("menu");
            Assert.StartsWith("== LoginPage", Do("tap Login"));
            Do("menu");
            Assert.StartsWith("== JobsListPage", Do("tap Jobs"));

            // Ask Debi hands out the unassigned job 1004; Synchronise brings it into the list.
            Assert.Contains("[toast] Hey thanks!", Do("menu", "tap Ask Debi", "wait 1"));
            Assert.Contains("[toast] Synchronization has been completed.", Do("menu", "tap Synchronise"));
            var screen = WaitFor("4 Jobs");
            Assert.Contains("Label \"New connection check\"", screen);

            // The profile's second view regroups by workstream, sorted by number descending; the first one back by status.
            screen = Do("menu", "pick #3 Group By Workstream", "back");
            Assert.Contains("Label \"Meter Services (4 Jobs)\"", screen);
            Assert.True(screen.IndexOf("\"1004\"", StringComparison.Ordinal) < screen.IndexOf("\"1001\"", StringComparison.Ordinal));
            screen = Do("menu", "pick #3 Group By Status", "back");
            Assert.Contains("Label \"Assigned (2 Jobs)\"", screen);
            Assert.True(screen.IndexOf("\"1001\"", StringComparison.Ordinal) < screen.IndexOf("\"1004\"", StringComparison.Ordinal));
        }
    }
}
