/*
 * Holds the device DeviceDataContext and a TempAlviLinDatabase, with calls to create the database,
 * reset it and reset the held instance, plus a settable logger.
 */
using AlviLin.Device.Interfaces.Logging;
using AlviLin.DataDomain.DeviceDb;
using System.Threading.Tasks;

namespace AlviLin.Device.Services
{
    /// <summary>
    /// Ensure Singleton Pattern implementation for the DeviceDbContext
    /// </summary>
    public interface IDeviceDbContextService
    {
        DeviceDataContext DbContext { get; }

        TempAlviLinDatabase TempDbContext { get; }

        Task EnsureCreated();

        Task<bool> Reset();

        void ResetInstance();

        INLogger Logger { get; set; }
    }
}
