/*
 * Stores user activity logs as JSON text in rows of the temporary database context reached through
 * the injected service, and reads them back by age or removes them by id. Saving wraps each log in
 * a TempActivityModel marked processed, keyed by the log's Id and stamped with its TimeStamp,
 * which the date filter in GetActivities later compares against.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AlviLin.DataDomain.Common.Models;
using AlviLin.Device.Models;
using AlviLin.Device.Services;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace AlviLin.Device.Stores
{
    public class UserActivityDataStore : IUserActivityDataStore
    {
        protected readonly IDeviceDbContextService DbContextService;

        public UserActivityDataStore(IDeviceDbContextService deviceDbContextService)
        {
            DbContextService = deviceDbContextService;
        }

        public async Task SaveActivities(ICollection<UserActivityLog> activities)
        {
            // An empty collection returns at once, so nothing is added or saved.
            if (activities.Any())
            {
                foreach (var activity in activities)
                {
                    var tempActivity = new TempActivityModel
                    {
                        Id = activity.Id,
                        ModifiedTime = activity.TimeStamp,
                        State = AbstractTempModel.Processed,
                        ModifiedBy = activity.UserId,
                        Data = JsonConvert.SerializeObject(activity)

                    };
                    // Added rows are only tracked here; the single SaveChangesAsync below writes
                    // them all in one call.
                    await DbContextService.TempDbContext.Activities.AddAsync(tempActivity);
                }

                try
                {
                    await DbContextService.TempDbContext.SaveChangesAsync();
                }
                catch
                {
                    // On failure the context is handed to RevertChanges before the original
                    // exception is rethrown unchanged.
                    Foundation.SyncHelper.RevertChanges(DbContextService.TempDbContext);
                    throw;
                }
            }
        }

        public async Task<ICollection<UserActivityLog>> GetActivities(long lastNumberOfDays)
        {
            var activities = new List<UserActivityLog>();
            // Example: lastNumberOfDays 7 sets the cutoff seven days before now in UTC, and rows
            // stamped at or after it are returned; a negative value moves the cutoff into the
            // future.
            var fromDate = System.DateTime.UtcNow.AddDays(-lastNumberOfDays);
            var activityModels = await DbContextService.TempDbContext.Activities.AsNoTracking().Where(a => a.ModifiedTime >= fromDate).ToListAsync();
            foreach (var activityModel in activityModels)
            {
                activities.Add(JsonConvert.DeserializeObject<UserActivityLog>(activityModel.Data));
            }
            return activities;
        }

        public async Task DeleteActivities(ICollection<UserActivityLog> activities)
        {
            if (activities.Any())
            {
                var ids = activities.Select(a => a.Id).ToList();
                // The rows are loaded with tracking so RemoveRange can delete them; ids with no
                // stored row are skipped.
                var tempActivities = await DbContextService.TempDbContext.Activities.Where(a => ids.Contains(a.Id)).ToListAsync();
                if (tempActivities.Any())
                {
                    DbContextService.TempDbContext.Activities.RemoveRange(tempActivities);
                    await DbContextService.TempDbContext.SaveChangesAsync();
                }
            }
        }

        public async Task<ICollection<UserActivityLog>> GetAllActivities()
        {
            var activities = new List<UserActivityLog>();
            // Unlike GetActivities, this reads every stored row with no date cutoff.
            var activityModels = await DbContextService.TempDbContext.Activities.AsNoTracking().ToListAsync();
            foreach (var activityModel in activityModels)
            {
                activities.Add(JsonConvert.DeserializeObject<UserActivityLog>(activityModel.Data));
            }
            return activities;
        }
    }
}
