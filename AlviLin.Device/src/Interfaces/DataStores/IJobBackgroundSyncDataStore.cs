using AlviLin.DataDomain.Common.Models;
using AlviLin.DataDomain.Common.Models.Identity;
using AlviLin.DataDomain.Common.Models.Spatial;
using System.Threading.Tasks;

namespace AlviLin.Device.Interfaces.DataStores
{
    /// <summary>
    /// This interface specifically lets the declare stores methods for background sync use of jobs.
    /// It doesn't use the standard CRUD operations but doesn't use the user context of the application.
    /// </summary>
    public interface IJobBackgroundSyncDataStore
    {
        /// <summary>
        /// Counters and flags set by a sync run are exposed as properties for callers to read.
        /// </summary>
        int AffectedJobs { get; set; }
        bool JobHasUpdates { get; set; }
        bool JobLocationHasUpdates { get; set; }
        Task<bool> RequestJob(AlviLinUser user, GeoPoint location);
        /// <summary>
        /// Takes the user explicitly instead of the application's current user.
        /// </summary>
        Task<bool> SyncAll(AlviLinUser user, bool isManualSync = false);
        void ResetHttpClient();
        /// <summary>
        /// manuallyTriggered is passed through to the end-of-sync step.
        /// </summary>
        void FinalizeSync(bool manuallyTriggered);
    }
}
