using System.Threading.Tasks;
using AlviLin.DataDomain.Common.Models;
using AlviLin.DataDomain.Common.Models.Auditing;
using AlviLin.DataDomain.Common.Models.Enums;
using AlviLin.DataDomain.Common.Models.JobModels;
using AlviLin.DataDomain.DeviceDb;

namespace AlviLin.Device.Stores
{
    /// <summary>
    /// Interface to specify approved access methods for storing historic data for audit and further
    /// processing contextualised data for job and task histories on the device
    /// </summary>
    public interface IJobEventDataStore
    {
        /// <summary>
        /// Stores history information related to task converted to context specific events
        /// </summary>
        /// <param name="task"></param>
        /// <param name="state"></param>
        /// <param name="toCommit"></param>
        Task AddTaskHistory(JobItem task, TaskState state, bool toCommit = false);

        /// <summary>
        /// Stores additional event data to aid analytical reporting and/or validation
        /// </summary>
        /// <param name="task"></param>
        /// <param name="eventType"></param>
        /// <param name="data"></param>
        /// <param name="toCommit"></param>
        Task AddEventHistory(JobItem task, HistoryEventType eventType, string data, bool toCommit = false);
        /// <summary>
        /// Stores additional event data using raw SQL to aid analytical reporting and/or validation
        /// To use if event occurs in case where DBContext has been disposed and/or entity tracking needs to be avoided
        /// </summary>
        /// <param name="task"></param>
        /// <param name="eventType"></param>
        /// <param name="data"></param>
        /// <param name="dbContext">The DeviceDataContext to exexute against</param>
        Task AddEventHistorySql(JobItem task, HistoryEventType eventType, string data, DeviceDataContext dbContext=null);

        /// <summary>
        /// Stores history information related to task converted to context specific events using raw sql insert. Use when history
        /// happens in a case where DeviceDbContext may have been disposed and/or entity tracking needs to be avoided.
        /// </summary>
        /// <param name="task"></param>
        /// <param name="state"></param>
        /// <param name="dbContext"></param>
        Task AddTaskHistoryRawSql(JobItem task, TaskState state, DeviceDataContext dbContext=null);
    }
}
