/*
 * Stores UserActivityLog records on the device: saves a batch, reads those from the last given
 * number of days or all of them, and deletes a given set.
 */
using AlviLin.DataDomain.Common.Models;
using AlviLin.DataDomain.Common.Models.Spatial;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AlviLin.Device.Stores
{
    public interface IUserActivityDataStore
    {
        Task SaveActivities(ICollection<UserActivityLog> activities);

        Task<ICollection<UserActivityLog>> GetActivities(long lastNumberOfDays);

        Task DeleteActivities(ICollection<UserActivityLog> activities);

        Task<ICollection<UserActivityLog>> GetAllActivities();
    }
}
