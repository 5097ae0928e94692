/*
 * Drives a transfer window: it collects session services (the shared HostManager's host when
 * present, plus a WebSocket client) into a set and subscribes to their session-change,
 * session-request and log events. The first session reported while none is active becomes
 * ActiveSession, whose setter moves transfer and lifecycle handlers and the incoming save-path
 * resolver onto it. OnConnected and OnDisconnected own the status text, colour and StateIndex.
 * Selecting a discovered device starts a client handshake, PickAndSend sends picked photos, and
 * CloseConnection disconnects, restarts the host and rebuilds the service set. Service callbacks
 * are marshalled to the window dispatcher.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json.Linq;
using Braratec.Shared.Interfaces;
using Braratec.Transfer.Extensions;
using Braratec.Transfer.Helper;
using System.Collections.ObjectModel;
using System.IO;
using System.Net.WebSockets;
using System.Windows;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Threading;

namespace Braratec.Transfer
{
    public sealed partial class TransferViewModel : ObservableObject, IDisposable
    {
        private ClientProtocol _serverClient;
        private Window _window;
        /// <summary>
        /// Computed, so handlers raise PropertyChanged for it by hand whenever the session or its
        /// connection state may have changed.
        /// </summary>
        public bool CanSend => ActiveSession != null && ActiveSession.IsConnected == true;


        /// <summary>
        /// Order matters: the service set must be filled before InitializeSessionServices
        /// subscribes to it, and OnDisconnected sets the initial not-connected status before any
        /// event can arrive.
        /// </summary>
        public TransferViewModel(Window window)
        {
            _window = window;
            this.HostManager = HostManager.Current;

            DiscoveredDevices = new ObservableCollection<DiscoveredDevice>();
            ConnectedDevices = new ObservableCollection<DiscoveredDevice>();
            Transfers = new ObservableCollection<QuickShareTransferItem>();

            // Each collection gets its own lock object so WPF bindings tolerate changes made off
            // the UI thread.
            BindingOperations.EnableCollectionSynchronization(DiscoveredDevices, new object());
            BindingOperations.EnableCollectionSynchronization(ConnectedDevices, new object());
            BindingOperations.EnableCollectionSynchronization(Transfers, new object());

            DeviceName = this.HostManager.DeviceName;
            NetworkName = TransferOptions.WifiName;

            // HostManager.Current is shared, so an already started host is reused rather than
            // started again.
            if(!this.HostManager.IsStarted) {
                this.HostManager.Start(DeviceName);
            }

            // Host is added only when present, while the client is always added, so a session can
            // come from either side.
            if (this.HostManager.Host != null) {
                _sessionServices.Add(this.HostManager.Host);
            }
            _sessionServices.Add(_client);
            OnDisconnected();

            InitializeSessionServices();
        }

        [ObservableProperty]
        HostManager hostManager = HostManager.Current;

        /// <summary>
        /// One token is shared by connects, disconnects and sends; it is cancelled only in Dispose.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        private readonly QuickShareWebSocketClient _client = new QuickShareWebSocketClient();
      
        /// <summary>
        /// Rebuilt by CloseConnection after the host restarts, so it reflects the current
        /// HostManager.Host.
        /// </summary>
        private HashSet<ITransferSessionService> _sessionServices = new HashSet<ITransferSessionService>();

        [ObservableProperty]
        ITransferSession activeSession;

        /// <summary>
        /// Detaching from the old session first means only the active session can add transfers,
        /// end the connection or receive the save-path resolver; setting null detaches everything.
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

        [ObservableProperty]
        private string deviceName = "--";

        [ObservableProperty]
        private string networkName = "--";

        [ObservableProperty]
        private string statusText = "未连接".LanguageValue();

        [ObservableProperty]
        private string statusBrush = "#373944";

        [ObservableProperty]

        bool isConnecting = false;

        [ObservableProperty]
        string connectingText = "正在连接设备中...".LanguageValue();

        /// <summary>
        /// 0 while disconnected and 1 while connected, as set by OnDisconnected and OnConnected.
        /// </summary>
        [ObservableProperty]
        int stateIndex = 0;

        [ObservableProperty]
        string waitingText = "等待对方确认接收...".LanguageValue();
        [ObservableProperty]
        bool waitingForAccept = false;

        public ObservableCollection<DiscoveredDevice> DiscoveredDevices { get; }
        public ObservableCollection<DiscoveredDevice> ConnectedDevices { get; }

        public ObservableCollection<QuickShareTransferItem> Transfers { get; }

        public void RefreshDevicesCommand()
        {

        }

        private void RefreshDevices() {
        }


        private DiscoveredDevice selectedDiscoveredDevice;
        public DiscoveredDevice SelectedDiscoveredDevice
        {
            get => selectedDiscoveredDevice;
            set
            {
                // SetProperty returns false for an unchanged value, so reselecting the current
                // device does not connect twice; the connect task is not awaited, so the setter
                // returns at once.
                if (SetProperty(ref selectedDiscoveredDevice, value) && value != null)
                {
                    ConnectToDeviceAsync(value);
                }
            }
        }

        private DiscoveredDevice selectedConnectedDevice;
        public DiscoveredDevice SelectedConnectedDevice
        {
            get => selectedConnectedDevice;
            set => SetProperty(ref selectedConnectedDevice, value);
        }

        private bool _deviceEventsHooked = false;
        private bool isRefreshing;
        private void OnDeviceFound(object sender, DiscoveredDevice item)
        {
        }
        private void OnDeviceShutdown(object sender, DiscoveredDevice item)
        {
        }

        private void OnSessionStarted(object sender, EventArgs e)
        {
            // 会话在 CurrentSessionChanged 之后才 IsConnected：此时才能发送
            OnPropertyChanged(nameof(CanSend));
        }

        private void OnSessionEnded(object sender, EventArgs e)
        {
            // End events from sessions other than the active one are ignored.
            if (sender == ActiveSession)
            {
                OnDisconnected();
            }
        }

        private void InitializeSessionServices()
        {
            foreach (var p in _sessionServices)
            {
                InitializeSessionService(p);
            }
        }

        private void InitializeSessionService(ITransferSessionService service)
        {
            if (service != null)
            {
                // Removing before adding makes repeat calls, such as the one in CloseConnection,
                // leave exactly one subscription per service.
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
            if (e == null) return;

            if (sender != ActiveSession)
                return;
            _window.Dispatcher.Invoke(() =>
            {
                // A blank Id gets a fresh GUID, which matches no existing item, so such transfers
                // are always added; items with a known Id are added only once.
                string id = string.IsNullOrWhiteSpace(e.Id) ? Guid.NewGuid().ToString("N") : e.Id;
                var existing = Transfers.FirstOrDefault(t => t != null && string.Equals(t.Id, id, StringComparison.Ordinal));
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
                WaitingText = "";
                OnPropertyChanged(nameof(CanSend));
            });
        }

        private void OnServiceCurrentSessionChanged(object sender, ValueChangedEventArgs<ITransferSession> args)
        {
            // A session is adopted only while none is active; if the active session is the one
            // being replaced, the view resets instead. E.g. old=null, new=S with nothing active
            // sets ActiveSession to S and shows connected; a later old=S, new=T resets to
            // disconnected and leaves T unadopted in this call.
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
           await  CloseConnection();
        }

        /// <summary>
        /// Returns false only when the keep/discard prompt is dismissed; otherwise true, since each
        /// stage swallows its own errors.
        /// </summary>
        public async Task<bool> CloseConnection()
        {
            try
            {
                // Only received items are offered for deletion; sent files are never touched.
                var recv = Transfers.Where(x => x.TransferType == TransferType.Receive).ToArray();
                if (recv != null && recv.Length > 0)
                {
                    var result = TipMessageBox.Show(_window, "提示".LanguageValue(), "断开连接，您传输的照片仍保存在本地？".LanguageValue(), "保留".LanguageValue(), "不保留".LanguageValue());
                    // A null result aborts the whole close; false disposes each received item and
                    // deletes its file if it still exists; true keeps the files.
                    if (result == null) { return false; }
                    if (result == false)
                    {
                        foreach (var item in recv)
                        {
                            try { item.Dispose(); } catch { }
                            try
                            {
                                var path = item.FilePath;
                                if (!string.IsNullOrWhiteSpace(path) && System.IO.File.Exists(path))
                                    System.IO.File.Delete(path);
                            }
                            catch { }
                        }
                    }
                }
                try
                {
                    // Disconnects the active session when there is one, otherwise the client
                    // directly.
                    var session = ActiveSession;
                    if (session != null)
                        await session.DisconnectAsync(_cts.Token);
                    else
                        await _client.DisconnectAsync(_cts.Token);
                }
                catch { }
                try
                {
                    // Restarting the host and clearing the lists starts discovery afresh, which is
                    // why the service set is rebuilt from the current HostManager.Host below.
                    HostManager.Stop();
                    _deviceEventsHooked = false;
                    Transfers.Clear();
                    DiscoveredDevices.Clear();
                    ConnectedDevices.Clear();
                    if (!HostManager.IsStarted)
                    {
                        HostManager.Start(DeviceName);
                    }
                }
                catch { }

                _sessionServices.Clear();
                if (HostManager.Host != null)
                {
                    _sessionServices.Add(HostManager.Host);
                }
                _sessionServices.Add(_client);
                InitializeSessionServices();
                OnDisconnected();
                OnPropertyChanged(nameof(CanSend));
            }
            catch (Exception)
            {

            }

            return true;
        }
        /// <summary>
        /// Disconnects without prompting, without restarting the host and without clearing
        /// transfers; only the connection status is reset.
        /// </summary>
        private async Task CloseConnectionWithoutAskingAsync()
        {
            var recv = Transfers.Where(x => x.TransferType == TransferType.Receive).ToArray();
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
                try
                {
                    await _client.DisconnectAsync(_cts.Token);
                }
                catch { }
            }
            OnDisconnected();
            OnPropertyChanged(nameof(CanSend));
        }

        public void PickAndSend()
        {
            try
            {
                if (!CanSend) return;
                if (ActiveSession != null)
                {
                    var photoService = Ioc.Default.GetService<IPhotoService>();

                    if (photoService != null)
                    {
                        // EnsureHandle creates the window handle if needed so the picker has an
                        // owner.
                        var paths = photoService.OpenSelectMultPhotoWindow(new WindowInteropHelper(_window).EnsureHandle());
                        if (paths != null && paths.Count > 0)
                        {
                            foreach (var filename in paths)
                            {
                                // Paths that no longer exist are skipped; each SendFileAsync is
                                // started without awaiting, so several sends can run at once.
                                if (File.Exists(filename))
                                {
                                    ActiveSession.SendFileAsync(filename, _cts.Token);
                                }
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
        /// Save-path resolver handed to the active session; an empty result refuses the file. The
        /// folder is TransferOptions.TransferDirectory when set, else My Pictures, and only the
        /// name part is kept, so "..\x.jpg" becomes x.jpg in that folder. Twice the file size must
        /// be free, e.g. a 50 MB file needs 100 MB.
        /// </summary>
        private string GetResolveIncomingSavePath(string fileName, long fileSize)
        {
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            if (!string.IsNullOrWhiteSpace(TransferOptions.TransferDirectory))
            {
                folder = TransferOptions.TransferDirectory;
            }
            var name = Path.GetFileName(fileName);
            if (string.IsNullOrWhiteSpace(name) || name == "." || name == "..")
            {
                return string.Empty;
            }
            if (!CanFolderSave(folder, fileSize * 2)) {
                return string.Empty;
            }
            return Path.Combine(folder, name);
        }

        /// <summary>
        /// Walks the path to its drive root and returns that drive's free space; a missing root, a
        /// drive that is not ready or any error yields 0, which callers read as no space.
        /// </summary>
        private static long GetAvailableDiskBytes(string pathOrFolder)
        {
            try
            {
                var target = pathOrFolder;
                if (!string.IsNullOrWhiteSpace(pathOrFolder))
                {
                    var dirPart = Path.GetDirectoryName(pathOrFolder);
                    if (!string.IsNullOrWhiteSpace(dirPart)) target = dirPart;
                }
                if (string.IsNullOrWhiteSpace(target))
                    target = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                var root = Path.GetPathRoot(target);
                if (string.IsNullOrWhiteSpace(root)) return 0;
                var drive = new DriveInfo(root);
                return drive.IsReady ? drive.AvailableFreeSpace : 0;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Zero or negative sizes always pass. Otherwise any path on the drive gives the same root,
        /// e.g. D:\Photos → D:\, whose free bytes must reach fileSize.
        /// </summary>
        bool CanFolderSave(string folder, long fileSize) 
        {
            try
            {
                if (fileSize <= 0) return true;
                var target = folder;
                if (!string.IsNullOrWhiteSpace(folder))
                {
                    var dirPart = Path.GetDirectoryName(folder);
                    if (!string.IsNullOrWhiteSpace(dirPart)) target = dirPart;
                }
                if (string.IsNullOrWhiteSpace(target))
                    return false;
                if (GetAvailableDiskBytes(target) < fileSize)
                {
                    return false;
                }
                return true;
            }
            catch
            {

            }
            return false;
        }

        private static string NormalizeServiceKey(DiscoveredDevice d)
        {
            string svc = d?.ServiceName ?? string.Empty;
            svc = svc.Trim();
            svc = svc.TrimEnd('.');
            var cut = svc.IndexOf("._filetransfer._tcp", StringComparison.OrdinalIgnoreCase);
            if (cut > 0) svc = svc.Substring(0, cut);
            else
            {
                cut = svc.IndexOf("_filetransfer._tcp", StringComparison.OrdinalIgnoreCase);
                if (cut > 0)
                    svc = svc.Substring(0, cut).TrimEnd('.');
            }
            var ip = d?.HostAddress?.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x))?.Trim() ?? string.Empty;
            if (!string.IsNullOrWhiteSpace(ip))
                return $"{ip}|{d.Port}";
            return $"{svc}|{d.Port}";
        }

        [RelayCommand]
        public void CancelLink()
        {
            WaitingForAccept = false;
            SelectedConnectedDevice = null;
            // A null selection does not start a connect, since the setter only connects for
            // non-null values.
            SelectedDiscoveredDevice = null;
        }


        public void CancelSend(QuickShareTransferItem item)
        {
            if (item == null) return;
            ActiveSession?.CancelTransferring(item);
        }

        /// <summary>
        /// Handshakes with a 20-second timeout, naming itself by the machine name when DeviceName
        /// is blank. The session itself is adopted through CurrentSessionChanged; after a 500 ms
        /// pause, a client that is not connected or any exception resets the view. IsConnecting is
        /// cleared in every case.
        /// </summary>
        private async Task ConnectToDeviceAsync(DiscoveredDevice device)
        {
            IsConnecting = true;
            ConnectingText = "正在连接设备中...".LanguageValue();
            WaitingForAccept = true;
            try
            {
                await _client.ConnectWithHandshakeAsync(
                    device.WebSocketUri,
                    TimeSpan.FromSeconds(20),
                    string.IsNullOrWhiteSpace(DeviceName) ? Environment.MachineName : DeviceName,
                    _cts.Token
                );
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
            try
            {
                // Clears the previous transfers so the list shows only this session's items.
                Transfers.Clear();
            }
            catch (Exception)
            {

            }
            StatusText = "已连接".LanguageValue();
            StatusBrush = "#ff2BBB8A";
            StateIndex = 1;
            WaitingForAccept = false;
        }

        private void OnDisconnected()
        {
            // Setting null detaches the old session's handlers through OnActiveSessionChanged.
            ActiveSession = null;
            WaitingForAccept = false; 
            StatusText = "未连接".LanguageValue();
            StatusBrush = "#ff6E7282";
            StateIndex = 0;
            // Clearing both selections lets the same device be picked again to reconnect, since
            // SetProperty ignores an unchanged value.
            SelectedConnectedDevice = null;
            SelectedDiscoveredDevice = null;
        }
        private void OnSessionServiceSessionRequested(object sender, SessionRequestedEventArgs e)
        {
            // Incoming requests are accepted only while no session is active, so only one peer is
            // served at a time.
            e.Accept = ActiveSession == null;
        }


        private readonly Dictionary<string, DateTime> _deviceLastAdd = new(StringComparer.OrdinalIgnoreCase);

        private void AddLog(string message)
        {

        }

        public void Dispose()
        {
            // Each step is wrapped separately so one failure does not skip the rest; cancelling
            // the shared token stops pending operations that observe it.
            try { _client?.Dispose(); } catch { }
            try { HostManager?.Dispose(); } catch { }
            try { _cts.Cancel(); } catch { }
        }


    }
}
