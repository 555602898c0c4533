/*
 * Reports network state, device identity, app version and build. It also reports traffic byte
 * counts for an app uid, which AppUid supplies.
 */
using AlviLin.Device.Foundation;
using AlviLin.Device.Models;

namespace AlviLin.Device.Interfaces
{
    public interface IDeviceInfoService
    {
        /// <summary>
        /// Without an argument, any connection counts as online.
        /// </summary>
        bool IsOnline(bool requireFastConnection = false);

        AlviLinDeviceInfo GetDeviceInfo();

        string GetIdentifier();

        string GetVersion();

        string GetBuild();

        int AppUid();

        long GetUidTxBytes(int uid);

        long GetUidRxBytes(int uid);

        bool IsConnectedFast();
    }
}
