using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using AlviLin.AndroidHost;
using AlviLin.DataDomain.Common.Helpers;
using AlviLin.DataDomain.Common.Models;
using AlviLin.DataDomain.Common.Models.Interface;
using AlviLin.Device.Foundation;
using AlviLin.Device.Interfaces;
using AlviLin.Device.Services;
using AlviLin.Device.Stores;
using AlviLin.Device.ViewModels;
using AlviLin.Device.Views;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.StandIn;
using Microsoft.EntityFrameworkCore;
using AlviLin.Stubs.Server;
using Microsoft.AspNetCore.Builder;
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
        /// <summary>
        /// Only values the app persisted can survive, because Restart starts a new AppServices on
        /// the same data folder and server.
        /// </summary>
        [Fact]
        public void SettingsAreKeptAcrossARestart()
        {
            using (var run = new AppRun())
            {
                run.Login("field1", "Field1-pass");
                // Preferences the device profile leaves to the user (it sets the sync, timeout, trace and camera ones).
                run.Do("menu", "tap Settings", "tap Advanced Options", "type #22 3", "toggle #27", "toggle #35");

                run.Restart();
                var screen = run.Do("menu", "tap Settings", "tap Advanced Options");

                // Each switch was toggled once and must now read on, so a fresh data folder starts
                // both of them off.
                Assert.Contains("#22 Entry placeholder=\"Purge Inactive Jobs\" text=\"3\"", screen);
                Assert.Contains("#27 Switch on", screen);
                Assert.Contains("#35 Switch on", screen);
            }
        }

        /// <summary>
        /// Sets the photo size to Low by hand, then applies the Default profile and expects its
        /// camera section to set the size back to Medium.
        /// </summary>
        [Fact]
        public void ADeviceProfileIsApplied()
        {
            using (var run = new AppRun())
            {
                run.Login("field1", "Field1-pass");
                run.Do("menu", "tap Settings", "tap Camera Options", "pick #24 Low");

                var screen = run.Do("tap Profiles", "answer Default");

                // The profile's name heads the page, its camera section sets the photo size back to medium.
                Assert.Contains("Label \"Default device profile\"", screen);
                Assert.Contains("Picker title=\"\" selected=\"Medium\" items=[Low, Medium, High, Original]", screen);
                // CurrentProfile is a string that holds the applied profile's id, 1 here.
                Assert.Equal("1", run.Resolve<IAlviLinSettings>().CurrentProfile);
            }
        }

        /// <summary>
        /// The profile's settings lack a Camera photo size and its Views are empty; applying it
        /// must still work and still copy the values it does hold.
        /// </summary>
        [Fact]
        public void AProfileWithoutAPhotoSizeOrViewsIsStillApplied()
        {
            using (var run = new AppRun())
            {
                run.Login("field1", "Field1-pass");
                // The test changes profile 1 as CacheManager returns it, and the Jobs entry below
                // loads profiles again, which is when these values are applied.
                var profile = CacheManager.GetOrSetProfiles().Single(p => p.Id == 1);
                profile.AppSettings = "{\"Sync\": {}, \"Advanced\": {\"api_request_timeout\": \"7\"}, \"Camera\": {\"photo_compression\": \"high\"}}";
                profile.Views = "";

                // The Jobs entry loads the profile and its views again.
                var screen = run.Do("menu", "tap Jobs", "wait 1");

                // A "[crash]" line on the screen would mean that applying the profile threw.
                Assert.DoesNotContain("[crash]", screen);
                var settings = run.Resolve<IAlviLinSettings>();
                // Expected mappings: photo_compression "high" gives CompressionQuality 2, and the
                // string "7" gives an HttpTimeout of 7; the JSON names no photo size, yet
                // PhotoSize must be 3.
                Assert.Equal(2, settings.CompressionQuality);
                Assert.Equal(3, settings.PhotoSize);
                Assert.Equal(7, settings.HttpTimeout);
            }
        }

        /// <summary>
        /// Saves one log dated 20 days ago and one dated 1 day ago; the purge started from the
        /// assistants page must drop the first and keep the second.
        /// </summary>
        [Fact]
        public void PurgeActivityLogsOlderThanTheDaysGiven()
        {
            using (var run = new AppRun())
            {
                run.Login("field1", "Field1-pass");
                var activities = run.Resolve<IUserActivityDataStore>();
                var old = new UserActivityLog { Id = Guid.NewGuid(), ActivityType = ActivityType.ApplicationStart, TimeStamp = DateTime.UtcNow.AddDays(-20) };
                var recent = new UserActivityLog { Id = Guid.NewGuid(), ActivityType = ActivityType.ApplicationStart, TimeStamp = DateTime.UtcNow.AddDays(-1) };
                activities.SaveActivities(new List<UserActivityLog> { old, recent }).GetAwaiter().GetResult();

                run.Do("menu", "tap Settings", "tap AlviLin Assistants", "tap Go", "answer Yes", "wait 1");

                var left = activities.GetAllActivities().GetAwaiter().GetResult().Select(a => a.Id).ToList();
                Assert.DoesNotContain(old.Id, left);
                Assert.Contains(recent.Id, left);
                // The dropped log's id must still be in the server's store, so it reaches the
                // server even though the device deletes it.
                Assert.Contains(old.Id.ToString(), File.ReadAllText(Path.Combine(run.ServerData, "store.json")));
            }
        }

        /// <summary>
        /// Backs up the database to the Downloads folder, then emails the backup and the
        /// application log; each step confirms with Yes.
        /// </summary>
        [Fact]
        public void BackUpTheDatabaseAndEmailItAndTheLogs()
        {
            using (var run = new AppRun())
            {
                run.Login("field1", "Field1-pass");
                var screen = run.Do("menu", "tap Settings", "tap AlviLin Assistants", "tap Backup Database", "answer Yes",
                    "tap Email Database Backup", "answer Yes", "tap Email Application Log", "answer Yes");

                // The platform's Downloads path is where the backup and both zips must appear, and
                // the paths in the SEND intents are built from it.
                var downloads = run.Resolve<IPlatformFilePath>().GetDownloadFolderPath();
                Assert.True(File.Exists(Path.Combine(downloads, "alvilin_demo.db")));
                Assert.Contains("[toast] Done Copying Database.", screen);
                Assert.Contains("act=android.intent.action.SEND", screen);
                Assert.Contains("android.intent.extra.STREAM=file://" + Path.Combine(downloads, "alvilin_demo.db.zip"), screen);
                Assert.Contains("android.intent.extra.STREAM=file://" + Path.Combine(downloads, "alvilinDevice.logs.bak.zip"), screen);
            }
        }

        [Fact]
        public void TheMapShowsTheJobsAndAMarkerOpensItsJob()
        {
            using (var run = new AppRun())
            {
                run.Resolve<IAlviLinSettings>().GoogleMapDirectionsApiUrl = run.Server.Urls.First() + "/maps/api/directions/";
                run.Login("field1", "Field1-pass");
                // The sync's end after a typed login revisits the list, which can come while its first load still runs.
                var list = (JobsListPageViewModel)run.Host.Screen.CurrentPage.BindingContext;
                // IsBusy stays true on the list's view model while Jobs is tapped and is then
                // cleared, so the revisit arrives as though a load were still running.
                list.IsBusy = true;
                run.Do("menu", "tap Jobs");
                list.IsBusy = false;
                // The info window measures from this position: the straight line to job 1001 at
                // -33.865, 151.2094 is about 0.56 km, which is shown as 0.6 km.
                Phone.SetLocation(-33.87, 151.21);
                var screen = run.Do("tap Map");

                // field1's first sync brings three jobs, and each job must have its own marker.
                var markers = run.Host.Screen.Items.Where(i => i.Kind == "Marker").ToList();
                Assert.Equal(3, markers.Count);
                Assert.Contains(markers, m => m.Text.Contains("1003 - Meter reading - no access last visit"));
                // Markers are tapped by the number the screen gives them; the tap opens that job's
                // info window, and tapping the window opens the job's detail page.
                run.Do("tap #" + markers.First(m => m.Text.Contains("1001 - ")).Number);
                var info = run.Host.Screen.Items.Single(i => i.Kind == "InfoWindow");
                // The server stand-in's directions: the straight line at its fixed speed.
                Assert.Contains("12 River Street Riverton 2999\\nDistance: 0.6 km\\nDuration : 1 mins", info.Line);
                screen = run.Do("tap #" + info.Number);

                Assert.StartsWith("== JobDetailMainPage", screen);
                Assert.Contains("Label \"1001\"", screen);

                // Without clustering: one pin a job, and the info window still opens its job.
                run.Do("back");
                // The map page has exactly one Switch; toggling it turns clustering off.
                run.Do("toggle #" + run.Host.Screen.Items.Single(i => i.Kind == "Switch").Number);
                // With clustering off the map reports three pins, and tapping the 1003 marker
                // opens its info window.
                Assert.Contains("Map pins=3", run.Do("tap #" + run.Host.Screen.Items.First(m => m.Text?.Contains("1003 - ") == true).Number));
                screen = run.Do("tap #" + run.Host.Screen.Items.Single(i => i.Kind == "InfoWindow").Number);
                Assert.Contains("Label \"1003\"", screen);
            }
        }

        /// <summary>
        /// Moves the map's camera to a small box around job 1001, then goes back to the list, which
        /// must hold only the jobs inside that box.
        /// </summary>
        [Fact]
        public void TheListShowsTheJobsInTheMapAreaLastSeen()
        {
            using (var run = new AppRun())
            {
                run.Login("field1", "Field1-pass");
                run.Do("tap Map");
                var map = (GoogleMap)run.Host.Screen.Items.First(i => i.Kind == "Marker").Owner;

                // The user zooms in on job 1001's street, then goes back to the list.
                map.MoveCamera(CameraUpdateFactory.NewLatLngBounds(new LatLngBounds(new LatLng(-33.866, 151.208), new LatLng(-33.864, 151.210)), 0));
                // Tapping Map a second time returns to the list; the short wait lets it apply the
                // last seen bounds, which gives "1 Jobs out of 3".
                var screen = run.Do("tap Map", "wait 1");

                Assert.Contains("Button \"1 Jobs out of 3\"", screen);
                Assert.Contains("Label \"1001\"", screen);
                Assert.DoesNotContain("Label \"1002\"", screen);
            }
        }

        /// <summary>
        /// Ask Debi must refuse until someone is logged in; after field2 logs in beside job 1004's
        /// site, it assigns that job and the next sync brings it in.
        /// </summary>
        [Fact]
        public void AskDebiAssignsTheNearestJob()
        {
            // The text is appended inside Settings.json's object, which is why it starts with a
            // comma.
            using (var run = new AppRun(", \"EnableDebi\": true"))
            {
                Assert.Contains("[toast] Log in first to perform the request...", run.Do("menu", "tap Ask Debi"));
                run.Login("field2", "Field2-pass");
                // The user stands beside job 1004's site.
                Phone.SetLocation(-33.8401, 151.1501);

                // The screens of Ask Debi, the manual sync and the screen after the sync ends are
                // joined, so both the toast and job 1004 can be found in one string.
                var screen = run.Do("menu", "tap Ask Debi", "wait 1") + run.Do("menu", "tap Synchronise") + run.WaitForSync();

                Assert.Contains("[toast] Hey thanks! You’ll get your next best job shortly...", screen);
                Assert.Contains("Label \"1004\"", screen);
            }
        }

        /// <summary>
        /// With SyncInterval 1, the background service starts a sync about a minute after the
        /// start, and that sync must upload the phone's location to the server.
        /// </summary>
        [Fact]
        public void BackgroundSyncRunsOnItsIntervalAndUploadsTheLocation()
        {
            // The polling loop below allows up to 90 one-second waits, which covers the minute's
            // delay plus the sync itself.
            using (var run = new AppRun(", \"SyncInterval\": 1"))
            {
                run.Login("field1", "Field1-pass");
                Phone.SetLocation(-33.87, 151.21);

                // The background service starts the sync service a minute after the start.
                for (var i = 0; i < 90 && !(Phone.Notifications.Values.LastOrDefault()?.ContentText ?? "").StartsWith("Sync Completed"); i++)
                    run.Host.Wait(1);

                Assert.StartsWith("Sync Completed", Phone.Notifications.Values.Last().ContentText);
                // Reads the server's store directly; field1's stored latitude must match the
                // phone's -33.87 to 3 decimal places.
                var user = JsonNode.Parse(File.ReadAllText(Path.Combine(run.ServerData, "store.json")))["Users"].AsArray()
                    .First(u => (string)u["UserName"] == "field1");
                Assert.Equal(-33.87, (double)user["LastLocation"]["Latitude"], 3);
            }
        }

        /// <summary>
        /// field2's login sync runs housekeeping, which removes field1's job 1001 and records
        /// today's date as the last purge.
        /// </summary>
        [Fact]
        public void HousekeepingPurgesAnotherUsersJobsAfterTheSync()
        {
            using (var run = new AppRun())
            {
                run.Login("field1", "Field1-pass");
                run.Do("menu", "tap Login");
                run.Login("field2", "Field2-pass");

                // Query filters are ignored, so a job that was only soft-deleted would still be
                // counted here; 1001 must be removed outright.
                var jobs = run.Resolve<IDeviceDbContextService>().DbContext.Jobs.IgnoreQueryFilters().Select(j => j.Number).ToList();
                Assert.DoesNotContain(1001L, jobs);
                // The purge date is kept as local midnight of today in round-trip "o" format.
                Assert.Equal(DateTime.Now.Date.ToString("o"), run.Resolve<IAlviLinSettings>().LastPurgeJobDate);
            }
        }

        /// <summary>
        /// With EnableTrace set, the NLog file in Downloads must hold both the sync's own debug
        /// lines and the SQL of the device database.
        /// </summary>
        [Fact]
        public void LogsAreWrittenThroughNLogToTheLogFolder()
        {
            using (var run = new AppRun(", \"EnableTrace\": true"))
            {
                run.Login("field1", "Field1-pass");

                // The log file is opened through ReadShared because the logger may still hold it
                // open for writing.
                var log = ReadShared(Path.Combine(run.Resolve<IPlatformFilePath>().GetDownloadFolderPath(), "alvilinDevice.logs"));
                Assert.Contains("DEBUG JobBackgroundSyncDataStore Jobs sync done", log);
                // With trace on, the device database's SQL is logged too.
                Assert.Contains("DEBUG DeviceDataContext Executed DbCommand", log);
            }
        }

        /// <summary>
        /// Opens each page that the menu does not list by navigating to its key, then checks the
        /// page header, the type of its view model and one piece of its content.
        /// </summary>
        [Theory]
        [InlineData("HomePage", typeof(HomePageViewModel), "Authenticating ...")]
        [InlineData("HelpPage", typeof(HelpPageViewModel), "Help Page")]
        [InlineData("AboutPage", typeof(AboutPageViewModel), "Button \"Scan\"")]
        [InlineData("DatabasePage", typeof(DatabasePageViewModel), "Database Explorer Page")]
        [InlineData("SystemPage", typeof(SystemPageViewModel), "System Page")]
        public void PagesTheMenuDoesNotListOpenByTheirKeys(string key, Type viewModel, string content)
        {
            using (var run = new AppRun())
            {
                // The navigation service is taken from the main page's view model and given a path
                // that goes through the Navigation page.
                var navigation = ((ViewModelBase)run.Host.App.MainPage.BindingContext).NavigationService;
                // The navigation is not awaited, so Show captures the page before HomePage can
                // move on to the login page.
                navigation.NavigateAsync("Navigation/" + key, null, null, false);
                // Looked at at once: the home page goes on to the login page when nobody is logged in.
                var screen = run.Host.Screen.Show();

                Assert.StartsWith("== " + key, screen);
                Assert.IsType(viewModel, run.Host.Screen.CurrentPage.BindingContext);
                Assert.Contains(content, screen);
            }
        }

        /// <summary>
        /// ConfigureLogging with the SQL category must send the device context's generated SQL to
        /// the given callback.
        /// </summary>
        [Fact]
        public void ConfigureLoggingRoutesTheDeviceContextsSqlToTheCallback()
        {
            using (var run = new AppRun())
            {
                var db = run.Resolve<IDeviceDbContextService>().DbContext;
                var lines = new List<string>();

                db.ConfigureLogging(lines.Add, LoggingCategories.SQL);
                // Any query will do; the count produces SELECT COUNT(*) FROM "Jobs", which must
                // reach the callback.
                db.Jobs.IgnoreQueryFilters().Count();

                Assert.Contains(lines, l => l.Contains("SELECT COUNT(*)") && l.Contains("FROM \"Jobs\""));
            }
        }

        /// <summary>
        /// FileShare.ReadWrite allows the open to succeed while another handle still writes to the
        /// file.
        /// </summary>
        private static string ReadShared(string path)
        {
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd();
        }

        /// <summary>The start (AppServices) with its own data folder, settings and server; the user's commands through the host.</summary>
        private sealed class AppRun : IDisposable
        {
            /// <summary>
            /// Every run gets its own temp folder, which holds the app's data and the server's data
            /// as sibling subfolders.
            /// </summary>
            private readonly string _folder = Path.Combine(Path.GetTempPath(), "alvilin-jobs-" + Guid.NewGuid().ToString("N"));
            private AppServices _app;

            /// <summary>
            /// Whatever is passed is inserted before the closing brace, so ", \"SyncInterval\": 1"
            /// gives { "Portal": "demo", ..., "SyncInterval": 1 }.
            /// </summary>
            public AppRun(string settings = "")
            {
                Data = Path.Combine(_folder, "app-data");
                Directory.CreateDirectory(Data);
                // This file is written before AppServices starts, so AppServices keeps it and does
                // not write its own default settings.
                File.WriteAllText(Path.Combine(Data, "Settings.json"),
                    "{ \"Portal\": \"demo\", \"ApiProtocol\": \"http\", \"AzureImageStore\": \"UseDevelopmentStorage=true\"" + settings + " }");
                ServerData = Path.Combine(_folder, "server-data");
                // Port 0 asks for a free port; once StartAsync returns, Server.Urls.First() holds
                // the address that was bound.
                Server = ServerApp.Create(new[] { "--Port", "0", "--DataFolder", ServerData });
                Server.StartAsync().GetAwaiter().GetResult();
                // A fresh process: nothing an earlier app in this process started is still running.
                StopServices();
                // AppServices sets the phone's proxy to the server's URL before the app starts.
                Start();
            }

            public string Data { get; }
            public string ServerData { get; }
            public WebApplication Server { get; }
            public Host Host => _app.Host;

            public T Resolve<T>() => _app.Resolve<T>();

            private void Start()
            {
                _app = new AppServices(Data, Server.Urls.First());
                Host.Screen.Show();
            }

            /// <summary>Carries out the commands; returns the screens after each.</summary>
            public string Do(params string[] commands) => string.Concat(commands.Select(Host.Touch.Do));

            /// <summary>Logs in and waits for the job list after the sync that follows.</summary>
            public string Login(string user, string password)
            {
                // Field numbers 5 and 6 are the login page's entries, as the login tests in this
                // project also use them.
                var screen = Do("type #5 " + user, "type #6 " + password, "tap Login");
                // Waits up to 30 host seconds for the jobs list; the sync that follows is waited
                // for separately.
                for (var i = 0; i < 30 && !(Host.Screen.CurrentPage is JobsListPage); i++)
                    Host.Wait(1);
                return screen + WaitForSync();
            }

            /// <summary>Lets the app run until no sync is running; returns the screen.</summary>
            public string WaitForSync()
            {
                // Polls the sync service once a host second, for at most 30 seconds, then returns
                // the screen whatever the state.
                for (var i = 0; i < 30 && Resolve<ISyncService>().GetRunStatus(); i++)
                    Host.Wait(1);
                return Do("screen");
            }

            /// <summary>The user leaves the app and starts it again.</summary>
            public void Restart()
            {
                // Leave disposes the current AppServices before Start builds a new one on the same
                // Data folder and Server.
                Leave();
                Start();
            }

            /// <summary>The app's process ends: its pages go off screen (as the Forms platform does when the activity is
            /// destroyed) and the services it started stop.</summary>
            private void Leave()
            {
                // The null checks let Leave run even when the app or its main page was never set.
                Host.App?.MainPage?.SendDisappearing();
                StopServices();
                // Disposing AppServices stops the host and restores the proxy, HOME, working
                // directory and synchronization context.
                _app.Dispose();
            }

            private static void StopServices()
            {
                // Stops each service that the phone lists as running by sending a stop intent for
                // its type.
                var context = Android.App.Application.Context;
                foreach (var service in Phone.Running)
                    context.StopService(new Android.Content.Intent(context, service.GetType()));
                // Runs the main looper's pending work so that the stop requests are processed now.
                Android.OS.Looper.MainLooper?.RunPending();
            }

            public void Dispose()
            {
                // Leave runs first, then dialogs that outlive the app are dismissed, and the
                // server stops last.
                Leave();
                // The phone outlives the app: what this run left open goes.
                foreach (var dialog in Phone.Dialogs.ToList())
                    dialog.Dismiss();
                Server.StopAsync().GetAwaiter().GetResult();
            }
        }
    }
}
