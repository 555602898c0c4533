using AlviLin.DataDomain.Common.Models;
using AlviLin.DataDomain.Common.Models.Identity;
using AlviLin.DataDomain.Common.Models.JobModels;
using AlviLin.DataDomain.DeviceDb.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AlviLin.Device.Interfaces.DataStores
{
    /// <summary>
    /// This interface declares the data access methods that are to be carried out in the 
    /// datastore with respect to job domain objects.
    /// </summary>
    public interface IJobDataStore : IDataStore<Job>
    {
        Task<ICollection<Job>> GetJobs(AlviLinUser user);
   
        Task<ICollection<Asset>> GetJobAssets(Job job);
        Task<Asset> GetJobAssetById(Guid assetId);

        /// <summary>
        /// The result is a string-to-string map.
        /// </summary>
        Task<Dictionary<string, string>> CheckJobUpdates(AlviLinUser user);

        /// <summary>
        /// Works on a single job's items, found by its Guid.
        /// </summary>
        Task<Dictionary<string, string>> CheckItemUpdates(Guid jobId);
            }
}
