using System.Threading.Tasks;

namespace AlviLin.Device.Interfaces
{
    /// <summary>
    /// Reports or toggles the running state, and starts housekeeping, returning a count.
    /// </summary>
    public interface IHousekeeper
    {
        bool IsRunning(bool? stopOrStart = default);
        Task<int> StartHouseKeeping(string dateNow);
    }
}
