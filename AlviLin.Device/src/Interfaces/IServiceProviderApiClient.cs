using System.Threading.Tasks;

namespace AlviLin.Device.Interfaces
{
    /// <summary>
    /// Reads settings configured for the service provider.
    /// </summary>
    public interface IServiceProviderApiClient
    {
        /// <summary>
        /// Returns the logo url parameter configured for the serviceprovider/organisation
        /// </summary>
        Task<string> GetLogoUrl();

    }
}
