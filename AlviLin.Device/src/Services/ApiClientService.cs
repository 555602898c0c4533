/*
 * Connects a device to a sync REST API over HTTP. It pulls reference data, jobs and job parts, and
 * pushes task updates, attachments, activity logs, history events and the user's location. Calls
 * go through one of two HttpClient instances. GetHttpClient and GetJobHttpClient rebuild their
 * base address from settings and the authentication service on every use, replace the clients when
 * that address changes, and apply the current bearer token. Most public methods first require
 * IsOnline and a logged-in user, and otherwise return an empty list, false or null without
 * contacting the server. Bodies are JSON through Newtonsoft; settings and serialisation come from
 * AFileService, and converters are added for each type. RequestJob is the one call that uses its
 * own short-lived client against a separate endpoint.
 */
using AlviLin.DataDomain.Common.Sync;
using System.Net.Http;
using System.Linq;
using System;
using System.Threading.Tasks;
using System.Text;
using System.Collections.Generic;
using System.Net.Http.Headers;
using AlviLin.DataDomain.Common.Models;
using Newtonsoft.Json;
using AlviLin.DataDomain.Common.Models.Abstract;
using AlviLin.DataDomain.Common.Models.JobModels;
using AlviLin.DataDomain.Common.Models.Spatial;
using AlviLin.DataDomain.Common.Models.Identity;
using System.IO;
using AlviLin.Device.Foundation;
using AlviLin.Device.Foundation.Converters;
using AlviLin.DataDomain.Common.Models.Auditing;

namespace AlviLin.Device.Services
{
    using AlviLin.Device.Interfaces;
    using AlviLin.Device.Interfaces.Logging;
    using AlviLin.Device.Models;

    /// <summary>
    /// One instance serves every client interface listed here. All of them share the two HttpClient
    /// fields and SyncApiBaseAddress, so a client reset triggered by one call also replaces the
    /// client seen by calls made through the other interfaces.
    /// </summary>
    public class ApiClientService : IApiClientService,
        IAlviLinUserApiClient,
        IWorkflowApiClient,
        IWorkstreamApiClient,
        IConfigurationApiClient,
        IJobApiClient,
        IServiceProviderApiClient,
        IDebiClient
    {
        /// <summary>
        /// Supplies the host parts (Portal and AlviLinEnvironment), the bearer Token, IsLoggedIn
        /// and CurrentUser. These are read again on each request, so a changed portal or token
        /// takes effect on the next call.
        /// </summary>
        private readonly IAuthenticationService _authenticationService;
        /// <summary>
        /// Read on every request rather than cached, except ApiVersion. Protocol, HttpTimeout, the
        /// offline flags, SyncTaskOnly, FakeGps and DebiEndpoint all act at call time.
        /// </summary>
        private readonly IAlviLinSettings _settings;
        /// <summary>
        /// The general client for reference data. ResetHttpClient can replace it at any time, so
        /// code should obtain it through GetHttpClient rather than keep a reference to it.
        /// </summary>
        private HttpClient _httpClient;
        /// <summary>
        /// The client for job traffic. GetJobHttpClient replaces it whenever the required timeout
        /// changes, because an HttpClient's Timeout cannot be changed once it has sent a request.
        /// </summary>
        private HttpClient _jobHttpClient;
        private readonly IDeviceInfoService _deviceService;
        private readonly INLogger _logger;
        /// <summary>
        /// Copied once from settings in the constructor, so a later change to the setting is not
        /// reflected here.
        /// </summary>
        protected string ApiVersion;
        public string SyncApiBaseAddress { get; set; }
        public ApiClientService(IAuthenticationService auth,
            IAlviLinLoggingService logger,
            IDeviceInfoService deviceService,
            IAlviLinSettings settings)
        {
            _authenticationService = auth;
            // The logger is keyed by the runtime type, so a subclass logs under its own type.
            _logger = logger.GetLogger(GetType());
            _deviceService = deviceService;
            _settings = settings;

            // ResetHttpClient reads _settings and _authenticationService, so it has to run after
            // both are assigned. Called earlier, it would throw a NullReferenceException.
            ResetHttpClient();
            ApiVersion = _settings.ApiVersion;
        }
        public void ResetHttpClient()
        {
            // Builds the same address as GetHttpClient and GetJobHttpClient, so their comparison
            // only matches when the portal and environment are unchanged.
            SyncApiBaseAddress = _settings.ApiProtocol + "://" + _authenticationService.Portal + "." + _authenticationService.AlviLinEnvironment + "/sync";

            // The base address ends in "/v1/" with a trailing slash. Relative routes such as
            // "Jobs/Delta" therefore resolve to ".../sync/v1/Jobs/Delta"; without the slash, Uri
            // resolution would replace the "v1" segment. HttpTimeout is taken as minutes, so 5
            // gives a 5-minute timeout.
            _httpClient = new HttpClient
            {
                BaseAddress = new Uri(this.SyncApiBaseAddress + "/v1/"),
                Timeout = TimeSpan.FromMinutes(_settings.HttpTimeout)
            };
            // The job client is rebuilt here at the base timeout, so a doubled timeout from an
            // earlier bulk call is dropped by any reset.
            _jobHttpClient = new HttpClient
            {
                BaseAddress = new Uri(this.SyncApiBaseAddress + "/v1/"),
                Timeout = TimeSpan.FromMinutes(_settings.HttpTimeout)
            };
        }
        private HttpClient GetHttpClient()
        {
            // The address is recomputed on every call, so a portal or environment switch after
            // login is noticed on the next request.
            SyncApiBaseAddress = _settings.ApiProtocol + "://" + _authenticationService.Portal + "." + _authenticationService.AlviLinEnvironment + "/sync";

            if (_httpClient.BaseAddress?.AbsoluteUri == null || !_httpClient.BaseAddress.AbsoluteUri.Contains(SyncApiBaseAddress))
            {
                ResetHttpClient();
            }

            // The token is set on each fetch because it may have been refreshed since the last
            // call. It goes into DefaultRequestHeaders, so it applies to every request sent from
            // this client instance.
            this.SetHeaders(_httpClient);
            return _httpClient;
        }

        /// <summary>
        /// Used when we are making a bulk sync api call for jobs etc
        /// Where we dont know the time it will take to complete the call
        /// </summary>
        /// <param name="moreTimeRequired"></param>
        /// <returns></returns>
        private HttpClient GetJobHttpClient(bool? moreTimeRequired = null)
        {
            // Recomputed here for the same reason as in GetHttpClient. A reset at this point also
            // rebuilds the general client.
            SyncApiBaseAddress = _settings.ApiProtocol + "://" + _authenticationService.Portal + "." + _authenticationService.AlviLinEnvironment + "/sync";

            if (_jobHttpClient.BaseAddress?.AbsoluteUri == null || !_jobHttpClient.BaseAddress.AbsoluteUri.Contains(SyncApiBaseAddress))
            {
                ResetHttpClient();
            }

            // With true, a new client is always created with double the timeout: HttpTimeout 5
            // gives 10 minutes. A new instance is needed because Timeout cannot be set on a client
            // that has already sent requests.
            if (moreTimeRequired is true)
            {
                _jobHttpClient = new HttpClient
                {
                    BaseAddress = new Uri(this.SyncApiBaseAddress + "/v1/"),
                    Timeout = TimeSpan.FromMinutes(_settings.HttpTimeout * 2)
                };
            }
            else if (_jobHttpClient.Timeout != TimeSpan.FromMinutes(_settings.HttpTimeout))
            {
                // With null or false, the client is replaced only when it still has a different
                // timeout, for example the doubled one from a previous bulk call. With HttpTimeout
                // 5, after a 10-minute client, the next plain call gets a new 5-minute client;
                // otherwise the existing instance is reused.
                _jobHttpClient = new HttpClient
                {
                    BaseAddress = new Uri(this.SyncApiBaseAddress + "/v1/"),
                    Timeout = TimeSpan.FromMinutes(_settings.HttpTimeout)
                };

            }
            // The token is applied after any replacement, so a freshly created client still
            // carries it.
            this.SetHeaders(_jobHttpClient);
            return _jobHttpClient;
        }
        /// <summary>
        /// Posts history events through the long-timeout job client. Network errors, timeouts and
        /// non-success statuses are caught and logged, and the method returns false. It also
        /// returns false when offline or logged out, so the caller sees the same result for "not
        /// sent" and "failed".
        /// </summary>
        public async Task<bool> PushJobEvents(ICollection<JobHistoryEvent> events)
        {
            bool result;
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                try
                {
                    var content = new StringContent(SerializeObject(events), Encoding.UTF8, "application/json");
                    var response = await GetJobHttpClient(moreTimeRequired: true).PostAsync("Jobs/AddHistoryEvents", content);
                    response.EnsureSuccessStatusCode();

                    result = true;
                }
                catch (Exception ex)
                {
                    _logger.Error($"PushJobEvents Failed : {ex}");
                    result = false;
                }
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Unlike PushJobEvents, nothing is caught here. A non-success status raises
        /// HttpRequestException to the caller, and false means only that the device was offline or
        /// logged out.
        /// </summary>
        public async Task<bool> PushUserActivities(ICollection<UserActivityLog> userActivities)
        {
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                var content = new StringContent(SerializeObject(userActivities), Encoding.UTF8, "application/json");
                var response = await GetJobHttpClient(moreTimeRequired: true).PostAsync("Jobs/ActivityLogs", content);
                response.EnsureSuccessStatusCode();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sends a single task through the job client at the base timeout. Any exception is logged
        /// and turned into false.
        /// </summary>
        public async Task<bool> UpdateJobTaskState(JobTask task)
        {
            bool result;
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                try
                {

                    var content = new StringContent(SerializeObject(task), Encoding.UTF8, "application/json");
                    var response = await GetJobHttpClient().PostAsync("JobItems/UpdateTaskState", content);
                    response.EnsureSuccessStatusCode();

                    result = true;
                }
                catch (Exception ex)
                {
                    _logger.Error($"UpdateJobTaskState Failed : {ex}");
                    result = false;
                }
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// The batch form of UpdateJobTaskState, posting to "UpdateTaskStates". Failures are logged
        /// under the label "UpdateJobTaskState", the same label the single-task method uses.
        /// </summary>
        public async Task<bool> UpdateJobTasksState(ICollection<JobTask> tasks)
        {
            bool result;
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                try
                {

                    var content = new StringContent(SerializeObject(tasks), Encoding.UTF8, "application/json");
                    var response = await GetJobHttpClient().PostAsync("JobItems/UpdateTaskStates", content);
                    response.EnsureSuccessStatusCode();

                    result = true;
                }
                catch (Exception ex)
                {
                    _logger.Error($"UpdateJobTaskState Failed : {ex}");
                    result = false;
                }
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// A delta pull keyed by string ids. The client's sync metadata is posted and the server
        /// returns the matching users. A non-success status throws. When offline, an empty list is
        /// returned, so an empty result does not by itself mean nothing changed.
        /// </summary>
        public async Task<ICollection<AlviLinUser>> GetUsersAsync(SyncMetaData<string>[] syncData)
        {
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                var content = new StringContent(SerializeObject(syncData), Encoding.UTF8, "application/json");
                var response = await GetHttpClient().PostAsync("AlviLinUsers/Delta", content);

                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<ICollection<AlviLinUser>>(responseString, GetSerializerSettings());
            }

            return new List<AlviLinUser>();
        }

        public async Task<ICollection<AlviLinUser>> GetUsersAsync(DateTime lastModified)
        {
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                // The "O" round-trip format puts an ISO 8601 timestamp into the path. The
                // DateTime's Kind decides the suffix: UTC gets a trailing Z, Local gets an offset,
                // Unspecified gets none. The server therefore reads whatever Kind the caller built
                // the value with.
                var url = $"AlviLinUsers/modified/{lastModified:O}";
                var response = await GetHttpClient().GetAsync(url);

                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<ICollection<AlviLinUser>>(responseString, GetSerializerSettings());
            }

            return new List<AlviLinUser>();
        }

        /// <summary>
        /// Follows the same GET-by-date pattern as GetUsersAsync: the time goes in the path, the
        /// status is checked, and the body is deserialised with the shared settings.
        /// </summary>
        public async Task<ICollection<AssetType>> GetAssetTypes(DateTime lastModified)
        {
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                var url = $"AssetTypes/modified/{lastModified:O}";
                var response = await GetHttpClient().GetAsync(url);

                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<ICollection<AssetType>>(responseString, GetSerializerSettings());
            }

            return new List<AssetType>();
        }

        /// <summary>
        /// Follows the same POST-delta pattern: the sync list is the body and the server returns
        /// changed or missing records.
        /// </summary>
        public async Task<ICollection<AssetType>> GetAssetTypesDelta(IEnumerable<SyncMetaData<long>> sync)
        {
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                var content = new StringContent(SerializeObject(sync), Encoding.UTF8, "application/json");
                var response = await GetHttpClient().PostAsync("AssetTypes/Delta", content);

                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<ICollection<AssetType>>(responseString, GetSerializerSettings());
            }

            return new List<AssetType>();
        }

        public async Task<ICollection<WorkCycle>> GetWorkCyclesDelta(IEnumerable<SyncMetaData<long>> sync)
        {
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                var content = new StringContent(SerializeObject(sync), Encoding.UTF8, "application/json");
                var response = await GetHttpClient().PostAsync("WorkCycles/Delta", content);

                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<ICollection<WorkCycle>>(responseString, GetSerializerSettings());
            }

            return new List<WorkCycle>();
        }

        public async Task<ICollection<WorkCycle>> GetWorkCycles(DateTime lastModified)
        {
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                var url = $"WorkCycles/modified/{lastModified:O}";
                var response = await GetHttpClient().GetAsync(url);

                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<ICollection<WorkCycle>>(responseString, GetSerializerSettings());
            }

            return new List<WorkCycle>();
        }

        /// <summary>
        /// Only the login state is checked, not IsOnline, so this request is sent even when
        /// WorkOffline is set or the network is down. The response is deserialised without
        /// GetSerializerSettings, so Newtonsoft's default settings apply.
        /// </summary>
        public async Task<ICollection<ControlType>> GetControlTypes()
        {
            if (_authenticationService.IsLoggedIn())
            {
                var response = await GetHttpClient().GetAsync("ControlTypes");

                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<ICollection<ControlType>>(responseString);
            }

            return new List<ControlType>();
        }

        /// <summary>
        /// Device profiles have only a delta route in this class; there is no by-date variant.
        /// </summary>
        public async Task<ICollection<DeviceProfile>> GetDeviceProfiles(
            IEnumerable<SyncMetaData<long>> profiles)
        {
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                var content = new StringContent(SerializeObject(profiles), Encoding.UTF8, "application/json");
                var response = await GetHttpClient().PostAsync("DeviceProfiles/Delta", content);

                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<ICollection<DeviceProfile>>(responseString, GetSerializerSettings());
            }

            return new List<DeviceProfile>();
        }

        public async Task<ICollection<Organisation>> GetOrganisations(DateTime lastModified)
        {
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                var url = $"organisations/modified/{lastModified:O}";
                var response = await GetHttpClient().GetAsync(url);

                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();

                // LocationConverter and ContactConverter are added to the shared settings.
                // GetOrganisationsDelta passes the same pair, so both ways of fetching
                // organisations deserialise alike.
                JsonSerializerSettings settings = GetSerializerSettings
                (
                    new JsonConverter[]
                    {
                        new LocationConverter(),
                        new ContactConverter()
                    }
                );
                return JsonConvert.DeserializeObject<ICollection<Organisation>>(responseString, settings);
            }
            return new List<Organisation>();
        }

        public async Task<ICollection<Organisation>> GetOrganisationsDelta(IEnumerable<SyncMetaData<long>> sync)
        {
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                var content = new StringContent(SerializeObject(sync), Encoding.UTF8, "application/json");
                var response = await GetHttpClient().PostAsync("Organisations/Delta", content);

                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();

                JsonSerializerSettings settings = GetSerializerSettings
                (
                    new JsonConverter[]
                    {
                        new LocationConverter(),
                        new ContactConverter()
                    }
                );
                return JsonConvert.DeserializeObject<ICollection<Organisation>>(responseString, settings);
            }
            return new List<Organisation>();
        }

        public async Task<ICollection<Workflow>> GetWorkflowsDelta(IEnumerable<SyncMetaData<long>> sync)
        {
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                var content = new StringContent(SerializeObject(sync), Encoding.UTF8, "application/json");
                var response = await GetHttpClient().PostAsync("Workflows/Delta", content);

                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<ICollection<Workflow>>(responseString, GetSerializerSettings());
            }

            return new List<Workflow>();
        }

        public async Task<ICollection<Workflow>> GetWorkflows(DateTime lastModified)
        {
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                var url = $"Workflows/modified/{lastModified:O}";
                var response = await GetHttpClient().GetAsync(url);

                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<ICollection<Workflow>>(responseString, GetSerializerSettings());
            }

            return new List<Workflow>();
        }

        public async Task<ICollection<WorkflowItem>> GetWorkflowItemsDelta(
            IEnumerable<SyncMetaData<long>> sync)
        {
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                var content = new StringContent(SerializeObject(sync), Encoding.UTF8, "application/json");
                var response = await GetHttpClient().PostAsync("WorkflowItems/Delta", content);

                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<ICollection<WorkflowItem>>(responseString, GetSerializerSettings());
            }
            return new List<WorkflowItem>();
        }

        public async Task<ICollection<WorkflowItem>> GetWorkflowItems(DateTime lastModified)
        {
            // SyncTaskOnly selects the route segment. True gives
            // "WorkflowItems/ByLastModified/<time>", and false gives
            // "WorkflowItems/modified/<time>".
            var method = _settings.SyncTaskOnly ? "ByLastModified" : "modified";
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                var url = $"WorkflowItems/{method}/{lastModified:O}";
                var response = await GetHttpClient().GetAsync(url);

                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<ICollection<WorkflowItem>>(responseString, GetSerializerSettings());
            }

            return new List<WorkflowItem>();
        }

        /// <summary>
        /// A POST that carries the workflow id list in the body and the time in the path, so the
        /// server receives both the cut-off time and the workflows of interest.
        /// </summary>
        public async Task<ICollection<WorkflowItem>> GetActiveWorkflowItems(DateTime lastModified, ICollection<long> workflowIds)
        {
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                var content = new StringContent(SerializeObject(workflowIds), Encoding.UTF8, "application/json");
                var response = await GetHttpClient().PostAsync($"WorkflowItems/active/{lastModified:O}", content);

                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<ICollection<WorkflowItem>>(responseString, GetSerializerSettings());
            }

            return new List<WorkflowItem>();
        }

        public async Task<ICollection<WorkflowTaskRule>> GetWorkflowTaskRulesDelta(
            IEnumerable<SyncMetaData<long>> sync)
        {
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                var content = new StringContent(SerializeObject(sync), Encoding.UTF8, "application/json");
                // This route is "Delta2", unlike the "Delta" used by the other types. All three
                // rule fetches add WorkflowItemConverter when deserialising.
                var response = await GetHttpClient().PostAsync("WorkflowTaskRules/Delta2", content);

                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<ICollection<WorkflowTaskRule>>(
                    responseString,
                    GetSerializerSettings(new JsonConverter[] { new WorkflowItemConverter() }));
            }

            return new List<WorkflowTaskRule>();
        }

        public async Task<ICollection<WorkflowTaskRule>> GetWorkflowTaskRules(DateTime lastModified)
        {
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                var url = $"WorkflowTaskRules/modified/{lastModified:O}";
                var response = await GetHttpClient().GetAsync(url);

                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<ICollection<WorkflowTaskRule>>(
                    responseString,
                    GetSerializerSettings(new JsonConverter[] { new WorkflowItemConverter() }));
            }

            return new List<WorkflowTaskRule>();
        }

        /// <summary>
        /// The same shape as GetActiveWorkflowItems: workflow ids in the body, the time in the
        /// path, and rules deserialised with WorkflowItemConverter.
        /// </summary>
        public async Task<ICollection<WorkflowTaskRule>> GetActiveWorkflowTaskRules(
            DateTime lastModified,
            ICollection<long> workflowIds)
        {
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                var content = new StringContent(SerializeObject(workflowIds), Encoding.UTF8, "application/json");

                var url = $"WorkflowTaskRules/active/{lastModified:O}";
                var response = await GetHttpClient().PostAsync(url, content);

                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<ICollection<WorkflowTaskRule>>(
                    responseString,
                    GetSerializerSettings(new JsonConverter[] { new WorkflowItemConverter() }));
            }

            return new List<WorkflowTaskRule>();
        }

        public async Task<ICollection<PrePopulationAttribute>> GetPrePopulationAttributesDelta(
            IEnumerable<SyncMetaData<long>> sync)
        {
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                var content = new StringContent(SerializeObject(sync), Encoding.UTF8, "application/json");
                var response = await GetHttpClient().PostAsync("PrePopulationAttributes/Delta", content);

                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<ICollection<PrePopulationAttribute>>(responseString, GetSerializerSettings());
            }

            return new List<PrePopulationAttribute>();
        }

        public async Task<ICollection<PrePopulationAttribute>> GetPrePopulationAttributes(DateTime lastModified)
        {
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                var url = $"PrePopulationAttributes/modified/{lastModified:O}";
                var response = await GetHttpClient().GetAsync(url);

                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<ICollection<PrePopulationAttribute>>(responseString, GetSerializerSettings());
            }

            return new List<PrePopulationAttribute>();
        }

        public async Task<ICollection<Workstream>> GetWorkstreamsDelta(IEnumerable<SyncMetaData<long>> sync)
        {
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                var content = new StringContent(SerializeObject(sync), Encoding.UTF8, "application/json");
                var response = await GetHttpClient().PostAsync("Workstreams/Delta", content);

                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<ICollection<Workstream>>(responseString, GetSerializerSettings());
            }

            return new List<Workstream>();
        }

        public async Task<ICollection<Workstream>> GetWorkstreams(DateTime lastModified)
        {
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                var url = $"Workstreams/modified/{lastModified:O}";
                var response = await GetHttpClient().GetAsync(url);

                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<ICollection<Workstream>>(responseString, GetSerializerSettings());
            }

            return new List<Workstream>();
        }


        public async Task<ICollection<ValidValueList>> GetOptionLists(DateTime lastModified)
        {
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                var url = $"OptionLists/modified/{lastModified:O}";
                var response = await GetHttpClient().GetAsync(url);

                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<ICollection<ValidValueList>>(
                    responseString,
                    GetSerializerSettings());
            }

            return new List<ValidValueList>();
        }

        public async Task<ICollection<ValidValueList>> GetOptionListsDelta(IEnumerable<SyncMetaData<long>> sync)
        {
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                var content = new StringContent(SerializeObject(sync), Encoding.UTF8, "application/json");
                var response = await GetHttpClient().PostAsync("OptionLists/Delta", content);

                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<ICollection<ValidValueList>>(
                    responseString,
                    GetSerializerSettings());
            }

            return new List<ValidValueList>();
        }

        public async Task<ICollection<GlobalAttribute>> GetGlobalAttributesDelta(IEnumerable<SyncMetaData<long>> sync)
        {
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                var content = new StringContent(SerializeObject(sync), Encoding.UTF8, "application/json");
                var response = await GetHttpClient().PostAsync("GlobalAttributes/Delta", content);

                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<ICollection<GlobalAttribute>>(
                    responseString,
                    GetSerializerSettings());
            }

            return new List<GlobalAttribute>();
        }

        public async Task<ICollection<InputValidationRule>> GetInputValidationRulesDelta(IEnumerable<SyncMetaData<long>> sync)
        {
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                var content = new StringContent(SerializeObject(sync), Encoding.UTF8, "application/json");
                var response = await GetHttpClient().PostAsync("ValidationRules/Delta", content);

                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<ICollection<InputValidationRule>>(
                    responseString,
                    GetSerializerSettings());
            }

            return new List<InputValidationRule>();
        }

        public async Task<ICollection<InputValidationRule>> GetInputValidationRules(DateTime lastModified)
        {
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                var url = $"ValidationRules/modified/{lastModified:O}";
                var response = await GetHttpClient().GetAsync(url);

                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<ICollection<InputValidationRule>>(
                    responseString,
                    GetSerializerSettings());
            }

            return new List<InputValidationRule>();
        }

        public async Task<ICollection<GlobalAttribute>> GetGlobalAttributes(DateTime lastModified)
        {
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                var url = $"GlobalAttributes/modified/{lastModified:O}";
                var response = await GetHttpClient().GetAsync(url);

                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<ICollection<GlobalAttribute>>(
                    responseString,
                    GetSerializerSettings());
            }

            return new List<GlobalAttribute>();
        }

        /// <summary>
        /// From here on, job deltas use the job client with the doubled timeout, since these
        /// responses can be large.
        /// </summary>
        public async Task<ICollection<Job>> GetJobsDelta(IEnumerable<SyncMetaData<Guid>> sync)
        {
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                var content = new StringContent(SerializeObject(sync), Encoding.UTF8, "application/json");
                var response = await GetJobHttpClient(moreTimeRequired: true).PostAsync("Jobs/Delta", content);

                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<ICollection<Job>>(
                    responseString,
                    GetSerializerSettings());
            }
            return new List<Job>();
        }

        public async Task<ICollection<JobItem>> GetJobItemsDelta(IEnumerable<SyncMetaData<Guid>> sync)
        {
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                var content = new StringContent(SerializeObject(sync), Encoding.UTF8, "application/json");
                var response = await GetJobHttpClient(moreTimeRequired: true).PostAsync("JobItems/Delta", content);

                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();

                // JobItemConverter is passed so that the JobItem collection is read through it.
                // GetJobTaskItemsDelta and the note methods use the same converter.
                var taskConverter = new JobItemConverter();

                return JsonConvert.DeserializeObject<ICollection<JobItem>>(
                    responseString,
                    GetSerializerSettings(new JsonConverter[] { taskConverter }));
            }

            return new List<JobItem>();
        }

        /// <summary>
        /// Combines a time in the path with a body listing job sync metadata. The single-argument
        /// overload sends an empty list here.
        /// </summary>
        public async Task<ICollection<JobItem>> GetJobItems(DateTime lastModified, IEnumerable<SyncMetaData<Guid>> jobs)
        {
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                var taskConverter = new JobItemConverter();
                var url = $"JobItems/modified/{lastModified:O}";

                var content = new StringContent(SerializeObject(jobs), Encoding.UTF8, "application/json");
                var response = await GetJobHttpClient(moreTimeRequired: true).PostAsync(url, content);

                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<ICollection<JobItem>>(
                    responseString,
                    GetSerializerSettings(new JsonConverter[] { taskConverter }));
            }

            return new List<JobItem>();
        }

        public async Task<ICollection<JobLocation>> GetJobLocationsDelta(IEnumerable<SyncMetaData<Guid>> sync)
        {
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                var content = new StringContent(SerializeObject(sync), Encoding.UTF8, "application/json");
                var response = await GetJobHttpClient(moreTimeRequired: true).PostAsync("JobLocations/Delta", content);

                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();

                JsonSerializerSettings settings = GetSerializerSettings(new JsonConverter[] { new LocationConverter() });
                return JsonConvert.DeserializeObject<ICollection<JobLocation>>(responseString, settings);
            }
            return new List<JobLocation>();
        }

        public async Task<ICollection<JobContact>> GetJobContactsDelta(IEnumerable<SyncMetaData<Guid>> sync)
        {
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                var content = new StringContent(SerializeObject(sync), Encoding.UTF8, "application/json");
                var response = await GetJobHttpClient(moreTimeRequired: true).PostAsync("JobContacts/Delta", content);

                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();

                JsonSerializerSettings settings = GetSerializerSettings(new JsonConverter[] { new ContactConverter() });
                return JsonConvert.DeserializeObject<ICollection<JobContact>>(responseString, settings);
            }
            return new List<JobContact>();
        }

        /// <summary>
        /// Posts to "DeltaByUser" rather than "Delta". GetJobAssets below posts the same kind of
        /// list to the bare "JobAssets" route.
        /// </summary>
        public async Task<ICollection<Asset>> GetJobAssetsDelta(IEnumerable<SyncMetaData<Guid>> sync)
        {
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                var content = new StringContent(SerializeObject(sync), Encoding.UTF8, "application/json");
                var response = await GetJobHttpClient(moreTimeRequired: true).PostAsync("JobAssets/DeltaByUser", content);

                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<ICollection<Asset>>(
                    responseString,
                    GetSerializerSettings());
            }

            return new List<Asset>();
        }

        public async Task<ICollection<Asset>> GetJobAssets(IEnumerable<SyncMetaData<Guid>> sync)
        {
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                var content = new StringContent(SerializeObject(sync), Encoding.UTF8, "application/json");
                var response = await GetJobHttpClient(moreTimeRequired: true).PostAsync("JobAssets", content);

                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<ICollection<Asset>>(
                    responseString,
                    GetSerializerSettings());
            }

            return new List<Asset>();
        }

        public async Task<ICollection<AssetAttribute>> GetJobAssetAttributesOld(DateTime lastAttrModified,
            IEnumerable<SyncMetaData<Guid>> sync)
        {
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                // Unless the value is MinValue, the window is moved one minute earlier. A saved
                // time of 10:30:00 becomes 10:29:00, so attributes stamped just before it are
                // requested again. The MinValue guard keeps AddMinutes(-1) from throwing
                // ArgumentOutOfRangeException.
                if (lastAttrModified > DateTime.MinValue)
                {
                    lastAttrModified = lastAttrModified.AddMinutes(-1);
                }
                var url = $"JobAssets/Attributes/{lastAttrModified:O}";
                var content = new StringContent(SerializeObject(sync), Encoding.UTF8, "application/json");
                var response = await GetJobHttpClient(moreTimeRequired: true).PostAsync(url, content);

                response.EnsureSuccessStatusCode();
                var stringData = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<ICollection<AssetAttribute>>(stringData, GetSerializerSettings());
            }
         
            return new List<AssetAttribute>();
        }

        /// <summary>
        /// Same request as GetJobAssetAttributesOld, but the response is read as soon as headers
        /// arrive. The request, content and response are all disposed after use, and an empty body
        /// yields an empty list instead of null.
        /// </summary>
        public async Task<ICollection<AssetAttribute>> GetJobAssetAttributes(
            DateTime lastAttrModified,
            IEnumerable<SyncMetaData<Guid>> assets)
        {
            ICollection<AssetAttribute> arrResults = new List<AssetAttribute>();

            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                // The same one-minute step back and MinValue guard as in the Old variant.
                if (lastAttrModified > DateTime.MinValue)
                {
                    lastAttrModified = lastAttrModified.AddMinutes(-1);
                }

                var url = $"JobAssets/Attributes/{lastAttrModified:O}";

                string strResponse = "";
                // A new HttpRequestMessage is built on every call because a request message can be
                // sent only once.
                using (var request = new HttpRequestMessage(HttpMethod.Post, url))
                {
                    using (var httpContent = new StringContent(SerializeObject(assets), Encoding.UTF8, "application/json"))
                    {
                        request.Content = httpContent;

                        // With ResponseHeadersRead, SendAsync completes once headers arrive, and
                        // the body is read by ReadAsStringAsync afterwards. ConfigureAwait(false)
                        // lets the rest of the method continue without the captured context.
                        using (var response = await GetJobHttpClient(moreTimeRequired: true)
                            .SendAsync(request, HttpCompletionOption
                            .ResponseHeadersRead)
                            .ConfigureAwait(false))
                        {
                            response.EnsureSuccessStatusCode();

                            strResponse = await response.Content.ReadAsStringAsync();
                        }
                    }
                }

                // DeserializeObject on an empty string returns null. Skipping it keeps the empty
                // list created at the start as the result.
                if (!string.IsNullOrEmpty(strResponse))
                {
                    arrResults = JsonConvert.DeserializeObject<ICollection<AssetAttribute>>(strResponse, GetSerializerSettings());
                }
            }

            return arrResults;
        }

        /// <summary>
        /// Writes compact JSON as UTF-8 without a byte order mark into a stream the caller owns.
        /// The last StreamWriter argument leaves the stream open. Flush moves the writer's buffer
        /// into the stream, and the stream's position is left at the end, so a reader has to rewind
        /// first. It uses a plain JsonSerializer, not the shared settings.
        /// </summary>
        public static void SerializeJsonIntoStream(object value, Stream stream)
        {
            using (var sw = new StreamWriter(stream, new UTF8Encoding(false), 1024, true))
            using (var jtw = new JsonTextWriter(sw) { Formatting = Newtonsoft.Json.Formatting.None })
            {
                var js = new JsonSerializer();
                js.Serialize(jtw, value);
                jtw.Flush();
            }
        }

        public async Task<ICollection<JobAttribute>> GetJobAttributesDelta(IEnumerable<SyncMetaData<Guid>> sync)
        {
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                var content = new StringContent(SerializeObject(sync), Encoding.UTF8, "application/json");
                var response = await GetJobHttpClient(moreTimeRequired: true).PostAsync("JobAttributes/Delta", content);

                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<ICollection<JobAttribute>>(
                    responseString,
                    GetSerializerSettings());
            }

            return new List<JobAttribute>();
        }

        /// <summary>
        /// Unlike the other job deltas, this one uses the job client at the base timeout, not the
        /// doubled one.
        /// </summary>
        public async Task<ICollection<JobTaskItem>> GetJobTaskItemsDelta(IEnumerable<SyncMetaData<Guid>> sync)
        {
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                var content = new StringContent(SerializeObject(sync), Encoding.UTF8, "application/json");
                var response = await GetJobHttpClient().PostAsync("JobTaskItems/Delta", content);

                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<ICollection<JobTaskItem>>(
                    responseString,
                    GetSerializerSettings(new JsonConverter[] { new JobItemConverter() }));
            }

            return new List<JobTaskItem>();
        }

        /// <summary>
        /// Reads the whole body into a string before deserialising, with JobItemConverter.
        /// GetJobTaskItems below streams the modifiedV2 route instead.
        /// </summary>
        public async Task<ICollection<JobTaskItem>> GetJobTaskItemsOld(DateTime lastModified)
        {
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                var url = $"JobTaskItems/modified/{lastModified:O}";
                var response = await GetJobHttpClient(moreTimeRequired: true).GetAsync(url);

                response.EnsureSuccessStatusCode();
                
                var responseString = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<ICollection<JobTaskItem>>(
                    responseString,
                    GetSerializerSettings(new JsonConverter[] { new JobItemConverter() }));
            }

            return new List<JobTaskItem>();
        }

        /// <summary>
        /// Streams the response instead of loading it whole. Each top-level object in the token
        /// stream is deserialised as a JobTaskItem, so the enclosing array's start token is simply
        /// skipped. GetStreamAsync throws on a non-success status.
        /// </summary>
        public async Task<ICollection<JobTaskItem>> GetJobTaskItems(DateTime lastModified)
        {
            var arrResults = new List<JobTaskItem>();

            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                var url = $"JobTaskItems/modifiedV2/{lastModified:O}";

                // This serializer has default settings and no JobItemConverter, unlike
                // GetJobTaskItemsOld, so items are read with Newtonsoft defaults.
                var serializer = new JsonSerializer();

                var stream = await GetJobHttpClient(moreTimeRequired: true).GetStreamAsync(url)
                          .ConfigureAwait(false);
                try
                {
                    using (var sr = new StreamReader(stream))
                    using (var reader = new JsonTextReader(sr))
                    {
                        while (reader.Read())
                        {
                            // deserialize only when there's "{" character in the stream
                            if (reader.TokenType == JsonToken.StartObject)
                            {
                                // Deserialize advances the reader past the end of the object.
                                // Nested objects inside an item are consumed with it and never
                                // seen here as separate StartObject tokens.
                                var todoItem = serializer.Deserialize<JobTaskItem>(reader);
                                arrResults.Add(todoItem);
                            }
                        }
                    }
                }
                finally
                {
                    // Disposing the StreamReader already closes this stream. This second dispose
                    // also covers a failure while creating the readers.
                    stream?.Dispose();
                }
            }
            return arrResults;
        }

        /// <summary>
        /// The job pulls by date: what changed on the server since lastModified, through the job
        /// client with the doubled timeout.
        /// </summary>
        private async Task<ICollection<T>> GetJobDataModified<T>(string route, DateTime lastModified, params JsonConverter[] converters)
        {
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                // The route gets "/modified/" and the "O" time appended. For example, "JobNotes"
                // becomes "JobNotes/modified/<time>". With no converters, an empty array is passed
                // to GetSerializerSettings.
                var response = await GetJobHttpClient(moreTimeRequired: true).GetAsync($"{route}/modified/{lastModified:O}");

                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<ICollection<T>>(responseString, GetSerializerSettings(converters));
            }

            return new List<T>();
        }

        /// <summary>
        /// Each of these wrappers picks a route and the converters for its type. All of them share
        /// the online, login and long-timeout behaviour of GetJobDataModified.
        /// </summary>
        public Task<ICollection<Job>> GetJobs(DateTime lastModified) => GetJobDataModified<Job>("Jobs", lastModified);

        public Task<ICollection<JobLocation>> GetJobLocations(DateTime lastModified) => GetJobDataModified<JobLocation>("JobLocations", lastModified, new LocationConverter());

        public Task<ICollection<JobContact>> GetJobContacts(DateTime lastModified) => GetJobDataModified<JobContact>("JobContacts", lastModified, new ContactConverter());

        public Task<ICollection<JobAttribute>> GetJobAttributes(DateTime lastModified) => GetJobDataModified<JobAttribute>("JobAttributes", lastModified);

        /// <summary>
        /// Notes use the "JobNotes" route and the same three converters as GetJobNotesDelta and
        /// AddJobAttachment, so notes deserialise alike whichever way they are fetched.
        /// </summary>
        public Task<ICollection<JobTaskNote>> GetJobTaskNotes(DateTime lastModified) => GetJobDataModified<JobTaskNote>("JobNotes", lastModified, new MediaConverter(), new JobItemConverter(), new NoteConverter());

        public Task<ICollection<Asset>> GetJobAssets(DateTime lastModified) => GetJobDataModified<Asset>("JobAssets", lastModified);

        /// <summary>
        /// Job items changed since lastModified, for all jobs (no job list is sent).
        /// </summary>
        public Task<ICollection<JobItem>> GetJobItems(DateTime lastModified) => GetJobItems(lastModified, new List<SyncMetaData<Guid>>());

        /// <summary>
        /// Wraps each id in a SyncMetaData with only Id set and every other field at its default,
        /// then calls the streaming GetJobAssetAttributes overload.
        /// </summary>
        public Task<ICollection<AssetAttribute>> GetJobAssetAttributes(DateTime lastAttrModified, IEnumerable<Guid> assetIds) =>
            GetJobAssetAttributes(lastAttrModified, assetIds.Select(id => new SyncMetaData<Guid> { Id = id }).ToList());

        public async Task<ICollection<JobTaskNote>> GetJobNotesDelta(IEnumerable<SyncMetaData<Guid>> sync)
        {
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                var content = new StringContent(SerializeObject(sync), Encoding.UTF8, "application/json");
                var response = await GetJobHttpClient(moreTimeRequired: true).PostAsync("JobNotes/Delta", content);

                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<ICollection<JobTaskNote>>(
                    responseString,
                    GetSerializerSettings(new JsonConverter[] { new MediaConverter(), new JobItemConverter(), new NoteConverter() }));
            }

            return new List<JobTaskNote>();
        }

        /// <summary>
        /// Reduces each item in place before upload, so the caller's objects hold the reduced stubs
        /// afterwards. The whole collection is then sent in a single PUT through the long-timeout
        /// client. Exceptions are logged and rethrown, and false means only offline or logged out.
        /// </summary>
        public async Task<bool> UpdateJobTasksByBatch(ICollection<JobItem> jobItems)
        {
            try
            {
                if (IsOnline() && _authenticationService.IsLoggedIn())
                {
                    foreach (JobItem item in jobItems)
                    {
                        item.WorkflowItem_Id = item.WorkflowItem_Id;

                        // The type checks run in order and the first match wins. The WorkflowItem
                        // is replaced with a new instance of the same type carrying only its Id. A
                        // null WorkflowItem, or one of any other type, is sent unchanged.
                        if (item.WorkflowItem is WorkflowTaskSet)
                        {
                            item.WorkflowItem = new WorkflowTaskSet { Id = item.WorkflowItem.Id };
                        }
                        else if (item.WorkflowItem is WorkflowTask)
                        {
                            item.WorkflowItem = new WorkflowTask() { Id = item.WorkflowItem.Id };
                        }
                        else if (item.WorkflowItem is WorkflowBulkTask)
                        {
                            item.WorkflowItem = new WorkflowBulkTask() { Id = item.WorkflowItem.Id };
                        }
                        else if (item.WorkflowItem is WorkflowCustomTask)
                        {
                            item.WorkflowItem = new WorkflowCustomTask() { Id = item.WorkflowItem.Id };
                        }

                        // Empties the JobTasks collection of the task's set on the caller's
                        // object, so the serialised task carries its set without the list of tasks
                        // inside it.
                        if (item is JobTask task1)
                        {
                            task1.JobTaskSet?.JobTasks?.Clear();
                        }

                        // Prefers the logged-in user's Id and falls back to the job's existing
                        // ModifiedBy when that Id is null. The chosen value becomes the job's
                        // ModifiedBy and OutcomeById and the item's ModifiedBy, so OutcomeById
                        // always names the uploading user.
                        var userId = _authenticationService.CurrentUser.Id ?? item.Job.ModifiedBy;

                        // Replaces the job with a copy holding only the listed fields; every other
                        // Job property is left at its default in the payload. JobAttributes is
                        // passed over as the same reference.
                        item.Job = new Job
                        {
                            Id = item.Job.Id,
                            CurrentStatusId = item.Job.CurrentStatusId,
                            AssignedUserId = item.Job.AssignedUserId,
                            ModifiedTime = item.Job.ModifiedTime,
                            ModifiedBy = userId,
                            WorkflowId = item.Job.WorkflowId,
                            WorkstreamId = item.Job.WorkstreamId,
                            JobAttributes = item.Job.JobAttributes,
                            Outcome = item.Job.Outcome,
                            OutcomeById = userId,
                            OutcomeTime = item.Job.OutcomeTime,
                            CurrentStatusModifiedTime = item.Job.CurrentStatusModifiedTime
                        };
                        item.ModifiedBy = userId;

                        if (item.TaskItems != null)
                        {
                            foreach (var taskItem in item.TaskItems)
                            {
                                if (taskItem.ValidValueList != null)
                                {
                                    // Option lists and control types are reduced to their Id; the
                                    // option list also gets a new, default AlviLinVersion.
                                    taskItem.ValidValueList = new ValidValueList()
                                    {
                                        Id = taskItem.ValidValueList.Id,
                                        Version = new AlviLinVersion(),
                                    };
                                }
                                if (taskItem.DisplayedControlType != null)
                                {
                                    taskItem.DisplayedControlType = new ControlType() { Id = taskItem.DisplayedControlType.Id };
                                }
                            }
                        }
                    }

                    // Serialised with the shared settings, unlike the delta request bodies, which
                    // use the single-argument SerializeObject.
                    var payload = SerializeObject(jobItems, GetSerializerSettings());
                    var content = new StringContent(payload, Encoding.UTF8, "application/json");
                    var response = await GetJobHttpClient(moreTimeRequired: true).PutAsync($"JobItems/BatchUpdate", content);

                    response.EnsureSuccessStatusCode();
                    return true;
                }
            }
            catch (Exception ex)
            {
                // The failure is logged and then rethrown, so callers see the exception rather
                // than false, unlike PushJobEvents.
                _logger.Error($"UpdateJobTasksByBatch >> {ex}");
                throw;
            }
            return false;
        }

        /// <summary>
        /// The single-item form of UpdateJobTasksByBatch with the same in-place reduction. It is
        /// sent as a PUT to "JobItems/{Id}" through the job client at the base timeout, not the
        /// doubled one.
        /// </summary>
        public async Task<bool> UpdateJobTasks(JobItem task)
        {
            try
            {
                if (IsOnline() && _authenticationService.IsLoggedIn())
                {
                    task.WorkflowItem_Id = task.WorkflowItem_Id;
                    if (task.WorkflowItem is WorkflowTaskSet)
                    {
                        task.WorkflowItem = new WorkflowTaskSet { Id = task.WorkflowItem.Id };
                    }
                    else if (task.WorkflowItem is WorkflowTask)
                    {
                        task.WorkflowItem = new WorkflowTask() { Id = task.WorkflowItem.Id };
                    }
                    else if (task.WorkflowItem is WorkflowBulkTask)
                    {
                        task.WorkflowItem = new WorkflowBulkTask() { Id = task.WorkflowItem.Id };
                    }
                    else if (task.WorkflowItem is WorkflowCustomTask)
                    {
                        task.WorkflowItem = new WorkflowCustomTask() { Id = task.WorkflowItem.Id };
                    }
                    if (task is JobTask task1)
                    {
                        task1.JobTaskSet?.JobTasks?.Clear();
                    }

                    var userId = _authenticationService.CurrentUser.Id ?? task.Job.ModifiedBy;

                    task.Job = new Job
                    {
                        Id = task.Job.Id,
                        CurrentStatusId = task.Job.CurrentStatusId,
                        AssignedUserId = task.Job.AssignedUserId,
                        ModifiedTime = task.Job.ModifiedTime,
                        ModifiedBy = userId,
                        WorkflowId = task.Job.WorkflowId,
                        WorkstreamId = task.Job.WorkstreamId,
                        JobAttributes = task.Job.JobAttributes,
                        Outcome = task.Job.Outcome,
                        OutcomeById = userId,
                        OutcomeTime = task.Job.OutcomeTime,
                        CurrentStatusModifiedTime = task.Job.CurrentStatusModifiedTime
                    };
                    task.ModifiedBy = userId;

                    if (task.TaskItems != null)
                    {
                        foreach (var taskItem in task.TaskItems)
                        {
                            if (taskItem.ValidValueList != null)
                            {
                                taskItem.ValidValueList = new ValidValueList()
                                {
                                    Id = taskItem.ValidValueList.Id,
                                    Version = new AlviLinVersion(),
                                };
                            }
                            if (taskItem.DisplayedControlType != null)
                            {
                                taskItem.DisplayedControlType = new ControlType() { Id = taskItem.DisplayedControlType.Id };
                            }
                        }
                    }

                    var payload = SerializeObject(task, GetSerializerSettings());
                    var content = new StringContent(payload, Encoding.UTF8, "application/json");
                    var response = await GetJobHttpClient().PutAsync($"JobItems/{task.Id}", content);

                    response.EnsureSuccessStatusCode();

                    // This line is reached only after EnsureSuccessStatusCode has passed, so it
                    // returns true.
                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception ex)
            {
                // Records the job id, task key, name and task id, so the failing item can be found
                // from the log; the exception is then rethrown.
                _logger.Error($"UpdateJobTasks >> {ex} >>\n PAYLOAD >>\n Job: {task.JobId} || Task: {task.TaskKey} - {task.Name} - {task.Id}");
                throw;
            }

            return false;
        }

        public async Task<JobTaskNote> AddJobAttachment(JobItem task, JobTaskNote note)
        {
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                // Sets JobItem on the caller's note before serialising, so the body includes the
                // whole task. The route takes its ids from task.Job.Id and task.Id.
                note.JobItem = task;

                var content = new StringContent(SerializeObject(note, GetSerializerSettings()), Encoding.UTF8, "application/json");
                var response = await GetJobHttpClient().PostAsync($"JobNotes/{task.Job.Id}/Task/{task.Id}", content);

                // A non-success status does not throw here. It returns null, the same as being
                // offline, so callers cannot tell the two apart.
                if (response.IsSuccessStatusCode)
                {
                    var responseString = await response.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<JobTaskNote>(responseString, GetSerializerSettings(new JsonConverter[] { new JobItemConverter(), new MediaConverter(), new NoteConverter() }));
                }
            }

            return null;
        }

        /// <summary>
        /// The job id comes from the caller and the task id from note.JobItemId. A non-success
        /// status throws.
        /// </summary>
        public async Task<bool> UpdateJobAttachment(string jobId, JobTaskNote note)
        {
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                var content = new StringContent(SerializeObject(note, GetSerializerSettings()), Encoding.UTF8, "application/json");
                var response = await GetJobHttpClient().PutAsync($"JobNotes/{jobId}/Task/{note.JobItemId}", content);

                response.EnsureSuccessStatusCode();

                return true;
            }
            return false;
        }

        /// <summary>
        /// Sends every note in one PUT to "JobNotes" through the job client at the base timeout.
        /// </summary>
        public async Task<bool> UpdateJobAttachments(ICollection<JobTaskNote> notes)
        {
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                var content = new StringContent(SerializeObject(notes, GetSerializerSettings()), Encoding.UTF8, "application/json");
                var response = await GetJobHttpClient().PutAsync($"JobNotes", content);

                response.EnsureSuccessStatusCode();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses _httpClient directly rather than GetHttpClient, so the address is not checked and
        /// the token is not refreshed for this call. Only IsOnline is tested, and GetStringAsync
        /// throws on a non-success status.
        /// </summary>
        public async Task<string> GetLogoUrl()
        {
            if (IsOnline())
            {
                return await _httpClient.GetStringAsync("ServiceProvider/LogoUrl");
            }

            return null;
        }

        #region private methods
        /// <summary>
        /// Overwrites the Authorization header on the client's defaults with "Bearer" plus the
        /// current token; it affects every later request from that client instance.
        /// </summary>
        private void SetHeaders(HttpClient client)
        {
            var authenticationHeader = new AuthenticationHeaderValue("Bearer", _authenticationService.Token);
            client.DefaultRequestHeaders.Authorization = authenticationHeader;
        }

        #endregion


        /// <summary>
        /// Requires both device connectivity, passing RequireFastMobileConnection through, and
        /// WorkOffline being off. With WorkOffline set, this returns false whatever the network
        /// state.
        /// </summary>
        public bool IsOnline()
        {
            return _deviceService.IsOnline(_settings.RequireFastMobileConnection) && !_settings.WorkOffline;
        }

        /// <summary>
        /// A null user falls back to CurrentUser. Only the GeoPoint is sent, as a PUT to
        /// "AlviLinUsers/{id}/UpdateLocation". The status is returned instead of thrown.
        /// </summary>
        public async Task<bool> UpdateUserLocationAsync(AlviLinUser user, GeoPoint gps)
        {
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                if (user == null)
                {
                    user = _authenticationService.CurrentUser;
                }

                var content = new StringContent(SerializeObject(gps, GetSerializerSettings()), Encoding.UTF8, "application/json");
                var response = await GetHttpClient().PutAsync("AlviLinUsers/" + user.Id + "/UpdateLocation", content);

                return response.IsSuccessStatusCode;
            }

            return false;
        }

        /// <summary>
        /// Sends one task item as a PUT under its parent task's route through the job client at the
        /// base timeout. A non-success status throws.
        /// </summary>
        public async Task<bool> UpdateJobTaskItem(string taskId, JobTaskItem item)
        {
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                var body = SerializeObject(item, GetSerializerSettings());
                var content = new StringContent(body, Encoding.UTF8, "application/json");
                var response = await GetJobHttpClient().PutAsync($"JobItems/{taskId}/TaskItem/{item.Id}", content);

                response.EnsureSuccessStatusCode();

                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Delegates to AFileService so that this class and file storage share one serializer
        /// configuration. A null converters argument is the default.
        /// </summary>
        public JsonSerializerSettings GetSerializerSettings(JsonConverter[] converters = null)
        {
            return AFileService.GetSerializerSettings(converters);
        }

        /// <summary>
        /// With no settings, the single-argument AFileService overload is used. Most request bodies
        /// in this class take that path; only the uploads of task, note, task item and location
        /// pass settings.
        /// </summary>
        public string SerializeObject(object target, JsonSerializerSettings settings = null)
        {
            if (settings == null)
            {
                return AFileService.SerializeObject(target);
            }
            else
            {
                return AFileService.SerializeObject(target, settings);
            }
        }

        /// <summary>
        /// Checks online and login first, then rejects a null user or GeoPoint with false before
        /// building the DebiRequest.
        /// </summary>
        public async Task<bool> RequestJob(AlviLinUser user, GeoPoint gps)
        {
            if (IsOnline() && _authenticationService.IsLoggedIn())
            {
                if (user == null || gps == null)
                {
                    return false;
                }

                var debiRequest = new DebiRequest(user, gps);

                try
                {
                    // FakeGps is read as "latitude,longitude": "51.5, -0.12" gives latitude 51.5
                    // and longitude -0.12, written into a new Location dictionary. A value with no
                    // comma leaves the location from the constructor. Parts after the second are
                    // ignored, and parse errors are swallowed with the original location kept.
                    if (!string.IsNullOrEmpty(_settings.FakeGps))
                    {
                        string[] strSeparated = _settings.FakeGps.Split(',');
                        if (strSeparated.Length > 1)
                        {
                            var latitude = Double.Parse(strSeparated[0].Trim());
                            var longitude = Double.Parse(strSeparated[1].Trim());
                            debiRequest.Location = new Dictionary<string, double>();
                            debiRequest.Location.Add("latitude", latitude);
                            debiRequest.Location.Add("longitude", longitude);
                        }
                    }
                }
                catch
                {

                }

                // A separate client, created and disposed on each call, with DebiEndpoint as its
                // base and a fixed 2-minute timeout. It is given no Authorization header, and
                // posting to "" targets the base address itself.
                using (var debiClient = new HttpClient())
                {
                    debiClient.BaseAddress = new Uri(_settings.DebiEndpoint);
                    debiClient.Timeout = TimeSpan.FromMinutes(2);
                    var payload = SerializeObject(debiRequest);
                    var content = new StringContent(payload, Encoding.UTF8, "application/json");
                    var response = await debiClient.PostAsync("", content);

                    // A non-success status throws to the caller; true is returned only after a
                    // successful response.
                    response.EnsureSuccessStatusCode();
                    return true;
                }
            }

            return false;
        }
    }
}
