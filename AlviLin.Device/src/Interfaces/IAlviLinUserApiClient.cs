/*
 * Fetches users either by an array of sync metadata keyed by string or by a last-modified time. It
 * also sends a user's GPS point and returns whether the update succeeded.
 */
using AlviLin.DataDomain.Common.Models;
using AlviLin.DataDomain.Common.Models.Identity;
using AlviLin.DataDomain.Common.Models.Spatial;
using AlviLin.DataDomain.Common.Sync;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AlviLin.Device.Interfaces
{
    public interface IAlviLinUserApiClient
    {
        Task<ICollection<AlviLinUser>> GetUsersAsync(SyncMetaData<string>[] syncData);
        Task<ICollection<AlviLinUser>> GetUsersAsync(DateTime lastModified);
        Task<bool> UpdateUserLocationAsync(AlviLinUser user, GeoPoint gps);
    }
}
