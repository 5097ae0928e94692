/*
 * Describes one discovered peer: its instance name, the addresses it was seen at and its port. It
 * also derives a display name and a WebSocket URI at /ws. AddAddress merges addresses and raises
 * PropertyChanged, so bound views of the address list refresh.
 */
using System.Net;
using System.Net.Sockets;
using System.ComponentModel;

namespace Braratec.Transfer;

public sealed class DiscoveredDevice : INotifyPropertyChanged
{
    public required string ServiceName { get; init; }  // ✅ 真正唯一标识
    public required List<string> HostAddress { get; set; }
    public required Int32 Port { get; init; }
    public Uri WebSocketUri => new($"ws://{GetUriHost()}:{Port}/ws");

    public string Display => GetSimpleName(ServiceName) ?? "";
    public event PropertyChangedEventHandler? PropertyChanged;
    public string IPAddressDisplay => string.Join(";", HostAddress.Select(x => $"{x}:{Port}")) ?? "";
    public override string ToString()
    {
        return Display;
    }

    private string GetUriHost()
    {
        // Prefers the first IPv4 address, then the first address of any kind, then an empty host.
        var host = HostAddress.FirstOrDefault(x =>
                       IPAddress.TryParse(x, out var ip) && ip.AddressFamily == AddressFamily.InterNetwork)
                   ?? HostAddress.FirstOrDefault()
                   ?? string.Empty;

        if (IPAddress.TryParse(host, out var parsed) && parsed.AddressFamily == AddressFamily.InterNetworkV6)
            return $"[{host}]";

        return host;
    }
    private string GetSimpleName(string? serverName)
    {
        // 示例：Transfer---Server-PC._filetransfer._tcp
        if (string.IsNullOrEmpty(serverName))
            return string.Empty;
        // 定位（忽略大小写）
        var index = serverName.IndexOf("._filetransfer._tcp", StringComparison.OrdinalIgnoreCase);
        if (index > 0)
        {
            serverName = serverName.Substring(0, index);
            // Also drops the text after the last underscore, so Desk_01._filetransfer._tcp becomes
            // Desk; a name without the type keeps its full text.
            index = serverName.LastIndexOf('_');
            if (index > 0)
            {
                serverName = serverName.Substring(0, index);
            }

        }
        return serverName;
    }

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public void AddAddress(List<string> address)
    {
        HostAddress.AddRange(address);
        // Assigns a new list without duplicates, so references to the old list do not see the
        // merge.
        HostAddress = HostAddress.Distinct().ToList();
        OnPropertyChanged(nameof(IPAddressDisplay));
    }
}
