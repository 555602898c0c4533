using System.Collections.Generic;
using System.Threading.Tasks;

namespace AlviLin.Device.Interfaces.DataStores
{
    /// <summary>
    /// This interface is the generic declaration of data stores for AlviLin.
    /// It declares the standard CRUD methods for data access for the application.
    /// </summary>
    public interface IDataStore<T>
    {
        /// <summary>
        /// CRUD results come back as bools.
        /// </summary>
        Task<bool> AddItemAsync(T item);
        Task<bool> UpdateItemAsync(T item);
        Task<bool> DeleteItemAsync(T item);
        /// <summary>
        /// The id is a string whatever the entity's key type.
        /// </summary>
        Task<T> GetItemAsync(string id);
        /// <summary>
        /// forceRefresh defaults to false.
        /// </summary>
        Task<IEnumerable<T>> GetItemsAsync(bool forceRefresh = false);
        /// <summary>
        /// Each store can reset its HTTP client.
        /// </summary>
        void ResetHttpClient();
    }
}
