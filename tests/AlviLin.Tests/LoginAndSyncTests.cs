using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using AlviLin.DataDomain.Common.Models.JobModels;
using AlviLin.DataDomain.Common.Models.Spatial;
using AlviLin.Device.Foundation;
using AlviLin.Device.Interfaces;
using AlviLin.Device.Interfaces.DataStores;
using AlviLin.Device.Services;
using AlviLin.Stubs.Server;
using Microsoft.AspNetCore.Builder;
using Unity;
using Xamarin.Forms;
using Xunit;

namespace AlviLin.Tests
{
    /// <summary>
    /// Log in and Synchronise against the server stand-in on 127.0.0.1, reached as the phone reaches it: through
    /// its HTTP proxy setting. They set the phone's process-wide settings folder and proxy, so they run beside
    /// nothing else, as the start's tests do.
    /// </summary>
    [Collection(nameof(StartTests))]
    public class LoginAndSyncTests : IAsyncLifetime
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), $"alvilin-sync-{Guid.NewGuid():N}");
        private WebApplication _server;
        private IUnityContainer _app;

        public async Task InitializeAsync()
        {
            _server = ServerApp.Create(new[] { "--Port", "0", "--DataFolder", Path.Combine(_folder, "server") });
            await _server.StartAsync();
            HttpClient.DefaultProxy = new WebProxy(_server.Urls.First());
            _app = AppServices.Create(Path.Combine(_folder, "app"));
        }

        public async Task DisposeAsync()
        {
            await _server.DisposeAsync();
        }

        /// <summary>
        /// The login page's online steps: the server's token, the users synced, the password checked locally.
        /// </summary>
        private async Task<bool> LogInOnline(string userName, string password)
        {
            var auth = _app.Resolve<IAuthenticationService>();
            return await auth.OnlineAuthentication("demo", userName, password)
                   && await _app.Resolve<ISyncService>().SyncUsersAsync().ContinueWith(t => true)
                   && auth.VerifyCredentials(userName, password);
        }

        [Fact]
        public async Task LogInOnline_TokenUsersAndLocalHash()
        {
            Assert.True(await LogInOnline("field1", "Field1-pass"));

            Assert.False(string.IsNullOrEmpty(_app.Resolve<IAlviLinSettings>().AuthToken));
            Assert.Equal("field1", _app.Resolve<IAuthenticationService>().CurrentUser.UserName);
            var users = _app.Resolve<IDeviceDbContextService>().DbContext.Users.ToList();
            Assert.Equal(new[] { "field1", "field2" }, users.Select(u => u.UserName).OrderBy(n => n));
            Assert.All(users, u => Assert.False(string.IsNullOrEmpty(u.PasswordHash)));
        }

        [Fact]
        public async Task LogInOnline_WrongPasswordFails()
        {
            Assert.False(await LogInOnline("field1", "wrong"));
            Assert.Equal("", _app.Resolve<IAlviLinSettings>().AuthToken);
            Assert.Null(_app.Resolve<IAuthenticationService>().CurrentUser);
        }

        [Fact]
        public async Task LogInOffline_AgainstTheUsersOnTheDevice()
        {
            Assert.True(await LogInOnline("field1", "Field1-pass"));
            await _server.StopAsync();

            // the app starts again, with no server to reach
            _app = AppServices.Create(Path.Combine(_folder, "app"));
            _app.Resolve<IAlviLinSettings>().WorkOffline = true;
            var auth = _app.Resolve<IAuthenticationService>();
            Assert.False(auth.VerifyCredentials("field2", "Field1-pass"));
            Assert.True(auth.VerifyCredentials("FIELD2", "Field2-pass"));
            Assert.Equal("field2", auth.CurrentUser.UserName);
        }

        [Fact]
        public async Task AutoLogin_NextStartKeepsTheSession()
        {
            Assert.True(await LogInOnline("field1", "Field1-pass"));
            var settings = _app.Resolve<IAlviLinSettings>();
            settings.UserName = "field1";
            settings.Password = "Field1-pass";
            await _server.DisposeAsync();

            // server and app start again on their data
            await InitializeAsync();
            var auth = _app.Resolve<IAuthenticationService>();
            Assert.True(await auth.ChallengeToken(false));
            Assert.True(auth.VerifyCredentials(settings.UserName, settings.Password));
        }

        [Fact]
        public async Task Synchronise_AfterLoginPullsTheJobs_ASecondSyncOnlyWhatChanged()
        {
            Assert.True(await LogInOnline("field1", "Field1-pass"));
            var user = _app.Resolve<IAuthenticationService>().CurrentUser;
            var sync = _app.Resolve<ISyncService>();
            var jobs = _app.Resolve<IJobDataStore>();

            // "LoginSuccess" starts the sync; the job list merges what it staged
            var completed = new TaskCompletionSource<bool>();
            MessagingCenter.Subscribe<ISyncService>(this, "SyncCompleted", s => completed.TrySetResult(true));
            sync.DoSyncAfterLogin(this, user);
            await completed.Task.WaitAsync(TimeSpan.FromMinutes(1));
            MessagingCenter.Unsubscribe<ISyncService>(this, "SyncCompleted");
            while (sync.GetRunStatus())
                await Task.Delay(50);
            await jobs.CheckJobUpdates(user);

            var db = _app.Resolve<IDeviceDbContextService>().DbContext;
            Assert.NotEmpty(db.WorkflowTaskItems.ToList());
            Assert.NotEmpty(db.WorkflowTaskRuleActions.ToList());
            Assert.NotEmpty(db.DeviceProfiles.ToList());

            var list = await jobs.GetJobs(user);
            Assert.Equal(new long[] { 1001, 1002, 1003 }, list.Select(j => j.Number).OrderBy(n => n));
            Assert.All(list, j => Assert.NotNull(j.CurrentStatus));
            var job = list.Single(j => j.Number == 1001);
            await jobs.CheckItemUpdates(job.Id);
            var items = _app.Resolve<IJobItemDataStore>();
            var tasks = await items.GetJobItems(await jobs.GetItemAsync(job.Id.ToString()));
            Assert.Equal(3, tasks.OfType<JobTask>().Count());
            Assert.All(tasks, t => Assert.NotEmpty(items.GetJobTaskItems(t).Result));

            // Ask Debi: the server gives field1 job 1004; the next sync pulls that job alone
            Assert.True(await sync.RequestJob(user, new GeoPoint { Latitude = -33.84, Longitude = 151.15 }));
            await sync.PushOfflineChanges(true);
            Assert.Equal("1", sync.Statistics["JobsReceived"]);
            await jobs.CheckJobUpdates(user);
            Assert.Contains(await jobs.GetJobs(user), j => j.Number == 1004);
        }
    }
}
