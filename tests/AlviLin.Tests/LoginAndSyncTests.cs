using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AlviLin.DataDomain.Common.Models.JobModels;
using AlviLin.DataDomain.Common.Models.Spatial;
using AlviLin.Device.Foundation;
using AlviLin.Device.Interfaces;
using AlviLin.Device.Interfaces.DataStores;
using AlviLin.Device.Services;
using AlviLin.Stubs.Server;
using Microsoft.AspNetCore.Builder;
using Xamarin.Forms;
using Xunit;

namespace AlviLin.Tests
{
    /// <summary>
    /// Log in and Synchronise through the App's services against the server stand-in on 127.0.0.1, reached as
    /// the phone reaches it: through its HTTP proxy setting. The app sets up the phone for the whole process, so
    /// these run beside nothing else, as the start's tests do.
    /// </summary>
    [Collection(nameof(StartTests))]
    public class LoginAndSyncTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), $"alvilin-sync-{Guid.NewGuid():N}");
        private WebApplication _server;

        public LoginAndSyncTests() => StartServer();

        private void StartServer()
        {
            _server = ServerApp.Create(new[] { "--Port", "0", "--DataFolder", Path.Combine(_folder, "server") });
            _server.StartAsync().GetAwaiter().GetResult();
        }

        public void Dispose() => _server.DisposeAsync().AsTask().GetAwaiter().GetResult();

        /// <summary>The app starts, and the work runs on its main thread.</summary>
        private void WithApp(Func<AppServices, Task> work)
        {
            using (var app = new AppServices(Path.Combine(_folder, "app"), _server.Urls.First()))
                app.Run(() => work(app));
        }

        /// <summary>
        /// The login page's online steps: the server's token, the users synced, the password checked locally.
        /// </summary>
        private static async Task<bool> LogInOnline(AppServices app, string userName, string password)
        {
            var auth = app.Resolve<IAuthenticationService>();
            if (!await auth.OnlineAuthentication("demo", userName, password))
                return false;
            await app.Resolve<ISyncService>().SyncUsersAsync();
            if (!auth.VerifyCredentials(userName, password))
                return false;
            var settings = app.Resolve<IAlviLinSettings>();
            settings.UserName = userName;
            settings.Password = password;
            return true;
        }

        [Fact]
        public void LogInOnline_TokenUsersAndLocalHash() => WithApp(async app =>
        {
            Assert.True(await LogInOnline(app, "field1", "Field1-pass"));

            Assert.False(string.IsNullOrEmpty(app.Resolve<IAlviLinSettings>().AuthToken));
            Assert.Equal("field1", app.Resolve<IAuthenticationService>().CurrentUser.UserName);
            var users = app.Resolve<IDeviceDbContextService>().DbContext.Users.ToList();
            Assert.Equal(new[] { "field1", "field2" }, users.Select(u => u.UserName).OrderBy(n => n));
            Assert.All(users, u => Assert.False(string.IsNullOrEmpty(u.PasswordHash)));
            // The kept password reads back, and the preferences file doesn't hold it.
            Assert.Equal("Field1-pass", app.Resolve<IAlviLinSettings>().Password);
            Assert.DoesNotContain("Field1-pass", File.ReadAllText(Path.Combine(_folder, "app", "Settings.json")));
        });

        [Fact]
        public void LogInOnline_WrongPasswordFails() => WithApp(async app =>
        {
            Assert.False(await LogInOnline(app, "field1", "wrong"));
            Assert.Equal("", app.Resolve<IAlviLinSettings>().AuthToken);
            Assert.Null(app.Resolve<IAuthenticationService>().CurrentUser);
        });

        [Fact]
        public void LogInOffline_AgainstTheUsersOnTheDevice()
        {
            WithApp(async app => Assert.True(await LogInOnline(app, "field1", "Field1-pass")));
            _server.StopAsync().GetAwaiter().GetResult();

            // the app starts again, with no server to reach
            WithApp(app =>
            {
                app.Resolve<IAlviLinSettings>().WorkOffline = true;
                var auth = app.Resolve<IAuthenticationService>();
                Assert.False(auth.VerifyCredentials("field2", "Field1-pass"));
                Assert.True(auth.VerifyCredentials("FIELD2", "Field2-pass"));
                Assert.Equal("field2", auth.CurrentUser.UserName);
                return Task.CompletedTask;
            });
        }

        [Fact]
        public void AutoLogin_NextStartKeepsTheSession()
        {
            WithApp(async app => Assert.True(await LogInOnline(app, "field1", "Field1-pass")));
            Dispose();

            // server and app start again on their data
            StartServer();
            WithApp(async app =>
            {
                var settings = app.Resolve<IAlviLinSettings>();
                var auth = app.Resolve<IAuthenticationService>();
                Assert.True(await auth.ChallengeToken(false));
                Assert.True(auth.VerifyCredentials(settings.UserName, settings.Password));
            });
        }

        [Fact]
        public void Synchronise_AfterLoginPullsTheJobs_ASecondSyncOnlyWhatChanged() => WithApp(async app =>
        {
            Assert.True(await LogInOnline(app, "field1", "Field1-pass"));
            var user = app.Resolve<IAuthenticationService>().CurrentUser;
            var sync = app.Resolve<ISyncService>();
            var jobs = app.Resolve<IJobDataStore>();

            // "LoginSuccess" starts the sync; the job list merges what it staged
            var completed = new TaskCompletionSource<bool>();
            MessagingCenter.Subscribe<ISyncService>(this, "SyncCompleted", s => completed.TrySetResult(true));
            sync.DoSyncAfterLogin(this, user);
            await completed.Task;
            MessagingCenter.Unsubscribe<ISyncService>(this, "SyncCompleted");
            while (sync.GetRunStatus())
                await Task.Delay(50);
            await jobs.CheckJobUpdates(user);

            var db = app.Resolve<IDeviceDbContextService>().DbContext;
            Assert.NotEmpty(db.WorkflowTaskItems.ToList());
            Assert.NotEmpty(db.WorkflowTaskRuleActions.ToList());
            Assert.NotEmpty(db.DeviceProfiles.ToList());

            var list = await jobs.GetJobs(user);
            Assert.Equal(new long[] { 1001, 1002, 1003 }, list.Select(j => j.Number).OrderBy(n => n));
            Assert.All(list, j => Assert.NotNull(j.CurrentStatus));
            var job = list.Single(j => j.Number == 1001);
            await jobs.CheckItemUpdates(job.Id);
            var items = app.Resolve<IJobItemDataStore>();
            var tasks = await items.GetJobItems(await jobs.GetItemAsync(job.Id.ToString()));
            Assert.Equal(3, tasks.OfType<JobTask>().Count());
            foreach (var task in tasks)
                Assert.NotEmpty(await items.GetJobTaskItems(task));

            // Ask Debi: the server gives field1 job 1004; the next sync pulls that job alone
            Assert.True(await sync.RequestJob(user, new GeoPoint { Latitude = -33.84, Longitude = 151.15 }));
            await sync.PushOfflineChanges(true);
            Assert.Equal("1", sync.Statistics["JobsReceived"]);
            await jobs.CheckJobUpdates(user);
            Assert.Contains(await jobs.GetJobs(user), j => j.Number == 1004);

            // A sync that brings no job keeps the job watermark at the newest job's time.
            var watermark = app.Resolve<IAlviLinSettings>().LastJobSync;
            await sync.PushOfflineChanges(true);
            Assert.Equal("0", sync.Statistics["JobsReceived"]);
            Assert.Equal(watermark, app.Resolve<IAlviLinSettings>().LastJobSync);
        });
    }
}
