/*
 * Drives a WPF file-sharing window. It starts the shared host and fills DiscoveredDevices from
 * discovery events. Selecting a device opens an outgoing WebSocket connection, and the window
 * tracks a single active transfer session. The local host and the outgoing client both report
 * sessions through the same handlers: the first one reported while none is active becomes
 * ActiveSession, and later requests are refused. Handlers that may run off the UI thread go
 * through the window's dispatcher before touching bound state. A background loop pings, waits five
 * seconds and repeats, dropping the connection and device list when a ping fails; Dispose cancels
 * the shared token that ends it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Braratec.Shared.Interfaces;
using Braratec.Transfer.Extensions;

namespace Braratec.Transfer;

public sealed partial class QuickShareModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Shared token passed to connect, disconnect, send and the refresh delay; cancelling it in
    /// Dispose also ends the CheckNetwork loop at its next check.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();
    /// <summary>
    /// Outgoing client used when this side starts the connection; it is also a session service, so
    /// its sessions arrive through the same handlers as the host's.
    /// </summary>
    private readonly QuickShareWebSocketClient _client = new();
    private ClientProtocol _serverClient;
    private Window _window;
    /// <summary>
    /// Services whose CurrentSessionChanged, SessionRequested and LogMessage events are hooked by
    /// InitializeSessionServices.
    /// </summary>
    private HashSet<ITransferSessionService> _sessionServices = [];


    /// <summary>
    /// The one session the UI works with; the generated setter calls OnActiveSessionChanged, which
    /// moves the event subscriptions from the old session to the new one.
    /// </summary>
    [ObservableProperty]
    private ITransferSession activeSession;

    /// <summary>
    /// Computed from ActiveSession with no backing field, so callers raise
    /// OnPropertyChanged(nameof(CanSend)) by hand after each session or client change.
    /// </summary>
    public bool CanSend
    {
        get
        {
            var session = ActiveSession;
            return session != null && session.IsConnected;
        }
    }

    [ObservableProperty]
    private HostManager hostManager = Braratec.Transfer.HostManager.Current;

    [ObservableProperty]
    private string deviceName = "--";

    [ObservableProperty]
    private string networkName = "--";

    [ObservableProperty]
    private string statusText = "--";

    [ObservableProperty]
    private string statusBrush = "#ff6E7282";

    [ObservableProperty]
    private bool isConnecting;

    [ObservableProperty]
    private string connectingText = StringExtensions.LanguageValue("正在连接设备中...");

    /// <summary>
    /// 0 while disconnected (set by OnDisconnected), 1 after OnConnected.
    /// </summary>
    [ObservableProperty]
    private int stateIndex;

    /// <summary>
    /// True while an outgoing connection waits for the peer; cleared by OnConnected, OnDisconnected
    /// and CancelLink.
    /// </summary>
    [ObservableProperty]
    private bool waitingForAccept;

    [ObservableProperty]
    private string waitingText = StringExtensions.LanguageValue("等待对方确认接收...");

    private DiscoveredDevice selectedDiscoveredDevice;
    private DiscoveredDevice selectedConnectedDevice;
    /// <summary>
    /// Keeps DeviceFound and DeviceShutdown subscribed once, although RefreshDevices can run many
    /// times.
    /// </summary>
    private bool _deviceEventsHooked;
    /// <summary>
    /// Throttle for RefreshDevices: stays true for 1.2 seconds after each query.
    /// </summary>
    private bool isRefreshing = false;


    public QuickShareModel(Window window)
    {
        _window = window;

        HostManager = Braratec.Transfer.HostManager.Current;
        DiscoveredDevices = [];
        ConnectedDevices = [];
        Transfers = [];

        // Registers a lock object per collection with WPF binding, so bound views can follow
        // collection changes raised off the UI thread.
        BindingOperations.EnableCollectionSynchronization(DiscoveredDevices, new object());
        BindingOperations.EnableCollectionSynchronization(ConnectedDevices, new object());
        BindingOperations.EnableCollectionSynchronization(Transfers, new object());

        DeviceName = HostManager.DeviceName;
        NetworkName = HostManager.NetworkName;


        // A host that is already running is reused under its existing name instead of being
        // started again.
        if (!HostManager.IsStarted)
        {
            HostManager.Start(DeviceName);
        }

        _sessionServices.Add(HostManager.Host);
        _sessionServices.Add(_client);




        // Puts every status property into the disconnected state and clears ActiveSession before
        // the service events are hooked.
        OnDisconnected();
        InitializeSessionServices();

        // 当新客户端连上时刷新连接状态
        try
        {
            if (HostManager?.Host != null)
            {
                // A change in the host's client list can change the session's IsConnected, so
                // CanSend is re-evaluated.
                HostManager.Host.ClientDevicesChanged += (_, __) =>
                {
                    OnPropertyChanged(nameof(CanSend));
                };
            }
        }
        catch { }

        // 页面启动时自动刷新一次设备列表
        RefreshDevices();
        // Not awaited: the constructor returns at the loop's first await, and the ping itself runs
        // on the thread pool.
        CheckNetwork();
    }

    /// <summary>
    /// Sends one ICMP echo to the configured address with a 3000 ms timeout; any exception, such as
    /// no network or an unresolvable address, counts as unavailable.
    /// </summary>
    public static bool IsInternetAvailable()
    {
        try
        {
            using var ping = new Ping();
            PingReply reply = ping.Send(TransferOptions.InternetCheckAddress, 3000);
            return reply.Status == IPStatus.Success;
        }
        catch
        {
            return false;
        }
    }

    private async Task CheckNetwork()
    {
        while (!_cts.IsCancellationRequested) // 窗口关闭（Dispose）后停止
        {
            if (!await Task.Run(IsInternetAvailable)) // 同步 ping 最长 3 秒：不在界面线程上等
            {
                // Disconnect is fire-and-forget; the device list is cleared right away on the
                // UI-bound collection.
                _ = CloseConnectionWithoutAskingAsync();
                DiscoveredDevices.Clear();
            }
            await Task.Delay(5000);
        }
    }

    public ObservableCollection<DiscoveredDevice> DiscoveredDevices
    {
        get;
    }

    public ObservableCollection<DiscoveredDevice> ConnectedDevices
    {
        get;
    }

    public ObservableCollection<QuickShareTransferItem> Transfers
    {
        get;
    }

    /// <summary>
    /// Selecting a different non-null device starts ConnectToDeviceAsync without awaiting it.
    /// Setting null, as OnDisconnected and CancelLink do, only clears the value, and reassigning
    /// the same device does nothing because SetProperty returns false.
    /// </summary>
    public DiscoveredDevice SelectedDiscoveredDevice
    {
        get => selectedDiscoveredDevice;
        set
        {
            if (SetProperty(ref selectedDiscoveredDevice, value))
            {
                if (value != null)
                {
                    _ = ConnectToDeviceAsync(value);
                }
            }
        }
    }

    public DiscoveredDevice SelectedConnectedDevice { get => selectedConnectedDevice; set => SetProperty(ref selectedConnectedDevice, value); }

    /// <summary>
    /// Unhooking the old session and clearing its ResolveIncomingSavePath means an ended session
    /// can no longer raise events into this model or choose save paths.
    /// </summary>
    partial void OnActiveSessionChanged(ITransferSession oldValue, ITransferSession newValue)
    {
        if (oldValue != null)
        {
            oldValue.TransferStarted -= OnTransferStarted;
            oldValue.SessionStarted -= OnSessionStarted;
            oldValue.SessionEnded -= OnSessionEnded;
            oldValue.ResolveIncomingSavePath = null;
        }

        if (newValue != null)
        {
            newValue.TransferStarted += OnTransferStarted;
            newValue.SessionStarted += OnSessionStarted;
            newValue.SessionEnded += OnSessionEnded;
            newValue.ResolveIncomingSavePath = GetResolveIncomingSavePath;
        }
    }

    private void OnSessionStarted(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Only the end of the current session resets the UI; an end event from any other session is
    /// ignored.
    /// </summary>
    private void OnSessionEnded(object sender, EventArgs e)
    {
        if (sender == ActiveSession)
        {
            OnDisconnected();
        }
    }

    private void InitializeSessionServices()
    {
        foreach (var service in _sessionServices)
        {
            InitializeSessionService(service);
        }
    }

    /// <summary>
    /// Removing each handler before adding it keeps exactly one subscription per handler if a
    /// service is initialized twice; a null service is skipped.
    /// </summary>
    private void InitializeSessionService(ITransferSessionService service)
    {
        if (service != null)
        {
            service.CurrentSessionChanged -= OnServiceCurrentSessionChanged;
            service.SessionRequested -= OnSessionServiceSessionRequested;
            service.LogMessage -= AddLog;

            service.CurrentSessionChanged += OnServiceCurrentSessionChanged;
            service.SessionRequested += OnSessionServiceSessionRequested;
            service.LogMessage += AddLog;
        }
    }

    private void OnTransferStarted(object sender, QuickShareTransferItem e)
    {
        // Transfers from any session other than the active one are ignored.
        if (e == null || sender != ActiveSession)
        {
            return;
        }

        _window.Dispatcher.Invoke(() =>
        {
            // A blank Id gets a fresh GUID only for the lookup; e is added unchanged, so blank-Id
            // items never match an existing entry.
            var id = string.IsNullOrWhiteSpace(e.Id) ? Guid.NewGuid().ToString("N") : e.Id;
            var existing = Transfers.FirstOrDefault(t =>
                t != null &&
                string.Equals(t.Id, id, StringComparison.Ordinal));
            if (existing == null)
            {
                existing = e;
                try
                {
                    Transfers.Add(existing);
                }
                catch (Exception)
                {
                }
            }

            // 隐藏“等待对方确认接收...”
            WaitingText = "";
            OnPropertyChanged(nameof(CanSend));
        });
    }


    /// <summary>
    /// First-come rule: with no active session, a reported new session is adopted and OnConnected
    /// runs. With a session active, only a change whose old value is that session counts, as a
    /// disconnect; a new session from another service is ignored.
    /// </summary>
    private void OnServiceCurrentSessionChanged(object sender, ValueChangedEventArgs<ITransferSession> args)
    {
        _window.Dispatcher.Invoke(() =>
        {
            if (ActiveSession != null)
            {
                if (args.OldValue == ActiveSession)
                {
                    OnDisconnected();
                }
            }
            else if (args.NewValue != null)
            {
                ActiveSession = args.NewValue;
                OnConnected();
            }
            OnPropertyChanged(nameof(CanSend));
        });
    }

    [RelayCommand]
    private async Task CloseConnectionAsync()
    {
        // Received items are snapshotted before the dialog, so the delete list is fixed at that
        // moment.
        var list = Transfers.Where(x => x.TransferType == TransferType.Receive).ToArray();

        var isConfirm = TipMessageBox.Show(_window, StringExtensions.LanguageValue("提示"), StringExtensions.LanguageValue("断开连接，您传输的照片仍保存在本地？"), ok: StringExtensions.LanguageValue("保留"), cancel: StringExtensions.LanguageValue("不保留"));
        // Only an explicit false answer deletes the files. Deletion runs in the background: each
        // item is disposed, then after 100 ms its file is deleted, and per-item failures are
        // swallowed so the remaining files are still tried.
        if (isConfirm == false)
        {
            _ = Task.Run(async () =>
            {
                foreach (var file in list)
                {
                    try { file.Dispose(); } catch { }

                    try
                    {
                        await Task.Delay(100);
                        var path = file.FilePath;
                        if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
                        {
                            File.Delete(path);
                        }
                    }
                    catch { }
                }
            });
        }

        var session = ActiveSession;
        if (session != null)
        {
            try
            {
                await session.DisconnectAsync(_cts.Token);
            }
            catch { }
        }
        else
        {
            // Without an active session, the outgoing client is disconnected instead.
            try { await _client.DisconnectAsync(_cts.Token); } catch { }
        }
        // Runs even when disconnecting threw, so the UI always returns to the disconnected state.
        OnDisconnected();

        OnPropertyChanged(nameof(CanSend));
    }


    /// <summary>
    /// Same disconnect path as CloseConnectionAsync but with no prompt and no file deletion; the
    /// network loop calls it when a ping fails.
    /// </summary>
    private async Task CloseConnectionWithoutAskingAsync()
    {
        var list = Transfers.Where(x => x.TransferType == TransferType.Receive).ToArray();
        var session = ActiveSession;
        if (session != null)
        {
            try
            {
                await session.DisconnectAsync(_cts.Token);
            }
            catch { }
        }
        else
        {
            try { await _client.DisconnectAsync(_cts.Token); } catch { }
        }
        OnDisconnected();
        OnPropertyChanged(nameof(CanSend));
    }

    public void RefreshDevicesCommand()
    {
        RefreshDevices();
    }

    public void PickAndSend()
    {
        try
        {
            if (!CanSend) return;
            if (ActiveSession != null)
            {
                // EnsureHandle creates the window handle if needed so the picker has an owner;
                // each returned path that exists is sent fire-and-forget, and missing paths are
                // skipped.
                var paths = Ioc.Default.GetService<IPhotoService>()
                    .OpenSelectMultPhotoWindow(new WindowInteropHelper(_window).EnsureHandle());
                if (paths != null && paths.Count > 0)
                {
                    foreach (var p in paths)
                    {
                        if (File.Exists(p))
                        {
                            _ = ActiveSession.SendFileAsync(p, _cts.Token);
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Handed to the active session to place an incoming file; an empty string refuses it. The
    /// folder is TransferDirectory when set, otherwise My Pictures.
    /// </summary>
    private string GetResolveIncomingSavePath(string fileName, long fileSize)
    {
        var folder = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
        if (!string.IsNullOrWhiteSpace(TransferOptions.TransferDirectory))
        {
            folder = TransferOptions.TransferDirectory;
        }

        // Twice the file size must be free: a 50 MB file needs 100 MB available.
        if (!CanFolderSave(folder, fileSize * 2))
        {
            return string.Empty;
        }

        // Only the last path segment of the sender's name is kept, and the names ".", ".." and
        // blank are rejected.
        var name = Path.GetFileName(fileName ?? string.Empty);
        if (string.IsNullOrWhiteSpace(name) || name == "." || name == "..")
        {
            return string.Empty;
        }

        var path = Path.Combine(folder, name);

        var baseFull = Path.GetFullPath(folder);
        // Adding the trailing separator makes the prefix test exact: with base "C:\Pics\", a
        // target "C:\Pics2\a.jpg" fails instead of matching "C:\Pics".
        if (!baseFull.EndsWith(Path.DirectorySeparatorChar) && !baseFull.EndsWith(Path.AltDirectorySeparatorChar))
        {
            baseFull += Path.DirectorySeparatorChar;
        }

        var targetFull = Path.GetFullPath(path);
        if (!targetFull.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
        {
            return string.Empty;
        }

        return path;
    }

    /// <summary>
    /// Reduces the path to its parent's drive root and returns that drive's AvailableFreeSpace; a
    /// blank path falls back to My Pictures, and an unready drive or any error gives 0, which makes
    /// CanFolderSave refuse.
    /// </summary>
    private static long GetAvailableDiskBytes(string pathOrFolder)
    {
        try
        {
            var path = pathOrFolder;
            if (!string.IsNullOrWhiteSpace(pathOrFolder))
            {
                var dir = Path.GetDirectoryName(pathOrFolder);
                if (!string.IsNullOrWhiteSpace(dir))
                {
                    path = dir;
                }
            }

            if (string.IsNullOrWhiteSpace(path))
            {
                path = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            }

            var root = Path.GetPathRoot(path);
            if (string.IsNullOrWhiteSpace(root))
            {
                return 0;
            }

            var drive = new DriveInfo(root);
            return drive.IsReady ? drive.AvailableFreeSpace : 0;
        }
        catch
        {
            return 0;
        }
    }

    /// <summary>
    /// Sizes of zero or less pass without a disk check; otherwise the parent of folder is handed to
    /// GetAvailableDiskBytes, and since only its drive root is used the result is that drive's free
    /// space. A blank path or any error refuses.
    /// </summary>
    private bool CanFolderSave(string folder, long fileSize)
    {
        try
        {
            if (fileSize <= 0)
            {
                return true;
            }

            var path = folder;
            if (!string.IsNullOrWhiteSpace(folder))
            {
                var dir = Path.GetDirectoryName(folder);
                if (!string.IsNullOrWhiteSpace(dir))
                {
                    path = dir;
                }
            }

            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }

            var available = GetAvailableDiskBytes(path);
            if (available < fileSize)
            {
                return false;
            }

            return true;
        }
        catch
        {
            return false;
        }
    }

    private void RefreshDevices()
    {
        // Skips while a refresh is in flight or before the host and its device service exist.
        if (isRefreshing || HostManager.DeviceService == null || HostManager.Host == null)
        {
            return;
        }

        isRefreshing = true;
        try
        {
            if (!_deviceEventsHooked)
            {
                HostManager.DeviceService.DeviceFound += OnDeviceFound;
                HostManager.DeviceService.DeviceShutdown += OnDeviceShutdown;
                _deviceEventsHooked = true;
            }

            HostManager.DeviceService.Query();

            _ = Task.Run(async () =>
            {
                try
                {
                    // When the token is cancelled the delay throws, and the catch still clears the
                    // flag.
                    await Task.Delay(1200, _cts.Token).ConfigureAwait(false);
                    isRefreshing = false;
                }
                catch
                {
                    isRefreshing = false;
                }
            });
        }
        catch
        {
            isRefreshing = false;
        }
    }

    /// <summary>
    /// Builds the key used to match discovery events to list entries: "address|port" from the first
    /// non-blank host address, otherwise the stripped service name with the port. With no address,
    /// "PC1._filetransfer._tcp.local." on port 8080 trims to "PC1._filetransfer._tcp.local" and
    /// becomes "PC1|8080".
    /// </summary>
    private static string NormalizeServiceKey(DiscoveredDevice d)
    {
        var svc = d?.ServiceName ?? string.Empty;
        svc = svc.Trim();
        svc = svc.TrimEnd('.');

        // 常见三种格式：
        // 1) "DESKTOP-XXXX._filetransfer._tcp.local."
        // 2) "DESKTOP-XXXX._filetransfer._tcp."
        // 3) "DESKTOP-XXXX._filetransfer._tcp"
        // 统一剥离 "._filetransfer._tcp" safe name (不区分大小写)
        var idx = svc.IndexOf("._filetransfer._tcp", StringComparison.OrdinalIgnoreCase);
        // idx must be above zero, so a name that starts with the suffix is left whole.
        if (idx > 0)
        {
            svc = svc.Substring(0, idx);
        }
        else
        {
            // 兜底：再尝试去掉 "_filetransfer._tcp" 后缀
            idx = svc.IndexOf("_filetransfer._tcp", StringComparison.OrdinalIgnoreCase);
            if (idx > 0)
            {
                svc = svc.Substring(0, idx).TrimEnd('.');
            }
        }

        // 优先用 IP 做唯一键（更可靠）
        var ip = d?.HostAddress?.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x))?.Trim();
        if (!string.IsNullOrWhiteSpace(ip))
        {
            return $"{ip}|{d.Port}";
        }

        // 兜底：用 service/端口
        return $"{svc}|{d.Port}";
    }

    /// <summary>
    /// Key to the UTC time it was last added; touched only inside dispatcher calls, and forgotten
    /// when the device shuts down.
    /// </summary>
    private readonly Dictionary<string, DateTime> _deviceLastAdd = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Events with no Display text are ignored.
    /// </summary>
    private void OnDeviceFound(object sender, DiscoveredDevice item)
    {
        if (item == null || string.IsNullOrWhiteSpace(item.Display))
        {
            return;
        }

        _window.Dispatcher.Invoke(() =>
        {
            var key = NormalizeServiceKey(item);
            // 去抖：同一设备短时间内可能收到多次 found（mDNS + TXT + query），这里做一次“最近添加”时间窗口。
            if (_deviceLastAdd.TryGetValue(key, out var last))
            {
                // An event for a key added less than 800 ms ago is dropped without refreshing the
                // timestamp, so the window runs from the last accepted event.
                if ((DateTime.UtcNow - last).TotalMilliseconds < 800)
                {
                    return;
                }
            }
            _deviceLastAdd[key] = DateTime.UtcNow;

            // 同一设备（同名或同 IP）只保留一个
            var existing = DiscoveredDevices.FirstOrDefault(d =>
                d != null &&
                string.Equals(NormalizeServiceKey(d), key, StringComparison.OrdinalIgnoreCase));

            if (existing == null)
            {
                DiscoveredDevices.Add(item);
                return;
            }

            // 已存在：合并地址
            existing.AddAddress(item.HostAddress);
        });
    }

    /// <summary>
    /// Removes every entry whose key matches, and clears the debounce time so a device that comes
    /// back is added at once.
    /// </summary>
    private void OnDeviceShutdown(object sender, DiscoveredDevice item)
    {
        if (item == null || string.IsNullOrWhiteSpace(item.Display))
        {
            return;
        }

        _window.Dispatcher.Invoke(() =>
        {
            var key = NormalizeServiceKey(item);
            // 这里移除所有键相同的设备
            var removed = DiscoveredDevices.Where(d =>
                d != null &&
                string.Equals(NormalizeServiceKey(d), key, StringComparison.OrdinalIgnoreCase)).ToList();

            if (removed.Any())
            {
                foreach (var r in removed)
                {
                    DiscoveredDevices.Remove(r);
                }
            }

            _deviceLastAdd.Remove(key);
        });
    }

    /// <summary>
    /// Only resets these properties; setting the selection to null does not start a connection.
    /// </summary>
    [RelayCommand]
    public void CancelLink()
    {
        WaitingForAccept = false;
        SelectedConnectedDevice = null;
        SelectedDiscoveredDevice = null;
    }

    public void CancelSend(QuickShareTransferItem item)
    {
        if (item == null)
        {
            return;
        }
        // With no active session this does nothing.
        ActiveSession?.CancelTransferring(item);
    }

    private async Task ConnectToDeviceAsync(DiscoveredDevice device)
    {
        IsConnecting = true;
        ConnectingText = "正在连接设备中...";
        WaitingForAccept = true;

        try
        {
            // The handshake has a 20-second timeout and falls back to the machine name when
            // DeviceName is blank.
            await _client.ConnectWithHandshakeAsync(device.WebSocketUri, TimeSpan.FromSeconds(20), string.IsNullOrWhiteSpace(DeviceName) ? Environment.MachineName : DeviceName, _cts.Token);

            // Success does not call OnConnected here; that follows from the client's
            // CurrentSessionChanged event. A client still not connected after 500 ms resets the
            // UI.
            await Task.Delay(500);

            if (!_client.IsConnected)
            {
                OnDisconnected();
            }
        }
        catch (Exception)
        {
            OnDisconnected();
        }
        finally
        {
            IsConnecting = false;
        }
    }

    private void OnConnected()
    {
        var peerName = ActiveSession?.Name;
        try
        {
            // Clears the previous session's transfers before showing the new peer.
            Transfers.Clear();
        }
        catch (Exception)
        {
        }

        StatusText = $"({StringExtensions.LanguageValue("已连接")} {peerName})";
        StatusBrush = "#ff2BBB8A";
        StateIndex = 1;
        WaitingForAccept = false;
    }

    private void OnDisconnected()
    {
        // Setting ActiveSession to null detaches the old session's handlers through
        // OnActiveSessionChanged.
        ActiveSession = null;
        WaitingForAccept = false;
        StatusText = StringExtensions.LanguageValue("未连接");
        StatusBrush = "#ff6E7282";
        StateIndex = 0;
        SelectedConnectedDevice = null;
        // Clearing the selection makes a later pick of the same device a real change, so its
        // setter connects again.
        SelectedDiscoveredDevice = null;
    }

    private void OnSessionServiceSessionRequested(object sender, SessionRequestedEventArgs e)
    {
        // Accepts a requested session only while none is active, which keeps a single session at a
        // time.
        e.Accept = (ActiveSession == null);
    }

    private void AddLog(string message)
    {
    }

    /// <summary>
    /// Each step has its own try so one failure does not skip the rest; the client and shared host
    /// are disposed before the token is cancelled.
    /// </summary>
    public void Dispose()
    {
        try
        {
            _client?.Dispose();
        }
        catch
        {
        }

        try
        {
            HostManager?.Dispose();
        }
        catch
        {
        }

        try
        {
            _cts.Cancel();
        }
        catch
        {
        }
    }
}
