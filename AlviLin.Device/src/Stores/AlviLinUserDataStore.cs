/*
 * Serves device-side user records from the local EF Core database through a static list in
 * CacheManager, which reads fill once and reuse until a refresh is forced. Lookups by id or user
 * name filter that cached list. Server changes are pulled by timestamp, saved, then the cache is
 * reloaded. The device's last known position can be pushed to the server for a user. Read and sync
 * errors are logged and rethrown, and location errors are only logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using AlviLin.DataDomain.Common.Models.Identity;
using AlviLin.DataDomain.Common.Models.Spatial;
using AlviLin.Device.Foundation;
using AlviLin.Device.Interfaces;
using AlviLin.Device.Interfaces.DataStores;
using AlviLin.Device.Interfaces.Logging;
using AlviLin.Device.Services;

namespace AlviLin.Device.Stores
{
    public class AlviLinUserDataStore : IAlviLinUserDataStore
    {
        private readonly IApiClientService _apiClientService;
        private readonly INLogger _logger;
        private readonly ILocationUpdater _locationService;
        private readonly IDeviceInfoService _deviceService;
        private readonly IDeviceDbContextService _deviceDbContextService;
        private readonly IAlviLinSettings _settings;
        private readonly INotification _notifier;

        public string Errors { get; set; } = string.Empty;

        public AlviLinUserDataStore(
            IApiClientService apiClientService,
            IDeviceDbContextService deviceDbContextService,
            INotification notifier,
            IAlviLinLoggingService logger,
            IDeviceInfoService deviceService,
            ILocationService locationService,
            IAlviLinSettings settings
        )
        {
            _apiClientService = apiClientService;
            _logger = logger.GetLogger(GetType());
            _locationService = locationService.GetLocationService();
            _deviceService = deviceService;
            _deviceDbContextService = deviceDbContextService;
            // The store's logger is shared with the database context service, so that service logs
            // under this store's logger.
            _deviceDbContextService.Logger = _logger;
            _settings = settings;
            _notifier = notifier;
        }

        /// <summary>
        /// The context is read from the service on each access, so the store never holds its own
        /// context instance.
        /// </summary>
        DataDomain.DeviceDb.DeviceDataContext AppDb => _deviceDbContextService.DbContext;

        public void ResetHttpClient()
        {
            _apiClientService.ResetHttpClient();
        }

        public async Task<bool> AddItemAsync(AlviLinUser item)
        {
            // AddAsync only stages the user in the context, and nothing is written until
            // SaveChangesAsync is called on it.
            return await AppDb.Users.AddAsync(item) != null;
        }

        public async Task<bool> DeleteItemAsync(AlviLinUser item)
        {
            return await Task.FromResult(AppDb.Users.Remove(item) != null);
        }

        public async Task<AlviLinUser> GetItemAsync(string id)
        {
            // Because the lookup goes through the cache, a user written to the database after the
            // cache was filled is found only after a forced refresh.
            return (await GetItemsAsync()).FirstOrDefault(a => a.Id == id);
        }

        public async Task<IEnumerable<AlviLinUser>> GetItemsAsync(bool forceRefresh = false)
        {
            try
            {
                // An empty cache counts as unloaded, so when the table has no users it is queried
                // again on every call.
                if (CacheManager.Users.Count == 0 | forceRefresh)
                {
                    // AsNoTracking keeps the cached entities detached, so editing them queues no
                    // changes in the shared context.
                    CacheManager.Users = await AppDb
                        .Users
                        .AsNoTracking()
                        .ToListAsync();
                }

                return CacheManager.Users;
            }
            catch (Exception e)
            {
                _logger.Error($"UserDataStore.GetItemsAsync() exception: {e} ");
                throw;
            }
        }

        public async Task<AlviLinUser> FindUserByName(string name)
        {
            // Both sides are lowercased. SingleOrDefault returns null when nothing matches and
            // throws if two users differ only by case.
            return (await GetItemsAsync()).SingleOrDefault(u => u.UserName.ToLower() == name.ToLower());
        }

        /// <summary>
        /// Pulls the users the server changed since the newest user held here, password hashes
        /// included, so a later login can be checked against the device's copy. New users are added,
        /// known ones overwritten; the cache is reloaded.
        /// </summary>
        public async Task SyncUsersAsync()
        {
            try
            {
                // The nullable cast makes MaxAsync return null on an empty table instead of
                // throwing, so DateTime.MinValue then requests every user.
                var lastModified = await AppDb.Users.AsNoTracking().IgnoreQueryFilters()
                    .Select(a => (DateTime?)a.ModifiedTime).MaxAsync() ?? DateTime.MinValue;
                var dataFromApi = await _apiClientService.GetUsersAsync(lastModified);
                if (dataFromApi == null || !dataFromApi.Any())
                    return;

                var ids = dataFromApi.Select(a => a.Id).ToList();
                // Loaded with tracking and without query filters, so rows hidden by filters are
                // updated in place rather than added again under an existing key.
                var existing = await AppDb.Users.IgnoreQueryFilters().Where(a => ids.Contains(a.Id)).ToListAsync();
                foreach (var user in dataFromApi)
                {
                    var current = existing.FirstOrDefault(a => a.Id == user.Id);
                    if (current == null)
                        await AppDb.Users.AddAsync(user);
                    else
                        AppDb.Entry(current).CurrentValues.SetValues(user);
                }

                await AppDb.SaveChangesAsync();
                // Forcing the refresh puts the just-saved users into the cache.
                await GetItemsAsync(true);
            }
            catch (Exception e)
            {
                _logger.Error($"UserDataStore.SyncUsersAsync() exception: {e} ");
                throw;
            }
        }

        public Task<bool> UpdateItemAsync(AlviLinUser item)
        {
            throw new NotImplementedException();
        }

        public async Task<bool> UpdateUserLocationAsync(AlviLinUser user, GeoPoint gps)
        {
            return await _apiClientService.UpdateUserLocationAsync(user, gps);
        }

        public async Task UpdateLocation(AlviLinUser user)
        {
            try
            {
                // Returns quietly when the connection check fails, which can require a fast mobile
                // link per the settings, or when no user is given.
                var fastLine = _deviceService.IsOnline(_settings.RequireFastMobileConnection);
                if (!fastLine || user == null)
                    return;

                var pos = _locationService.GetLastKnownLocation();
                // A fix with longitude or latitude exactly 0 counts as no position and is not
                // sent, so for example (0, 51.5) is skipped.
                if (Math.Abs(pos.Longitude) > 0 && Math.Abs(pos.Latitude) > 0)
                {
                    var gp = new GeoPoint
                    {
                        Longitude = pos.Longitude,
                        Latitude = pos.Latitude,
                        Hdop = _locationService.HdopValue
                    };

                    await UpdateUserLocationAsync(user, gp);
                }
            }
            catch (Exception ex)
            {
                // The exception is not rethrown, so a failed location push never reaches the
                // caller.
                _logger.Error($"UpdateLocation Failed {ex}");
            }
        }
    }
}
