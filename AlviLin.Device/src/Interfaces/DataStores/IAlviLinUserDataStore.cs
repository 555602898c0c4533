using AlviLin.DataDomain.Common.Models.Identity;
using AlviLin.DataDomain.Common.Models.Spatial;
using System.Threading.Tasks;

namespace AlviLin.Device.Interfaces.DataStores
{
    /// <summary>
    /// This interface declares the data store methods related to
    /// specific user.  It is an extension to the generice IDatStore interface.
    /// </summary>
    public interface IAlviLinUserDataStore : IDataStore<AlviLinUser>
    {
        /// <summary>
        /// Finds a user by its username or name
        /// </summary>
        Task<AlviLinUser> FindUserByName(string name);

        /// <summary>
        /// This method does a manual user sync
        /// </summary>
        Task SyncUsersAsync();

        /// <summary>
        /// Returns a bool result for the update with the given coordinates.
        /// </summary>
        Task<bool> UpdateUserLocationAsync(AlviLinUser user, GeoPoint gps);

        /// <summary>
        /// Takes no coordinates, only the user.
        /// </summary>
        Task UpdateLocation(AlviLinUser user);
    }
}
