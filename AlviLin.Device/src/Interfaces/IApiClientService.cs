/*
 * Combines all the remote API client contracts into one service. Consumers take one dependency and
 * get configuration, user, workflow, workstream, job, service-provider and Debi calls. On top of
 * these it adds an online check and an HttpClient reset. It also adds pushes for job history
 * events, task states and user activities, each returning success as a bool. GetSerializerSettings
 * lets callers pass extra JSON converters, and the converters default to null.
 */
using AlviLin.DataDomain.Common.Models;
using AlviLin.DataDomain.Common.Models.Auditing;
using AlviLin.DataDomain.Common.Models.Identity;
using AlviLin.DataDomain.Common.Models.JobModels;
using AlviLin.DataDomain.Common.Models.Spatial;
using AlviLin.DataDomain.Common.Sync;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AlviLin.Device.Interfaces
{
    public interface IDebiClient
    {
        Task<bool> RequestJob(AlviLinUser user, GeoPoint gps);
    }

    public interface IApiClientService : IConfigurationApiClient, IAlviLinUserApiClient, IWorkflowApiClient, IWorkstreamApiClient, IJobApiClient, IServiceProviderApiClient, IDebiClient
    {
        bool IsOnline();
        void ResetHttpClient();

        Task<bool> PushJobEvents(ICollection<JobHistoryEvent> events);
        Task<bool> UpdateJobTaskState(JobTask task);
        Task<bool> UpdateJobTasksState(ICollection<JobTask> tasks);
        JsonSerializerSettings GetSerializerSettings(JsonConverter[] converters = null);
        Task<bool> PushUserActivities(ICollection<UserActivityLog> userActivities);
    }
}
