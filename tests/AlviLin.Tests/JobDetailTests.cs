using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using AlviLin.DataDomain.Common.Models.Enums;
using AlviLin.DataDomain.Common.Models.JobModels;
using AlviLin.Device.Services;
using AlviLin.Stubs.Server;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace AlviLin.Tests
{
    /// <summary>
    /// A job and its tasks as the user works them on the phone stand-in (the start's host), after logging in
    /// as field1 and the first sync against the server stand-in on 127.0.0.1.
    /// </summary>
    [Collection(nameof(StartTests))]
    public class JobDetailTests : IDisposable
    {
        private const string Job1001 = "38b6f158-3ea9-588d-9042-8a39385a9b9b";
        private readonly string _folder = Path.Combine(Path.GetTempPath(), $"alvilin-job-{Guid.NewGuid():N}");
        private readonly WebApplication _server;
        private readonly AppServices _app;

        public JobDetailTests()
        {
            _server = ServerApp.Create(new[] { "--Port", "0", "--DataFolder", Path.Combine(_folder, "server") });
            _server.StartAsync().GetAwaiter().GetResult();
            _app = new AppServices(Path.Combine(_folder, "app"), _server.Urls.First());
            _app.Host.Screen.Show();
            // Logged in, the first sync brings the user's jobs into the list.
            var screen = Do("type #5 field1", "type #6 Field1-pass", "tap Login");
            for (var i = 0; i < 20 && !screen.Contains("Read meter and check seal"); i++)
                screen = _app.Host.Touch.Do("wait 1");
            Assert.Contains("Label \"Read meter and check seal\"", screen);
            Do("tap Read meter and check seal", "wait 2");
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

        [Fact]
        public void OpenJob_DetailsWithMapAndCallIntents()
        {
            var screen = Do("tap Details", "wait 2");
            Assert.Contains("Label \"Riverton Water\"", screen);
            Assert.Contains("Label \"12 River Street, Riverton, NSW, Australia 2999\"", screen);

            Assert.Contains("dat=geo:-33.865,151.2094", Do("tap 12 River Street, Riverton(Site)", "answer Yes"));
            Assert.Contains("dat=tel:0400007007", Do("tap RITA RIVERS", "answer Mobile"));

            Assert.StartsWith("== JobsListPage", Do("tap Close"));
        }

        [Fact]
        public void CompleteTask_ValidationStopsThenRuleHidesAndTaskCompletes()
        {
            Do("tap Meter Reading", "wait 2");
            var screen = Do("tap Complete");
            Assert.Contains("\"Validation Errors\" \"- SERIAL : The meter serial is required", screen);
            Assert.Contains("- READING : The reading is required", screen);

            // A reading not below the previous one (2001): the rule hides the new serial.
            Do("answer OK");
            Assert.DoesNotContain("New meter serial", Do("type #14 2100"));

            Assert.Contains("[toast] Task has been completed.", Do("type #11 AB123456", "tap Complete", "wait 2"));
            var db = _app.Resolve<IDeviceDbContextService>().DbContext;
            var task = db.JobItems.AsNoTracking().OfType<JobTask>().Single(t => t.JobId == Guid.Parse(Job1001) && t.TaskKey == "READ");
            Assert.Equal(TaskState.TaskCompleted, task.State);
            Assert.Equal("2100", db.JobTaskItems.AsNoTracking().Single(i => i.JobItemId == task.Id && i.TaskItemKey == "READING").Value);
        }

        [Fact]
        public void SyncAfterCompletingTask_ItemsHistoryAndLogsReachServer()
        {
            Do("tap Arrival", "wait 2", "pick #34 In Progress", "tap Complete", "wait 2", "tap Close", "wait 2",
                "menu", "tap Synchronise", "wait 10");

            using var store = JsonDocument.Parse(File.ReadAllText(Path.Combine(_folder, "server", "store.json")));
            var root = store.RootElement;
            Assert.Contains(root.GetProperty("JobTaskItems").EnumerateArray(), i =>
                i.GetProperty("TaskItemKey").GetString() == "STATUS" && i.GetProperty("Value").GetString() == "2"
                && i.GetProperty("ModifiedBy").GetString() != "system");
            Assert.Contains(root.GetProperty("JobHistoryEvents").EnumerateArray(), e =>
                e.GetProperty("JobId").GetString() == Job1001 && e.GetProperty("Data").GetString() == "In Progress");
            Assert.NotEmpty(root.GetProperty("ActivityLogs").EnumerateArray());
        }
    }
}
