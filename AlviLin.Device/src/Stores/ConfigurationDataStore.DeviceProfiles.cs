/*
 * Pulls the device profiles from the server and makes the local table match its answer, then
 * reloads the profile cache even when nothing changed. The whole run is one read, one server call
 * and at most one save; any failure is logged and rethrown, so the caller sees it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AlviLin.DataDomain.Common.Models;
using AlviLin.DataDomain.Common.Sync;
using Microsoft.EntityFrameworkCore;

namespace AlviLin.Device.Stores
{
    public partial class ConfigurationDataStore
    {
        /// <summary>
        /// Sends the profiles held here (id, modified time, deleted flag) and applies what the server
        /// answers: new profiles are added, changed ones overwritten, deleted ones removed. The
        /// profile cache is then reloaded.
        /// </summary>
        public async Task SyncDeviceProfilesAsync()
        {
            try
            {
                // IgnoreQueryFilters loads rows that a global query filter would hide, so every
                // profile stored locally is sent in the metadata list and can be matched below.
                var existing = await AppDb.DeviceProfiles.IgnoreQueryFilters().ToListAsync();
                var dataFromApi = await _apiClientService.GetDeviceProfiles(existing.Select(a => a.GetSyncMetaData()).ToList());

                // A null or empty answer skips all writes, but the refresh below still runs.
                if (dataFromApi != null && dataFromApi.Any())
                {
                    await UpdateSyncMessage($"Updating {dataFromApi.Count} Device Profile/s");
                    foreach (DeviceProfile profile in dataFromApi)
                    {
                        // Matching is by Id against the list loaded at the start, not against the
                        // context, so profiles added earlier in this loop are not seen here.
                        var current = existing.FirstOrDefault(a => a.Id == profile.Id);
                        // A deleted profile with no local row is ignored.
                        if (profile.IsDeleted)
                        {
                            if (current != null)
                                AppDb.DeviceProfiles.Remove(current);
                        }
                        else if (current == null)
                            await AppDb.DeviceProfiles.AddAsync(profile);
                        else
                            AppDb.Entry(current).CurrentValues.SetValues(profile);
                    }

                    // All adds, removals and overwrites are saved together in one call.
                    await AppDb.SaveChangesAsync();
                }

                await RefreshDeviceProfiles();
            }
            catch (Exception e)
            {
                _logger.Error($"SyncDeviceProfilesAsync() : Error: {e}");
                // A bare throw keeps the original stack trace after logging.
                throw;
            }
        }
    }
}
