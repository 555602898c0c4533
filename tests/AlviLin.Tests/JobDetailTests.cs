using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using AlviLin.DataDomain.Common.Models.Enums;
using AlviLin.DataDomain.Common.Models.JobModels;
using AlviLin.Device.Foundation;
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
        private readonly CultureInfo _culture = CultureInfo.CurrentCulture;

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
            CultureInfo.CurrentCulture = _culture;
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

        /// <summary>An 8x8 red PNG for the camera.</summary>
        private string RedPng()
        {
            var png = Path.Combine(_folder, "red.png");
            File.WriteAllBytes(png, Convert.FromBase64String(
                "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAICAIAAABLbSncAAAAEklEQVR4nGP4z8CAFWEXHbQSACj/P8Fu7N9hAAAAAElFTkSuQmCC"));
            return png;
        }

        [Fact]
        public void OpenJob_DetailsWithMapAndCallIntents()
        {
            var screen = Do("tap Details", "wait 2");
            Assert.Contains("Label \"Riverton Water\"", screen);
            Assert.Contains("Label \"12 River Street, Riverton, NSW, Australia 2999\"", screen);

            Assert.Contains("dat=geo:-33.865,151.2094", Do("tap 12 River Street, Riverton(Site)", "answer Yes"));
            Assert.Contains("dat=tel:0400007007", Do("tap RITA RIVERS", "answer Mobile"));

            // An ad-hoc task: the workflow's Meter Reading can be appended.
            Assert.Contains("[toast] Job Item/s has been added.", Do("tap Task List", "tap Add Task", "toggle #5", "tap Save", "wait 1"));
            var db = _app.Resolve<IDeviceDbContextService>().DbContext;
            Assert.Equal(2, db.JobItems.AsNoTracking().Count(t => t.JobId == Guid.Parse(Job1001) && t.TaskKey == "READ"));

            Assert.StartsWith("== JobsListPage", Do("tap Close"));
        }

        [Fact]
        public void TaskAttachments_ItemPhotoViewedAndClearedFileOpensOnceNoteIsAdded()
        {
            // The Completion task's photo item: taken with its camera button, viewed with its download button,
            // cleared with its cross (each button of the cell is reached where it is drawn), and stays empty.
            var png = RedPng();
            Assert.Contains("Image ", Do("tap Completion", "wait 2", "tap ep-camera", "photo " + png, "wait 2"));
            Assert.Contains("[intent] Intent { act=android.intent.action.VIEW", Do("tap ep-download", "wait 2"));
            Assert.DoesNotContain("Image ", Do("tap ep-cross", "wait 1", "tap ep-arrow-with-circle-left", "wait 2", "tap Completion", "wait 2"));

            Do("tap ep-arrow-with-circle-left", "wait 2", "tap Meter Reading", "wait 2", "tap Files - 1", "wait 1");
            // One tap opens the file once.
            Assert.Single(Do("tap meter-guide", "wait 2").Split('\n'), l => l.StartsWith("[intent]")
                && l.Contains("dat=content://alvilin.device.droid.fileprovider/external/Download/AlviLinFiles/meter-guide.txt"));

            var screen = Do("tap Notes - 0", "tap Add Note", "type #4 Customer not home", "tap Save", "wait 1");
            Assert.Contains("Tab \"Notes - 1\" (selected)", screen);
            Assert.Contains("Label \"Customer not home\"", screen);
        }

        [Fact]
        public void CompleteTask_ValidationStopsThenRuleHidesAndTaskCompletes()
        {
            // The phone writes numbers with a decimal comma (Dispose restores the culture).
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            // The seed stores the new serial hidden: it shows only when a reading is below the previous one (2001).
            Assert.DoesNotContain("New meter serial", Do("tap Meter Reading", "wait 2"));
            var screen = Do("tap Complete");
            Assert.Contains("\"Validation Errors\" \"- SERIAL : The meter serial is required", screen);
            Assert.Contains("- READING : The reading is required", screen);

            // A reading below the previous one shows the new serial; one not below hides it again.
            Do("answer OK");
            Assert.Contains("Label \"New meter serial\"", Do("type #14 1500"));
            Assert.DoesNotContain("New meter serial", Do("type #14 2100"));

            Assert.Contains("[toast] Task has been completed.", Do("type #11 AB123456", "type #14 2100,5", "tap Complete", "wait 2"));
            var db = _app.Resolve<IDeviceDbContextService>().DbContext;
            var task = db.JobItems.AsNoTracking().OfType<JobTask>().Single(t => t.JobId == Guid.Parse(Job1001) && t.TaskKey == "READ");
            Assert.Equal(TaskState.TaskCompleted, task.State);
            Assert.Equal("2100.5", db.JobTaskItems.AsNoTracking().Single(i => i.JobItemId == task.Id && i.TaskItemKey == "READING").Value);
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

        [Fact]
        public void TaskPhoto_TakenViewedAndDeleted()
        {
            var png = RedPng();

            var screen = Do("tap Completion", "wait 2", "tap Photos", "tap Add Photo", "photo " + png, "tap Save", "wait 1");
            Assert.Contains("Tab \"Photos - 1\" (selected)", screen);
            var db = _app.Resolve<IDeviceDbContextService>().DbContext;
            var note = db.JobTaskNotes.AsNoTracking().Include(n => n.Attachments).Single(n => n.JobItem.JobId == Guid.Parse(Job1001) && n.JobItem.Name == "Completion");
            Assert.True(File.Exists(note.Attachments.Single().Url));
            Assert.Empty(Directory.GetFiles(Path.Combine(_folder, "app", "Pictures", "TempFiles")));

            // Viewing it opens the viewer with its delete button; deleting asks first.
            Assert.Contains("Button \"ep-trash\"", Do("tap Completion-1", "wait 1"));
            Assert.Contains("Tab \"Photos - 0\" (selected)", Do("tap ep-trash", "answer YES", "wait 1"));
            Assert.True(db.JobTaskNotes.IgnoreQueryFilters().AsNoTracking().Single(n => n.Id == note.Id).IsDeleted);
        }

        [Fact]
        public void TaskPhoto_AlbumCopyKeptWhenSavingToTheAlbum()
        {
            _app.Resolve<IAlviLinSettings>().SaveToAlbum = true;

            Do("tap Completion", "wait 2", "tap Photos", "tap Add Photo", "photo " + RedPng(), "tap Save", "wait 1");

            Assert.Single(Directory.GetFiles(Path.Combine(_folder, "app", "DCIM", "TempFiles")));
            Assert.Empty(Directory.GetFiles(Path.Combine(_folder, "app", "Pictures", "TempFiles")));
        }
    }
}
