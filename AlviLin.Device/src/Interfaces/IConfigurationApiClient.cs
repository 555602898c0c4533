/*
 * Fetches configuration data from the server. Most kinds come in pairs. One call gets everything
 * changed since a given time. The other, a delta call, takes SyncMetaData keyed by long, so only
 * changed records are returned. Control types have no filter and are always fetched whole. Device
 * profiles can only be fetched through sync metadata.
 */
using AlviLin.DataDomain.Common.Models;
using AlviLin.DataDomain.Common.Sync;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AlviLin.Device.Interfaces
{
    public interface IConfigurationApiClient
    {
        Task<ICollection<ControlType>> GetControlTypes();

        Task<ICollection<ValidValueList>> GetOptionLists(DateTime lastModified);
        Task<ICollection<ValidValueList>> GetOptionListsDelta(IEnumerable<SyncMetaData<long>> sync);

        Task<ICollection<WorkCycle>> GetWorkCycles(DateTime lastModified);
        Task<ICollection<WorkCycle>> GetWorkCyclesDelta(IEnumerable<SyncMetaData<long>> sync);

        Task<ICollection<Organisation>> GetOrganisations(DateTime lastModified);
        Task<ICollection<Organisation>> GetOrganisationsDelta(IEnumerable<SyncMetaData<long>> sync);

        Task<ICollection<AssetType>> GetAssetTypes(DateTime lastModified);
        Task<ICollection<AssetType>> GetAssetTypesDelta(IEnumerable<SyncMetaData<long>> sync);

        Task<ICollection<GlobalAttribute>> GetGlobalAttributes(DateTime lastModified);
        Task<ICollection<GlobalAttribute>> GetGlobalAttributesDelta(IEnumerable<SyncMetaData<long>> sync);

        Task<ICollection<DeviceProfile>> GetDeviceProfiles(IEnumerable<SyncMetaData<long>> profiles);
    }
}
