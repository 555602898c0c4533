/*
 * Runs a purge of inactive jobs for the signed-in user, one run at a time, using a static running
 * flag shared by all instances and read and written under a lock. StartHouseKeeping sets the flag,
 * asks the sync store to push jobs inactive for the configured number of days, records the given
 * date as the last purge on success, and clears the flag even if the store throws.
 */
using System.Threading.Tasks;
using AlviLin.Device.Foundation;
using AlviLin.Device.Interfaces;
using AlviLin.Device.Interfaces.DataStores;

namespace AlviLin.Device.Services
{
    public class HousekeepingService : IHousekeeper
    {
        protected static bool Running;
        protected IPlatformFilePath Platform;
        protected IAlviLinSettings Settings;
        private readonly object _lock = new object();
        protected ISyncDataStore SyncDataStore;
        protected IAuthenticationService AuthenticationService;
        public HousekeepingService(IPlatformFilePath environment, IAlviLinSettings settings, ISyncDataStore syncDataStore, IAuthenticationService authenticationService)
        {
            Platform = environment;
            Settings = settings;
            SyncDataStore = syncDataStore;
            AuthenticationService = authenticationService;
        }
        /// <summary>
        /// A null argument only reads the flag; true or false sets it first, and the resulting
        /// value is returned.
        /// </summary>
        public bool IsRunning(bool? stopOrStart = null)
        {
            lock (_lock)
            {
                if (stopOrStart.HasValue)
                    Running = stopOrStart.Value;
                return Running;
            }
        }

        public async Task<int> StartHouseKeeping(string dateNow)
        {

            // Returns -1 without doing any work when a run is already in progress or nobody is
            // signed in.
            if (!IsRunning() && AuthenticationService.CurrentUser != null)
            {
                try
                {
                    IsRunning(true);
                    var purged = await SyncDataStore.PushInactiveJobs(AuthenticationService.CurrentUser, Settings.PurgeInactiveJobsDays);
                    // Any count of zero or more is treated as success; a negative result leaves
                    // the last purge date unchanged.
                    if (purged > -1)
                    {
                        Settings.LastPurgeJobDate = dateNow;
                    }
                    return purged;
                }
                finally
                {
                    IsRunning(false);
                }
            }
            return -1;
        }
    }
}
