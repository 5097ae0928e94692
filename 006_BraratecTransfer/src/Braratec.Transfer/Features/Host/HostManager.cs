/*
 * Holds one process-wide instance that starts and stops a TransferHost together with a
 * DeviceService, and exposes device name, network name, token, address and start state as
 * observable properties. Start creates the host and hands it a callback that takes a port and
 * tries to start a DeviceService; the token and service are stored only when that succeeds. Stop
 * disposes the service before the host. Stop runs from Dispose and from the WPF application's Exit
 * event.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Braratec.Transfer;

public partial class HostManager : ObservableObject, IDisposable
{
    /// <summary>
    /// The constructor is private, so this property is the only way to get an instance.
    /// </summary>
    public static HostManager Current { get; } = new();
    public TransferHost Host { get; private set; }
    public DeviceService DeviceService { get; private set; }
    [ObservableProperty]
    private string deviceName = Environment.MachineName;
    [ObservableProperty]
    private string networkName = "--";
    [ObservableProperty]
    private bool isStarted;
    [ObservableProperty]
    private string deviceToken = "0";
    [ObservableProperty]
    private string address = "0.0.0.0";

    private HostManager()
    {
        // Fills NetworkName so bindings show real interface data before Start is called.
        RefreshNetworkInfo();
    }

    /// <summary>
    /// 开始
    /// </summary>
    /// <param name="deviceName"></param>
    public void Start(string deviceName = null)
    {
        // Further calls are ignored while started; call Stop before starting again under a new
        // name.
        if (this.IsStarted) return;
        // A null or blank argument falls back to the machine name; otherwise the name is trimmed,
        // e.g. "  Lab1 " becomes "Lab1".
        this.DeviceName = string.IsNullOrWhiteSpace(deviceName) ? Environment.MachineName : deviceName.Trim();
        Host = new TransferHost(this.DeviceName);
        Host.Start((ushort port) =>
        {
            try
            {
                var service = new DeviceService();
                // For example, name "Lab1" with tick count 12345 gives "Lab1_12345".
                var token = $"{this.DeviceName}_{Environment.TickCount}";
                // The boolean tells the host whether the service started; on failure or exception
                // the service is not kept and DeviceToken is left unchanged.
                if (service.Start(token, port))
                {
                    this.DeviceToken = token;
                    this.DeviceService = service;
                    return true;
                }
                service.Dispose();
                return false;
            }
            catch
            {
                return false;
            }
        });
        this.RefreshNetworkInfo();
        if (System.Windows.Application.Current != null)
        {
            System.Windows.Application.Current.Exit += OnExit;
        }
        // Set last, so if Host.Start throws, IsStarted stays false.
        this.IsStarted = true;
    }

    private void OnExit(object sender, System.Windows.ExitEventArgs e)
    {
        this.Stop();
    }

    /// <summary>
    /// 停止
    /// </summary>
    public void Stop()
    {
        if (!this.IsStarted) return;
        // Each disposal is wrapped on its own, so a failing service dispose does not stop the host
        // from being disposed.
        try { this.DeviceService?.Dispose(); } catch { }
        this.DeviceService = null;
        try { Host?.Dispose(); } catch { }
        Host = null;
        this.IsStarted = false;
    }

    public void RefreshNetworkInfo()
    {
        this.NetworkName = GetCurrentNetworkName();
    }

    private static string GetCurrentNetworkName()
    {
        try
        {
            // OrderByDescending on a bool puts wireless interfaces first, so FirstOrDefault below
            // picks one if any is up.
            var wlanInterfaces = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up)
                .OrderByDescending(n => n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                .ToList();

            var allIPs = new List<string>();
            foreach (var n in wlanInterfaces)
            {
                foreach (var ip in n.GetIPProperties().UnicastAddresses)
                {
                    if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        var addr = ip.Address.ToString();
                        // Skips loopback and addresses already seen on another interface.
                        if (addr != "127.0.0.1" && !allIPs.Contains(addr))
                            allIPs.Add(addr);
                    }
                }
            }

            return wlanInterfaces.FirstOrDefault()?.Name + $"({string.Join(";", allIPs)})";
        }
        catch
        {
            return "--";
        }
    }

    public void Dispose()
    {
        this.Stop();
    }
}
