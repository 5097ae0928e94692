/*
 * Contract that reports hotspot credentials and tries to open a hotspot asynchronously, reporting
 * success.
 */
namespace Braratec.Shared.Interfaces
{
    public interface INetworkService
    {

        string HotspotName
        {
            get;
        }
        string HotspotPassWord
        {
            get;
        }

        Task<bool> TryOpenNetworkHotspotAsync(string networkName, string password);
    }
}
