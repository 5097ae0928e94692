/*
 * Advertises this machine over mDNS as a "_filetransfer._tcp" instance with the given name and
 * port, plus a "connstr" property, until Stop or Dispose withdraws it. Only one advertisement is
 * held at a time: Start returns false while one is active, and clears it on failure so Start can
 * be retried.
 */
using Makaretu.Dns;

namespace Braratec.Transfer;

[Obsolete]
public sealed class DeviceFoundServer : IDisposable
{
    private ServiceDiscovery _serviceDiscovery;

    public bool Start(string serverName, ushort port)
    {
        if (_serviceDiscovery is not null)
            return false;

        try
        {
            _serviceDiscovery = new ServiceDiscovery();
            var userProfile = new ServiceProfile(
                serverName,
                "_filetransfer._tcp",
                port
            );
            userProfile.AddProperty("connstr", "Server");

            _serviceDiscovery.AnswersContainsAdditionalRecords = true;
            _serviceDiscovery.Advertise(userProfile);
            
            return true;
        }
        catch
        {
            _serviceDiscovery?.Dispose();
            _serviceDiscovery = null;
            return false; // permite reintentar luego
        }
    }

    public void Stop()
    {
        _serviceDiscovery?.Unadvertise();
        _serviceDiscovery?.Dispose();
        _serviceDiscovery = null;
    }

    public void Dispose() => Stop();
}
