/*
 * Finds peers that advertise "_filetransfer._tcp" over multicast DNS during a fixed time window.
 * Each overload starts a MulticastService and asks ServiceDiscovery for instances. It follows each
 * matching instance with an SRV query, which gives the target host and port, and then an A query,
 * which gives the host's IPv4 address. Two case-insensitive concurrent maps carry partial results
 * between the handlers: instance name to (target, port), and host name to address. A device is
 * built only once both maps hold its entries, whichever answer came last. The first overload
 * collects devices and returns them after the delay, the second passes each one to a callback as
 * soon as it is complete.
 */
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Net;
using Makaretu.Dns;

namespace Braratec.Transfer;

[Obsolete]
public static class DeviceDiscovery
{
    /// <summary>
    /// Takes at least duration to complete unless Start throws, then returns a snapshot of every
    /// device matched so far.
    /// </summary>
    public static async Task<DiscoveredDevice[]> QueryDevicesAsync(TimeSpan duration)
    {
        // Handlers add to this list from the listener's event threads, so every add and read goes
        // through lock(results).
        var results = new ObservableCollection<DiscoveredDevice>();

        // Mapeos entre resultados:
        // ServiceName -> (Target, Port)
        var srvMap = new ConcurrentDictionary<string, (string Target, ushort Port)>(StringComparer.OrdinalIgnoreCase);
        // Target/Hostname -> IP address (IPv4 preferred)
        var ipMap = new ConcurrentDictionary<string, IPAddress>(StringComparer.OrdinalIgnoreCase);

        var mdns = new MulticastService();
        // Built on the same MulticastService, so instance discovery and the SRV/A queries share
        // one listener and one AnswerReceived stream.
        var sd = new ServiceDiscovery(mdns);

        // Handler que se dispara cuando se descubre una instancia del servicio
        sd.ServiceInstanceDiscovered += (s, e) =>
        {

            // Solo preguntar por las instancias que nos interesan
            if (!e.ServiceInstanceName.ToString().TrimEnd('.').Contains("_filetransfer._tcp", StringComparison.OrdinalIgnoreCase))
                return;

            // Enviar una consulta SRV para obtener target + port
            mdns.SendQuery(e.ServiceInstanceName, DnsClass.IN, DnsType.SRV);
        };

        // Handler para recibir respuestas (SRV y A/AAAA)
        mdns.AnswerReceived += (s, e) =>
        {
            // Exceptions from a malformed record or from SendQuery are swallowed inside the
            // handler, which also skips the remaining records of that message.
            try
            {
                // Procesar SRV records
                foreach (var srv in e.Message.Answers.OfType<SRVRecord>())
                {
                    // Trailing dots are stripped so instance names key consistently, e.g.
                    // "pc._filetransfer._tcp.local." becomes "pc._filetransfer._tcp.local".
                    var instance = srv.Name.ToString().TrimEnd('.');
                    if (!instance.Contains("_filetransfer._tcp", StringComparison.OrdinalIgnoreCase))
                        continue;

                    // Trimmed the same way as A record names, because the two are compared for
                    // equality below.
                    var target = srv.Target.ToString().TrimEnd('.');
                    // A later SRV answer for the same instance overwrites its target and port.
                    srvMap[instance] = (target, srv.Port);

                    // Pedir los registros A/AAAA del target
                    mdns.SendQuery(srv.Target, type: DnsType.A);

                    // Si ya tenemos IP para ese target, podemos notificar ya
                    TryEmitIfReady(instance);
                }

                // Procesar A/AAAA records (para completar la IP asociada al target)
                foreach (var a in e.Message.Answers.OfType<AddressRecord>())
                {
                    var host = a.Name.ToString().TrimEnd('.');
                    // Only IPv4 addresses are stored; addresses of any other family are dropped.
                    if (a.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        ipMap[host] = a.Address;

                        // Si este host corresponde a una instancia previa, proceder a actualizar
                        foreach (var kv in srvMap)
                        {
                            // Several instances can point at one host, so each instance whose
                            // target matches is retried.
                            if (string.Equals(kv.Value.Target, host, StringComparison.OrdinalIgnoreCase))
                            {
                                TryEmitIfReady(kv.Key);
                            }
                        }
                    }
                }
            }
            catch 
            { 
                // Ignorar errores de parseo/consulta; mantener la ruta robusta
            } 
        };
        
        // Called from both the SRV and A branches because the answers can arrive in either order;
        // an A record for "host.local" that arrives first waits in ipMap until an SRV naming that
        // target arrives.
        void TryEmitIfReady(string serviceName)
        {
            if (!srvMap.TryGetValue(serviceName, out var tuple))
                return;

            if (!ipMap.TryGetValue(tuple.Target, out var ip))
                return;

            if (ip.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                return;

            var ipStr = ip.ToString();
            var port = tuple.Port;

            // Evitar duplicados (mismo servicio + mismo puerto)
            lock (results)
            {
                // Devices count as duplicates when service name and port match, so a changed port
                // adds a second entry while a changed address with the same port is not recorded.
                if (results.Any(d => d != null && d.ServiceName == serviceName && d.Port == port))
                    return;

                results.Add(new DiscoveredDevice
                {
                    ServiceName = serviceName,
                    HostAddress = new List<string> { ipStr },
                    Port = port
                });
            }
        }

        try
        {
            // The handlers are attached before listening starts, so answers to the first query
            // reach them.
            mdns.Start();
            sd.QueryServiceInstances("_filetransfer._tcp");
            await Task.Delay(duration);
            // Taking the lock keeps ToArray from running while a handler is adding.
            lock (results)
                return results.ToArray();
        }
        finally
        {
            // Cleanup runs both after the delay and when Start or the query throws.
            sd.Dispose();
            mdns.Stop();
        }
    }
    
    /// <summary>
    /// Busca dispositivos y retorna cada uno a medida que se descubre (streaming).
    /// </summary>
    public static async Task QueryDevicesAsync(Action<DiscoveredDevice> found, TimeSpan duration)
    {
        // The same two maps as the first overload, but there is no result list: each completed
        // device goes straight to the callback.
        var srvMap = new ConcurrentDictionary<string, (string Target, ushort Port)>(StringComparer.OrdinalIgnoreCase);
        var ipMap = new ConcurrentDictionary<string, IPAddress>(StringComparer.OrdinalIgnoreCase);
        
        var mdns = new MulticastService();
        var sd = new ServiceDiscovery(mdns);

        sd.ServiceInstanceDiscovered += (s, e) =>
        {
            if (!e.ServiceInstanceName.ToString().TrimEnd('.').Contains("_filetransfer._tcp", StringComparison.OrdinalIgnoreCase))
                return;
            
            mdns.SendQuery(e.ServiceInstanceName, DnsClass.IN, DnsType.SRV);
        };
        
        mdns.AnswerReceived += (s, e) =>
        {
            try
            {
                foreach (var srv in e.Message.Answers.OfType<SRVRecord>())
                {
                    var instance = srv.Name.ToString().TrimEnd('.');
                    if (!instance.Contains("_filetransfer._tcp", StringComparison.OrdinalIgnoreCase))
                        continue;
                    
                    var target = srv.Target.ToString().TrimEnd('.');
                    srvMap[instance] = (target, srv.Port);

                    mdns.SendQuery(srv.Target, type: DnsType.A);
                    TryEmitIfReady(instance);
                }
                
                foreach (var a in e.Message.Answers.OfType<AddressRecord>())
                {
                    var host = a.Name.ToString().TrimEnd('.');
                    if (a.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        ipMap[host] = a.Address;
                        foreach (var kv in srvMap)
                        {
                            if (string.Equals(kv.Value.Target, host, StringComparison.OrdinalIgnoreCase))
                                TryEmitIfReady(kv.Key);
                        }
                    }
                }
            }
            catch
            {
                // ignore
            } 
        };
        
        void TryEmitIfReady(string serviceName)
        {
            if (!srvMap.TryGetValue(serviceName, out var tuple))
                return;
            
            if (!ipMap.TryGetValue(tuple.Target, out var ip))
                return;
            
            if (ip.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                return;
            
            var ipStr = ip.ToString();
            var port = tuple.Port;
            
            // Runs inside the AnswerReceived handler, on whatever thread raises it; a null found
            // still runs discovery but reports nothing. Every completed match is reported, so
            // repeated SRV or A answers for a service invoke found again.
            found?.Invoke(new DiscoveredDevice
            {
                ServiceName = serviceName,
                HostAddress = new List<string> { ipStr },
                Port = port
            });
        }

        try
        {
            mdns.Start();
            sd.QueryServiceInstances("_filetransfer._tcp");
            // Completes after duration with no value, since results were already delivered through
            // found.
            await Task.Delay(duration);
        }
        finally
        {
            sd.Dispose();
            mdns.Stop();
        }
    }
}
