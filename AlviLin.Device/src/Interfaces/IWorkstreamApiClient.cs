/*
 * Fetches workstreams from the API, either all changed since a lastModified time or as a delta
 * driven by SyncMetaData<long> entries.
 */
using AlviLin.DataDomain.Common.Models;
using AlviLin.DataDomain.Common.Sync;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AlviLin.Device.Interfaces
{
    public interface IWorkstreamApiClient
    {
        Task<ICollection<Workstream>> GetWorkstreams(DateTime lastModified);
        Task<ICollection<Workstream>> GetWorkstreamsDelta(IEnumerable<SyncMetaData<long>> sync);
    }
}
