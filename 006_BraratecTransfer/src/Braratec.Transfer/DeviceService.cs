/*
 * Advertises this process as a _filetransfer._tcp instance over multicast DNS, discovers peers of
 * the same type and raises DeviceFound and DeviceShutdown for them. Start sets up the multicast
 * service and discovery, advertises the profile and starts a query loop. Answers flow through
 * OnAnswerReceived, which fills srvMap (instance to host and port) and ipMap (host to address).
 * TryAddDevice joins the two into a DiscoveredDevice once both are known, and queries for whatever
 * is still missing. A shutdown announcement waits three seconds and is checked against
 * _lastSeenUtc before a device is dropped, and Stop clears all shared state so Start can run
 * again.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using Makaretu.Dns;

namespace Braratec.Transfer;

public sealed class DeviceService
{

    /// <summary>
    /// Maps an instance name, trimmed of its trailing dot, to its SRV target host and port; each
    /// newer SRV record for that instance overwrites the entry.
    /// </summary>
    ConcurrentDictionary<string, (string Host, ushort Port)> srvMap = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Maps an SRV target host to one address; a later A or AAAA record for the same host replaces
    /// the earlier one, so only the latest address is kept.
    /// </summary>
    ConcurrentDictionary<string, IPAddress> ipMap = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Holds the devices already reported, keyed by instance name. TryAddDevice compares against it
    /// to decide whether a new DeviceFound is needed, and the shutdown timer removes from it.
    /// </summary>
    ConcurrentDictionary<string, DiscoveredDevice> deviceMap = new(StringComparer.OrdinalIgnoreCase);

    public event EventHandler<DiscoveredDevice>? DeviceFound;
    public event EventHandler<DiscoveredDevice>? DeviceShutdown;
    /// <summary>
    /// Addresses of this machine, filled by Start. OnDeviceFound drops any device that reports one
    /// of them; an empty set turns that check off.
    /// </summary>
    HashSet<IPAddress> _localIps = new();

    /// <summary>
    /// Records when TryAddDevice last completed each instance; the shutdown timer reads it so that
    /// a goodbye followed by fresh answers is ignored.
    /// </summary>
    readonly ConcurrentDictionary<string, DateTime> _lastSeenUtc =
        new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Holds at most one pending shutdown timer per instance. A newer shutdown cancels and replaces
    /// the older one, and a fresh sighting cancels it outright.
    /// </summary>
    readonly ConcurrentDictionary<string, CancellationTokenSource> _shutdownDebounce =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Skip redundant SRV/TXT/ANY queries when the same instance resolve is already in flight.</summary>
    readonly ConcurrentDictionary<string, byte> _pendingResolveRetries =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Makaretu's <see cref="ServiceDiscovery.QueryServiceInstances"/> only sends one PTR question;
    /// resolvers often never emit SRV+A in the same or first reply. After any PTR answer we issue SRV,
    /// TXT and ANY questions for the instance so SRV and address records can be correlated.
    /// </summary>
    void RequestServiceResolution(DomainName serviceInstanceName)
    {
        // Nothing can be sent before Start or after Stop.
        if (_multicastService == null)
            return;
        _multicastService.SendQuery(serviceInstanceName, DnsClass.IN, DnsType.SRV);
        _multicastService.SendQuery(serviceInstanceName, DnsClass.IN, DnsType.TXT);
        _multicastService.SendQuery(serviceInstanceName, DnsClass.IN, DnsType.ANY);
    }

    void ScheduleResolveRetries(DomainName serviceInstanceName)
    {
        // The key uses the trimmed text form, so names with and without the trailing dot share one
        // retry run.
        var key = serviceInstanceName.ToString().TrimEnd('.');
        // Only one retry run per instance is allowed at a time: a second request while one is in
        // flight returns here, and the finally block frees the key when the run ends.
        if (!_pendingResolveRetries.TryAdd(key, 0))
            return;

        _ = Task.Run(async () =>
        {
            try
            {
                for (var i = 0; i < 3; i++)
                {
                    // The delays grow as 700, 1400 and 2100 ms, so the three re-queries go out
                    // about 0.7, 2.1 and 4.2 seconds after scheduling.
                    await Task.Delay(TimeSpan.FromMilliseconds(700 * (i + 1))).ConfigureAwait(false);
                    RequestServiceResolution(serviceInstanceName);
                }
            }
            catch
            {
                /* ignore */
            }
            finally
            {
                _pendingResolveRetries.TryRemove(key, out _);
            }
        });
    }

    /// <summary>
    /// SRV records are handled first, so address records in the same message can be matched against
    /// the SRV targets just stored. Exceptions are swallowed so that a malformed message does not
    /// stop the listener.
    /// </summary>
    private void OnAnswerReceived(object? sender, MessageEventArgs e)
    {
        try
        {
            // Materialised once because it is enumerated twice and the enumerator uses reflection.
            var records = GetAllRecords(e.Message).ToList();

            // 1) SRV / PTR (should have Port)
            foreach (var srv in records.OfType<Makaretu.Dns.SRVRecord>())
            {
                var name = srv.Name.ToString().TrimEnd('.');
                // Only instances of this service type are tracked; other SRV records in shared
                // multicast traffic are skipped.
                if (!name.Contains("_filetransfer._tcp", StringComparison.OrdinalIgnoreCase))
                    continue;

                var host = srv.Target.ToString().TrimEnd('.');

                srvMap[name] = (host, srv.Port);

                // Asks for both address families of the target. TryAddDevice may already succeed
                // below if ipMap holds an address from earlier traffic.
                _multicastService?.SendQuery(srv.Target, DnsClass.IN, DnsType.A);
                _multicastService?.SendQuery(srv.Target, DnsClass.IN, DnsType.AAAA);
                TryAddDevice(name);


            }
            foreach (var a in records.OfType<Makaretu.Dns.AddressRecord>())
            {
                var host = a.Name.ToString().TrimEnd('.');
                var af = a.Address.AddressFamily;
                if (af != AddressFamily.InterNetwork &&
                    af != AddressFamily.InterNetworkV6)
                    continue;

                // Stored before matching so TryAddDevice can find it. Every instance whose SRV
                // target is this host is then retried, since several instances can share one host.
                ipMap[host] = a.Address;
                foreach (var kv in srvMap)
                {
                    if (string.Equals(kv.Value.Host, host, StringComparison.OrdinalIgnoreCase))
                    {
                        TryAddDevice(kv.Key);
                    }
                }
            }
        }
        catch (Exception)
        {
        }
    }

    private void OnServiceInstanceDiscovered(object? sender, ServiceInstanceDiscoveryEventArgs e)
    {
        // This event comes from a PTR answer alone, so SRV and address data are requested right
        // away and then again by the retry run.
        if (!e.ServiceInstanceName.ToString().TrimEnd('.').Contains("_filetransfer._tcp", StringComparison.OrdinalIgnoreCase))
            return;

        RequestServiceResolution(e.ServiceInstanceName);
        ScheduleResolveRetries(e.ServiceInstanceName);
    }

    private void OnServiceInstanceShutdown(object? sender, ServiceInstanceShutdownEventArgs e)
    {
        var svcName = e.ServiceInstanceName.ToString().TrimEnd('.');

        // filter if you only care about your type
        if (!svcName.Contains("_filetransfer._tcp", StringComparison.OrdinalIgnoreCase))
            return;

        // Removal is deferred rather than immediate, because a goodbye can be followed by new
        // answers from the same instance.
        ScheduleShutdownIfStale(svcName);
    }

    private void ScheduleShutdownIfStale(string svcName)
    {
        var cts = new CancellationTokenSource();
        // Replacing an existing timer cancels it, so only the latest shutdown for an instance
        // counts.
        _shutdownDebounce.AddOrUpdate(svcName, cts, (_, old) =>
        {
            try { old.Cancel(); } catch { }
            try { old.Dispose(); } catch { }
            return cts;
        });

        _ = Task.Run(async () =>
        {
            try
            {
                // A new sighting or another shutdown cancels this wait; the cancellation lands in
                // the catch block and nothing is removed.
                await Task.Delay(TimeSpan.FromSeconds(3), cts.Token).ConfigureAwait(false);

                // If we saw it again after this shutdown, _lastSeenUtc will be newer:
                var nowUtc = DateTime.UtcNow;
                var lastSeen = _lastSeenUtc.TryGetValue(svcName, out var t) ? t : DateTime.MinValue;

                // "seen" = within last 3 sec
                if ((nowUtc - lastSeen) < TimeSpan.FromSeconds(3))
                    return;

                // really remove and notify
                if (deviceMap.TryRemove(svcName, out var removed))
                {
                    // Passing false goes through the same self-filter but raises DeviceShutdown
                    // instead of DeviceFound.
                    OnDeviceFound(removed,false);
                }
            }
            catch
            {
                /* ignore */
            }
            finally
            {
                _shutdownDebounce.TryRemove(new KeyValuePair<string, CancellationTokenSource>(svcName, cts)); // 只移除自己的，不动更新的计时
                try { cts.Dispose(); } catch { }
            }
        });
    }

    /// <summary>
    /// Yields records from the answers, the additional records and, if the message type exposes
    /// them under either property name, the authority records, so callers see every section of one
    /// message.
    /// </summary>
    private static IEnumerable<object> GetAllRecords(Message message)
    {
        // 1) Answers
        foreach (var rr in message.Answers) yield return rr;
        // 2) Additional (often carries SRV/A)
        foreach (var rr in message.AdditionalRecords) yield return rr;

        // 3) Authorities (looked up by name, the property differs between versions)
        var authProp = message.GetType().GetProperty("AuthorityRecords")
                       ?? message.GetType().GetProperty("Authorities");
        var auth = authProp?.GetValue(message) as System.Collections.IEnumerable;
        if (auth == null) yield break;

        foreach (var rr in auth)
            if (rr != null)
                yield return rr;
    }

    private readonly object _logSync = new();




    /// <summary>
    /// Period between repeat browses after the fast start-up burst.
    /// </summary>
    private static readonly TimeSpan DiscoveryQueryInterval = TimeSpan.FromSeconds(8);

    private CancellationTokenSource? _queryLoopCts;
    /// <summary>
    /// Null before Start and after Stop; the senders in this class check for null first.
    /// </summary>
    private MulticastService? _multicastService;
    private ServiceDiscovery? _serviceDiscovery;
    /// <summary>
    /// Instance name given to Start; OnDeviceFound uses it to skip this process's own
    /// advertisement.
    /// </summary>
    private string? _localServiceName;
    /// <summary>
    /// Cancels any earlier loop before starting a new one. It then browses three times, 800 ms
    /// apart, and afterwards once every DiscoveryQueryInterval until Stop cancels the token.
    /// </summary>
    void StartDiscoveryQueryLoop()
    {
        _queryLoopCts?.Cancel();
        _queryLoopCts?.Dispose();
        _queryLoopCts = new CancellationTokenSource();
        var token = _queryLoopCts.Token;
        _ = Task.Run(async () =>
        {
            try
            {
                for (var i = 0; i < 3; i++)
                {
                    if (token.IsCancellationRequested)
                        return;
                    Query();
                    await Task.Delay(TimeSpan.FromMilliseconds(800), token).ConfigureAwait(false);
                }

                while (!token.IsCancellationRequested)
                {
                    await Task.Delay(DiscoveryQueryInterval, token).ConfigureAwait(false);
                    Query();
                }
            }
            catch (OperationCanceledException)
            {
                /* normal shutdown path */
            }
            catch
            {
                /* background loop must not crash the process */
            }
        }, token);
    }

    /// <summary>
    /// Builds a device once both the SRV entry and a host address are known. If either is missing
    /// and found is true, it sends the queries that would supply it and returns; OnAnswerReceived
    /// calls it again when the answer arrives. With found false it skips all queries and
    /// bookkeeping and only reports a shutdown for a pair it can resolve.
    /// </summary>
    void TryAddDevice(string serviceName, bool found = true)
    {
        if (!srvMap.TryGetValue(serviceName, out var hostPort))
        {
            if (found)
            {
                try
                {
                    // Building a DomainName can throw on an unusable name; in that case the
                    // attempt is dropped.
                    var inst = new DomainName(serviceName.TrimEnd('.'));
                    RequestServiceResolution(inst);
                    ScheduleResolveRetries(inst);
                }
                catch (Exception)
                {
                }
            }
            return;
        }

        if (!ipMap.TryGetValue(hostPort.Host, out var ip))
        {
            if (found)
            {
                try
                {
                    var hostName = new DomainName(hostPort.Host.TrimEnd('.'));
                    _multicastService?.SendQuery(hostName, DnsClass.IN, DnsType.A);
                    _multicastService?.SendQuery(hostName, DnsClass.IN, DnsType.AAAA);
                }
                catch (Exception)
                {
                }
            }
            return;
        }

        var af = ip.AddressFamily;
        if (af != AddressFamily.InterNetwork && af != AddressFamily.InterNetworkV6)
        {
            return;
        }

        // normalize hostAddress OUTSIDE the map
        var hostAddress = ip.ToString();
        int port = hostPort.Port;
        if (found)
        {
            // A short TCP connect to the advertised port runs in the background with a 300 ms
            // limit. Its outcome is discarded and does not affect whether the device is added.
            _ = Task.Run(async () =>
            {
                try
                {
                    using var client = new TcpClient();
                    using var cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(300));
                    await client.ConnectAsync(ip, port, cts.Token).ConfigureAwait(false);
                }
                catch
                {
                }
            });
        }


        var device = new DiscoveredDevice
        {
            ServiceName = serviceName,
            HostAddress = new List<string> { hostAddress },
            Port = port
        };


        // A completed sighting refreshes the last-seen time and cancels any pending shutdown
        // timer, which keeps the device through a goodbye that is followed by new answers.
        if (found)
        {
            // remember when it was last seen
            _lastSeenUtc[serviceName] = DateTime.UtcNow;

            // cancel pending shutdown removal
            if (_shutdownDebounce.TryRemove(serviceName, out var pending))
            {
                try { pending.Cancel(); } catch { }
                try { pending.Dispose(); } catch { }
            }

        }

        // 只在“新增”或“核心字段变化”时触发事件（避免每次查询都 notify）
        if (found)
        {
            if (deviceMap.TryGetValue(serviceName, out var exist) && exist.Port == device.Port)
            {
                // 端口相同：address 有变才继续
                var sameIp = exist.HostAddress.Contains(hostAddress, StringComparer.OrdinalIgnoreCase);
                if (sameIp)
                    return;
                exist.AddAddress(device.HostAddress);
                OnDeviceFound(exist, found);
                return;
            }

            // New or port-changed devices replace the map entry and are reported below.
            deviceMap[serviceName] = device;
        }

        OnDeviceFound(device, found);

    }

    /// <summary>
    /// Last filter before either event: it drops devices without a name, devices carrying an
    /// address of this machine and devices whose instance name matches the local one.
    /// </summary>
    private void OnDeviceFound(DiscoveredDevice device, bool found)
    {
        if (device == null)
            return;

        if (string.IsNullOrWhiteSpace(device.ServiceName))
            return;
        // ✅ 如果这个 device 的任一 HostAddress 命中本机 IP，就跳过（通常是初次发现）
        if (_localIps.Count > 0 &&
            device.HostAddress.Any(x => IPAddress.TryParse(x, out var ip) && _localIps.Contains(ip)))
        {
            return;
        }

        // 可选：再加一层“service name base 相等”过滤（兼容极端情况）
        if (!string.IsNullOrWhiteSpace(_localServiceName))
        {
            var baseName = device.ServiceName;
            // Example: with a local name of Desk, the name Desk._filetransfer._tcp.local is cut to
            // Desk at the index of the type and is skipped as self.
            var idx = baseName.IndexOf("._filetransfer._tcp", StringComparison.OrdinalIgnoreCase);
            if (idx > 0) baseName = baseName.Substring(0, idx);

            if (string.Equals(baseName, _localServiceName, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
        }

        if (found)
            DeviceFound?.Invoke(this, device);
        else
        {
            DeviceShutdown?.Invoke(this, device);
        }
    }

    /// <summary>
    /// Collects the unicast addresses of interfaces that are up, skipping loopback and tunnel
    /// interfaces and the unspecified addresses. If enumeration fails or finds nothing, it falls
    /// back to the IPv4 address used for the default route, and the set can still come out empty.
    /// </summary>
    static HashSet<IPAddress> GetAllLocalIps()
    {
        var set = new HashSet<IPAddress>();

        try
        {
            var nics = NetworkInterface.GetAllNetworkInterfaces();

            foreach (var nic in nics)
            {
                if (nic.OperationalStatus != OperationalStatus.Up)
                    continue;
                // 跳过 loopback / tunnel（点对点即便是 Up 也通常是 Tunnel，会干扰）
                if (nic.NetworkInterfaceType == NetworkInterfaceType.Loopback ||
                    nic.NetworkInterfaceType == NetworkInterfaceType.Tunnel)
                    continue;

                var ipProps = nic.GetIPProperties();
                foreach (var ua in ipProps.UnicastAddresses)
                {
                    var ip = ua.Address;

                    // 不要加 loopback
                    if (IPAddress.IsLoopback(ip))
                        continue;

                    // IPv4
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        if (!ip.Equals(IPAddress.Any))
                            set.Add(ip);
                        continue;
                    }

                    // IPv6
                    if (ip.AddressFamily == AddressFamily.InterNetworkV6)
                    {
                        // 过滤掉 IPv6 any
                        if (!ip.Equals(IPAddress.IPv6Any))
                            set.Add(ip);
                    }
                }
            }
        }
        catch
        {
            // ignored
        }
        if (set.Count == 0)
        {
            var defaultv4 = TryGetDefaultRouteLocalIpv4();
            if (defaultv4 != null)
            {
                set.Add(defaultv4);
            }
        }
        return set;
    }

    /// <summary>
    /// Local IPv4 address used for the default route (a connected UDP socket sends no packet).
    /// </summary>
    static IPAddress? TryGetDefaultRouteLocalIpv4()
    {
        try
        {
            // Connecting a UDP socket only selects a route and a local endpoint, so LocalEndPoint
            // gives the address the system would use; any failure, such as having no route,
            // returns null.
            using var s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            s.Connect("8.8.8.8", 53);
            return ((IPEndPoint)s.LocalEndPoint!).Address;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Returns false if it has already started or if any setup step throws.
    /// </summary>
    public bool Start(string serviceName, ushort port)
    {
        if (_serviceDiscovery != null)
            return false;

        try
        {
            // Store local service name for filtering
            _localServiceName = serviceName;

            // Get all local IP addresses to filter out self
            _localIps = GetAllLocalIps();

            _multicastService = new MulticastService();
            _serviceDiscovery = new ServiceDiscovery(_multicastService);

            // Makaretu sets AnswersContainsAdditionalRecords = !AlwaysQueryAdditionalRecords; with false,
            // only PTR is accepted as the "primary" question answer flow. Enable this so SRV/TXT/A in one
            // reply are processed in the same pass (common with responders that batch additional records).
            _serviceDiscovery.AnswersContainsAdditionalRecords = true;

            _serviceDiscovery.ServiceInstanceDiscovered += OnServiceInstanceDiscovered;
            _serviceDiscovery.ServiceInstanceShutdown += OnServiceInstanceShutdown;

            // Subscribe to AnswerReceived on the multicast service, not the service discovery
            _multicastService.AnswerReceived += OnAnswerReceived;

            _multicastService.Start();


            var profile = new ServiceProfile(
                instanceName: serviceName,
                serviceName: $"_filetransfer._tcp",
                port: port
            );
            // Adds the TXT property connstr=Server to the advertisement.
            profile.AddProperty("connstr", "Server");

            _serviceDiscovery.Advertise(profile);

            // Discovery must not rely on a single PTR: hotspot / Android stacks
            // often drop multicast or answer a subset of lookups (especially IPv6), so re-query on a timer
            // after a few fast retries.
            StartDiscoveryQueryLoop();
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Cancels the query loop and every pending shutdown timer and clears all maps. It then
    /// unsubscribes, unadvertises and disposes the discovery and multicast objects, and each of
    /// those steps checks for null, so it can be called more than once.
    /// </summary>
    public void Stop()
    {
        _pendingResolveRetries.Clear();
        _queryLoopCts?.Cancel();
        _queryLoopCts?.Dispose();
        _queryLoopCts = null;
        _lastSeenUtc.Clear();
        foreach (var kv in _shutdownDebounce)
        {
            try { kv.Value.Cancel(); } catch { }
            try { kv.Value.Dispose(); } catch { }
        }
        _shutdownDebounce.Clear();
        deviceMap.Clear();
        srvMap.Clear();
        ipMap.Clear();

        if (_serviceDiscovery != null)
        {
            _serviceDiscovery.ServiceInstanceDiscovered -= OnServiceInstanceDiscovered;
            _serviceDiscovery.ServiceInstanceShutdown -= OnServiceInstanceShutdown;
            _serviceDiscovery.Unadvertise();
            _serviceDiscovery.Dispose();
            _serviceDiscovery = null;
        }
        if (_multicastService != null)
        {
            _multicastService.AnswerReceived -= OnAnswerReceived;
            _multicastService.Stop();
            _multicastService.Dispose();
            _multicastService = null;
        }
    }

    public void Dispose()
    {
        Stop();
    }
    /// <summary>
    /// Sends a direct PTR question and an ANY question for the service type under .local, in
    /// addition to the PTR question that QueryServiceInstances sends.
    /// </summary>
    private void SendBrowseQueries()
    {
        if (_multicastService == null) return;
        try
        {
            var enumType = new DomainName("_filetransfer._tcp.local");

            // Direct browse: _filetransfer._tcp.<service.domain>
            _multicastService.SendQuery(
                enumType,
                DnsClass.IN,
                DnsType.PTR
            );

            _multicastService.SendQuery(
                enumType,
                DnsClass.IN,
                DnsType.ANY
            );
        }
        catch (Exception)
        {
        }
    }
    /// <summary>
    /// Does nothing before Start. The query loop calls it, and it can also be called directly to
    /// browse again at once.
    /// </summary>
    public void Query()
    {
        if (_serviceDiscovery == null)
            return;

        _serviceDiscovery.QueryServiceInstances("_filetransfer._tcp");
        SendBrowseQueries();
    }
}
