using AlviLin.DataDomain.Common.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AlviLin.Device.Interfaces.DataStores
{
    /// <summary>
    /// This interface declares DataStore methods that are specific for
    /// AlviLin configuration.
    /// </summary>
    public interface IConfigurationDataStore
    {
        /// <summary>
        /// Synchronize the device asset types from the API
        /// </summary>
        Task SyncAssetTypeDeltaAsync();

        /// <summary>
        /// Synchronize the device workcycle from the API
        /// </summary>
        Task SyncDeltaWorkCycleAsync();

        /// <summary>
        /// Synchronize the device organisations from the API
        /// </summary>
        Task SyncOrganisationsDeltaAsync();

        /// <summary>
        /// Synchronize all the device optionlists from the API
        /// </summary>
        Task SyncOptionListDeltaAsync();
        /// <summary>
        /// No doc comment; it works on device profiles, while RefreshDeviceProfiles at the end
        /// works on them without the Sync name.
        /// </summary>
        Task SyncDeviceProfilesAsync();

        /// <summary>
        /// Synchronize the device global attributes from the API
        /// </summary>
        Task SyncGlobalAttributesDeltaAsync();

        /// <summary>
        /// The HTTP client can be reset without rebuilding the store.
        /// </summary>
        void ResetHttpClient();
        /// <summary>
        /// isManualSync defaults to false, so a sync started without a flag counts as background.
        /// </summary>
        Task<bool> SyncAll(bool isManualSync = false);

        /// <summary>
        /// Reads the global attributes already held.
        /// </summary>
        Task<ICollection<GlobalAttribute>> GetGlobalAttributes();

        Task RefreshDeviceProfiles();
    }
}
