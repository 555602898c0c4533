using System;
using System.IO;
using System.Linq;
using AlviLin.Device.Services;
using AlviLin.Stubs.Server;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace AlviLin.Tests
{
    /// <summary>
    /// A task's photos on the phone stand-in (the start's host), after logging in as field1 and the first sync
    /// against the server stand-in on 127.0.0.1.
    /// </summary>
    [Collection(nameof(StartTests))]
    public class TaskPhotoTests : IDisposable
    {
        private const string Job1001 = "38b6f158-3ea9-588d-9042-8a39385a9b9b";
        private readonly string _folder = Path.Combine(Path.GetTempPath(), $"alvilin-photo-{Guid.NewGuid():N}");
        private readonly WebApplication _server;
        private readonly AppServices _app;

        public TaskPhotoTests()
        {
            _server = ServerApp.Create(new[] { "--Port", "0", "--DataFolder", Path.Combine(_folder, "server") });
            _server.StartAsync().GetAwaiter().GetResult();
            _app = new AppServices(Path.Combine(_folder, "app"), _server.Urls.First());
            _app.Host.Screen.Show();
            var screen = Do("type #5 field1", "type #6 Field1-pass", "tap Login");
            for (var i = 0; i < 20 && !screen.Contains("Read meter and check seal"); i++)
                screen = _app.Host.Touch.Do("wait 1");
            Do("tap Read meter and check seal", "wait 2");
        }

        public void Dispose()
        {
            _app.Dispose();
            _server.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }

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
        public void TaskPhoto_TakenViewedAndDeleted()
        {
            // An 8x8 red PNG for the camera.
            var png = Path.Combine(_folder, "red.png");
            File.WriteAllBytes(png, Convert.FromBase64String(
                "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAICAIAAABLbSncAAAAEklEQVR4nGP4z8CAFWEXHbQSACj/P8Fu7N9hAAAAAElFTkSuQmCC"));

            var screen = Do("tap Completion", "wait 2", "tap Photos", "tap Add Photo", "photo " + png, "tap Save", "wait 1");
            Assert.Contains("Tab \"Photos - 1\" (selected)", screen);
            var db = _app.Resolve<IDeviceDbContextService>().DbContext;
            var note = db.JobTaskNotes.AsNoTracking().Include(n => n.Attachments).Single(n => n.JobItem.JobId == Guid.Parse(Job1001) && n.JobItem.Name == "Completion");
            Assert.True(File.Exists(note.Attachments.Single().Url));

            // Viewing it opens the viewer with its delete button; deleting asks first.
            Assert.Contains("Button \"ep-trash\"", Do("tap Completion-1", "wait 1"));
            Assert.Contains("Tab \"Photos - 0\" (selected)", Do("tap ep-trash", "answer YES", "wait 1"));
            Assert.True(db.JobTaskNotes.IgnoreQueryFilters().AsNoTracking().Single(n => n.Id == note.Id).IsDeleted);
        }
    }
}
