using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using AlviLin.Device.Foundation;
using AlviLin.Device.Interfaces;
using AlviLin.Device.Interfaces.Logging;
using AlviLin.Device.Stores;
using AlviLin.DataDomain.Common.Models;
using AlviLin.DataDomain.Common.Models.Identity;
using AlviLin.DataDomain.DeviceDb;
using Newtonsoft.Json;

namespace AlviLin.Device.Services
{
    public class AuthenticationService : IAuthenticationService
    {
        protected readonly IUserValidator Validator;
        protected readonly IAlviLinSettings Settings;
        protected readonly IAlviLinLoggingService LoggingService;
        protected readonly IDeviceDbContextService DbContextService;
        protected readonly IDeviceInfoService DeviceService;
        protected readonly IUserActivityDataStore UserActivityDataStore;
       
        /// <summary>
        /// Taken from the context service once and refreshed only by ResetDatabase; if the context
        /// service replaces its context any other way, this field keeps the old instance.
        /// </summary>
        private DeviceDataContext _db;
        public AuthenticationService(IAlviLinSettings settings, IUserValidator userValidator,  IDeviceDbContextService dbContextService,
            IAlviLinLoggingService loggingService, IDeviceInfoService deviceService, IUserActivityDataStore userActivityDataStore)
        {
            Settings = settings;
            Validator = userValidator; 
            _db = dbContextService.DbContext; 
            LoggingService = loggingService;
            DbContextService = dbContextService;
            // Sets the context service's Logger, which its methods use only behind null checks.
            DbContextService.Logger = loggingService.GetLogger(GetType());
            // Restores a token saved in settings by an earlier sign-in.
            Token = Settings.AuthToken;
            DeviceService = deviceService;
            UserActivityDataStore = userActivityDataStore;
        }
        
        public string AlviLinEnvironment
        {
            get { return Settings.Environment; }
            set { Settings.Environment = value; }
        }

        public string Portal
        {
            get { return Settings.Portal; }
            set
            {
                Settings.Portal = value;
                 
            }
        }

        public AlviLinUser CurrentUser { get; set; }
        public string Token { get; set; }

        public bool IsLoggedIn()
        {
            // True with a local user or with any token other than the empty string, so a null
            // Token also counts as logged in.
            return (CurrentUser != null || Token != string.Empty); 
        }

        public async Task<bool> OnlineAuthentication(string portal, string userName, string password)
        {
            // Setting Portal writes straight to settings, so the new portal stays even when the
            // login fails.
            Portal = portal;
            using (var httpClient = new HttpClient {Timeout = GetHttpTimeout()})
            {
                try
                {
                    httpClient.BaseAddress = new Uri(Settings.ApiProtocol + "://" + Portal + "." + AlviLinEnvironment);
                    // The body is a JSON object with username and password fields.
                    dynamic obj = new System.Dynamic.ExpandoObject();
                    obj.username = userName;
                    obj.password = password;
                    var content = new StringContent(JsonConvert.SerializeObject(obj), Encoding.UTF8, "application/json");
                    var response = await httpClient.PostAsync("/v1/Account/Login", content);
                    // The token is cleared after the response arrives but before its status is
                    // checked, so a failed status leaves Token and settings empty, while an
                    // exception from PostAsync leaves the old token in place.
                    Token = string.Empty;
                    Settings.AuthToken = Token;
                    response.EnsureSuccessStatusCode();
                    var jsonResponse = await response.Content.ReadAsStringAsync();
                    // The body is a JSON string, so removing the quotes leaves the raw token:
                    // "abc" becomes abc.
                    Token = jsonResponse.Replace("\"", string.Empty);
                    Settings.AuthToken = Token;
                    return true;
                }
                catch (Exception e)
                {
                    LoggingService.GetLogger(GetType()).Error($"{e}");
                    // HttpClient reports a timeout as TaskCanceledException; it is found by its
                    // text and rethrown as REQUEST_TIMEOUT, and every other failure returns false.
                    if($"{e}".Contains("System.Threading.Tasks.TaskCanceledException"))
                    {
                        throw new Exception("REQUEST_TIMEOUT");
                    }

                    return false;
                } 
            }
        }

        public async Task<bool> ChallengeToken(bool renew)
        {
            // Without a token there is nothing to challenge, and no renewal is tried.
            if (string.IsNullOrWhiteSpace(Token))
                return false;
            using (var httpClient = new HttpClient {Timeout = GetHttpTimeout()})
            {
                httpClient.BaseAddress = new Uri(Settings.ApiProtocol + "://" + Portal + "." + AlviLinEnvironment);
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                var response = await httpClient.GetAsync("/v1/Account/ChallengeToken");
                if (response.IsSuccessStatusCode)
                    return true;
            }

            // Renewal uses the signed-in user's name, or the one kept in settings when no user is
            // set; network errors from the challenge request itself are not caught here.
            return (renew && await OnlineAuthentication(Portal, CurrentUser?.UserName ?? Settings.UserName, Settings.Password));
        }

        private TimeSpan GetHttpTimeout()
        {
            var timeout = TimeSpan.FromSeconds(20);
            if (DeviceService.IsConnectedFast())
            {
                timeout = TimeSpan.FromSeconds(10);
            }
            return timeout;
        }

        public bool VerifyCredentials(string userName, string password)
        {
            // User names are matched case-insensitively by lowering both sides.
            var user = _db.Users.FirstOrDefault(u => u.UserName.ToLower() == userName.ToLower());
            if (user == null)
                return false;
            // Only a matching hash sets CurrentUser; a failed check leaves any earlier user in
            // place.
            if (Validator.VerifyHashedPassword(user.PasswordHash, password))
            {
                CurrentUser = user;
                return true;
            }
            return false;
        }

        public void Logout()
        {
            CurrentUser = null;
            // Clears both the in-memory token and the saved one, so the next construction does not
            // restore it.
            Token = string.Empty;
            Settings.AuthToken = Token;
        }

        public async Task<bool> ResetDatabase()
        {
            if (await DbContextService.Reset())
            {
                // Re-reads the context the service now hands out, because Reset has deleted and
                // rebuilt the database.
                _db = DbContextService.DbContext;
                return true;
            }
            return false;
        }

        public async Task<bool> SaveUserActivities(ICollection<UserActivityLog> userActivityLogs)
        {
            try
            {
                // Store failures are logged and returned as false, not thrown.
                await UserActivityDataStore.SaveActivities(userActivityLogs);
                return true;
            }
            catch (Exception e)
            {
                LoggingService.GetLogger(GetType()).Error($"SaveAppInOut: {e}");
                return false;
            }

        }
    }
}
