/*
 * Runs a WPF window that finds peers over mDNS, can run a local TransferHost, and can connect to a
 * peer as a WebSocket client to send or receive files. A send goes from PickAndSend_Click to a
 * transfer_request, waits for a transfer_response, then runs SendFileDataAsync, which sends either
 * Base64 JSON chunks or raw binary frames. A receive starts in ClientReceiveLoopAsync, which
 * passes text to HandleClientTextAsync and binary to HandleClientBinaryAsync.
 * PrepareClientIncomingAsync opens the target file, and FinishClientIncomingAsync closes it,
 * checks its MD5 and reports back. The _clientIncoming* fields hold a single incoming file, and
 * because the receive loop runs off the UI thread, its UI updates go through Dispatcher.Invoke.
 */
using Braratec.Shared;
using System;
using System.Collections.ObjectModel;
using System.Net.WebSockets;
using System.Text;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Braratec.Transfer.Extensions;

namespace Braratec.Transfer
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shared by the connect, hash, send and receive calls; OnClosing cancels it so the receive
        /// loop and any pending sends stop when the window closes.
        /// </summary>
        private readonly CancellationTokenSource _cts = new();
        /// <summary>
        /// Bound to DevicesList in the constructor, so clearing or adding items here updates the
        /// list on screen.
        /// </summary>
        private readonly ObservableCollection<DiscoveredDevice> _devices = new();
        /// <summary>
        /// The current mDNS advertisement; it is disposed and replaced whenever hosting starts or
        /// stops, so only one advertisement is live at a time.
        /// </summary>
        private DeviceFoundServer? _foundServer;

        // Host state
        private TransferHost? _host;

        // Client state
        private ClientWebSocket? _client;
        private Task? _clientReceiveLoop;
        /// <summary>
        /// The request this window last sent; the transfer_response handler reads it to find the
        /// local file to stream.
        /// </summary>
        private TransferRequestMessage? _activeSend;
        /// <summary>
        /// Set just before a transfer_request goes out and cleared by the first transfer_response,
        /// so a repeated response cannot start the same upload twice.
        /// </summary>
        private bool _waitingForAccept;

        // Client incoming file state
        private TransferRequestMessage? _clientIncoming;
        /// <summary>
        /// Open while a file is being received; null means incoming data frames and chunks are
        /// ignored.
        /// </summary>
        private FileStream? _clientIncomingStream;
        /// <summary>
        /// Running total of bytes written, compared with the announced FileSize for progress and
        /// for ending a binary receive.
        /// </summary>
        private long _clientIncomingBytes;
        private int _clientIncomingChunkIndex;

        /// <summary>
        /// Binds the device list and starts a default mDNS advertisement with port 0, before any
        /// host exists.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            DevicesList.ItemsSource = _devices;

#pragma warning disable CS0618
            _foundServer = new DeviceFoundServer();
            _foundServer.Start(Utils.GetDefaultServiceName(), 0);
#pragma warning restore CS0618
        }

        /// <summary>
        /// Cancels shared work first so the receive loop can end, then tears down the client
        /// socket, the host and the advertisement; each teardown swallows its own errors so closing
        /// is not blocked.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            try { _cts.Cancel(); } catch { }
            Disconnect();
            StopHostInternal();
            try { _foundServer?.Dispose(); } catch { }
        }

        #region Discovery

        /// <summary>
        /// Replaces the device list with the results of a one-second mDNS query; on failure the old
        /// list is kept and only the error is logged.
        /// </summary>
        private async void Discover_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Log("Discovering devices via mDNS...");
                var list = await DeviceDiscovery.QueryDevicesAsync(TimeSpan.FromSeconds(1));
                // Cleared only after the query returns, so the list stays filled while the query
                // is running.
                _devices.Clear();
                foreach (var d in list) _devices.Add(d);
                Log($"Found {_devices.Count} device(s).");
            }
            catch (Exception ex)
            {
                Log("Discover failed: " + ex.Message);
            }
        }

        #endregion

        #region Host

        /// <summary>
        /// Starts the host once, then advertises it under "Braratec_" plus the chosen name and the
        /// host's port so peers can connect to it.
        /// </summary>
        private void StartHost_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Guards against a second click creating a second host while one is running.
                if (_host != null) return;

                // A blank name box falls back to the machine name; otherwise surrounding spaces
                // are trimmed.
                var name = string.IsNullOrWhiteSpace(MyNameBox.Text) ? Environment.MachineName : MyNameBox.Text.Trim();
                _host = new TransferHost(name);
                _host.FileReceived += (_, args) =>
                {
                    // Dispatcher.Invoke puts the log write on the UI thread, whichever thread
                    // raises the event.
                    Dispatcher.Invoke(() => Log("Received: " + args.FilePath));
                };
                // Must run before the advertisement below, which reads _host.Port.
                _host.Start();

                // Re-advertise via mDNS with the host's port
                _foundServer?.Dispose();
#pragma warning disable CS0618
                _foundServer = new DeviceFoundServer();
                _foundServer.Start("Braratec_" + name, _host.Port);
#pragma warning restore CS0618
                StartHostButton.IsEnabled = false;
                StopHostButton.IsEnabled = true;
                Log($"Host started at ws://<ip>:{_host.Port}/ws");
            }
            catch (Exception ex)
            {
                Log("Start host failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Disposes the host, then goes back to the same default advertisement the constructor
        /// creates.
        /// </summary>
        private void StopHost_Click(object sender, RoutedEventArgs e)
        {
            StopHostInternal();
            // Restore the default advertisement
            try
            {
                _foundServer?.Dispose();
#pragma warning disable CS0618
                _foundServer = new DeviceFoundServer();
#pragma warning restore CS0618
                // A failure to re-advertise is swallowed, so the buttons and log still reflect
                // that the host has stopped.
                _foundServer.Start(Utils.GetDefaultServiceName(), 0);
            }
            catch { }
            StartHostButton.IsEnabled = true;
            StopHostButton.IsEnabled = false;
            Log("Host stopped.");
        }

        /// <summary>
        /// Also used by OnClosing; clearing _host lets StartHost_Click create a fresh host later.
        /// </summary>
        private void StopHostInternal()
        {
            try { _host?.Dispose(); } catch { }
            _host = null;
        }

        #endregion

        #region Client

        /// <summary>
        /// Drops any existing connection, opens a new socket to the selected device, starts the
        /// background receive loop, then announces this device.
        /// </summary>
        private async void Connect_Click(object sender, RoutedEventArgs e)
        {
            if (DevicesList.SelectedItem is not DiscoveredDevice device)
            {
                Log("Select a device first.");
                return;
            }

            try
            {
                // Only one client socket exists at a time, so the previous one is closed before a
                // new one is made.
                Disconnect();

                _client = new ClientWebSocket();
                _client.Options.KeepAliveInterval = TimeSpan.FromSeconds(20);

                ConnectionText.Text = $"Connecting to {device.WebSocketUri}...";
                await _client.ConnectAsync(device.WebSocketUri, _cts.Token);

                ConnectionText.Text = "Connected: " + device.Display;
                ConnectButton.IsEnabled = false;
                DisconnectButton.IsEnabled = true;
                PickAndSendButton.IsEnabled = true;

                // The loop starts before device_info is sent, so the peer's reply is not missed;
                // it runs on the thread pool, so its UI work must be dispatched.
                _clientReceiveLoop = Task.Run(() => ClientReceiveLoopAsync(_client, _cts.Token));
                Log("WebSocket connected.");
                await SendDeviceInfoAsync(_client, _cts.Token);
            }
            catch (Exception ex)
            {
                ConnectionText.Text = "Not connected";
                Log("Connect failed: " + ex.Message);
            }
        }

        private void Disconnect_Click(object sender, RoutedEventArgs e)
        {
            Disconnect();
        }

        /// <summary>
        /// Resets the buttons, sends a best-effort disconnect notice if the socket is still open,
        /// then aborts and disposes it. Every step swallows errors because this runs during closing
        /// and reconnecting.
        /// </summary>
        private void Disconnect()
        {
            try
            {
                PickAndSendButton.IsEnabled = false;
                DisconnectButton.IsEnabled = false;
                ConnectButton.IsEnabled = true;
                ConnectionText.Text = "Not connected";

                if (_client != null)
                {
                    try
                    {
                        if (_client.State == WebSocketState.Open)
                        {
                            var msg = JsonSerializer.Serialize(new DisconnectMessage { Message = "disconnected" });
                            // Fire-and-forget; the socket is aborted right after, so the notice
                            // may not reach the peer.
                            _ = SendTextAsync(_client, msg, CancellationToken.None);
                        }
                    }
                    catch { }
                    try { _client.Abort(); } catch { }
                    _client.Dispose();
                    _client = null;
                }
            }
            catch { }
        }

        /// <summary>
        /// Asks for a file, hashes it, and sends a transfer_request. The file data goes later, from
        /// the transfer_response handler, only after the peer accepts.
        /// </summary>
        private async void PickAndSend_Click(object sender, RoutedEventArgs e)
        {
            if (_client == null || _client.State != WebSocketState.Open)
            {
                Log("Not connected.");
                return;
            }

            var ofd = new OpenFileDialog
            {
                Filter = "Images|*.png;*.jpg;*.jpeg;*.bmp;*.webp|All files|*.*"
            };
            if (ofd.ShowDialog() != true) return;

            var filePath = ofd.FileName;
            // The extension is dropped here, so FileName holds the base name only; FileType
            // carries the content type guessed from the full path.
            var fileName = System.IO.Path.GetFileNameWithoutExtension(filePath);

            try
            {
                // Build transfer_request
                TransferProgressBar.Value = 0;
                var fi = new FileInfo(filePath);
                // Index 0 picks Base64 and 1 picks Binary; any other index, including -1 for no
                // selection, picks Chunked.
                var mode = ModeBox.SelectedIndex switch
                {
                    0 => TransferMode.Base64,
                    1 => TransferMode.Binary,
                    _ => TransferMode.Chunked,
                };

                var md5 = await Utils.ComputeMd5HexAsync(filePath, _cts.Token);

                var req = new TransferRequestMessage
                {
                    FileName = fileName,
                    FileSize = fi.Length,
                    FileType = Utils.GuessContentType(filePath),
                    Md5 = md5,
                    Mode = mode,
                    TotalChunks = mode == TransferMode.Chunked ? (int)((fi.Length + TransferConstants.ChunkSize - 1) / TransferConstants.ChunkSize) : 0,
                    LocalPath = filePath
                };

                // Set before the request is sent, so a reply that arrives at once finds the
                // pending send.
                _activeSend = req;
                _waitingForAccept = true;

                var json = JsonSerializer.Serialize(req);
                await SendTextAsync(_client, json, _cts.Token);
                Log($"-> transfer_request {fileName} ({req.FileSize} bytes, mode={req.Mode})");
            }
            catch (Exception ex)
            {
                Log("Send failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Reads whole WebSocket messages into a MemoryStream, since a message may span several
        /// receives into the 128 KB buffer. Text is handed off without awaiting, while binary is
        /// awaited so each frame is written before the next is read.
        /// </summary>
        private async Task ClientReceiveLoopAsync(ClientWebSocket ws, CancellationToken cancellationToken)
        {
            var buffer = System.Buffers.ArrayPool<byte>.Shared.Rent(131072);  // 128KB
            using var ms = new MemoryStream();
            try
            {
                while (!cancellationToken.IsCancellationRequested && ws.State == WebSocketState.Open)
                {
                    // Reset per message so each one starts empty while the stream's capacity is
                    // reused.
                    ms.SetLength(0);
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), cancellationToken);
                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            Dispatcher.Invoke(() => Log("Server closed connection."));
                            // Leaves only the inner loop; the message type is Close, so neither
                            // branch below runs, and the outer check on ws.State ends the loop.
                            break;
                        }
                        ms.Write(buffer, 0, result.Count);
                    } while (!result.EndOfMessage);

                    if (result.MessageType == WebSocketMessageType.Text)
                    {
                        var text = Encoding.UTF8.GetString(ms.ToArray());
                        // Not awaited, so slow handling such as hashing or uploading a file does
                        // not stop the loop from reading.
                        _ = HandleClientTextAsync(ws, text, cancellationToken);
                    }
                    else if (result.MessageType == WebSocketMessageType.Binary)
                    {
                        await HandleClientBinaryAsync(ms.ToArray(), cancellationToken);
                    }
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                Dispatcher.Invoke(() => Log("Receive loop error: " + ex.Message));
            }
            finally
            {
                // ⭐ 归还缓冲区到池
                System.Buffers.ArrayPool<byte>.Shared.Return(buffer);
                ms.Dispose();
                // Closes any half-written incoming file and resets receive state, whether the loop
                // ended normally, on cancellation or on an error.
                await FinalizeClientReceiveIfNeededAsync(cancellationToken);
            }
        }

        /// <summary>
        /// Reads the "type" field and acts on it; a message without it, or with an unknown type, is
        /// just logged. Any parse or I/O error is caught and logged, so one bad message does not
        /// end the connection.
        /// </summary>
        private async Task HandleClientTextAsync(ClientWebSocket ws, string text, CancellationToken ct)
        {
            try
            {
                using var doc = JsonDocument.Parse(text);
                if (!doc.RootElement.TryGetProperty("type", out var typeEl))
                {
                    Dispatcher.Invoke(() => Log("<- " + text));
                    return;
                }

                var type = typeEl.GetString();
                switch (type)
                {
                    case "device_info":
                        Dispatcher.Invoke(() => Log("<- device_info"));
                        break;

                    case "transfer_request":
                    {
                        var req = JsonSerializer.Deserialize<TransferRequestMessage>(text);
                        // A missing name or a size of zero or less is refused, so later progress
                        // maths never divides by zero.
                        if (req == null || string.IsNullOrWhiteSpace(req.FileName) || req.FileSize <= 0)
                        {
                            await SendTextAsync(ws, JsonSerializer.Serialize(new TransferResponseMessage
                            {
                                Accepted = false,
                                Message = "无效的请求".LanguageValue()
                            }), ct);
                            return;
                        }

                        // Opens the target file before sending the acceptance, so data arriving
                        // right after the reply has a stream to write to.
                        await PrepareClientIncomingAsync(req, ct);
                        await SendTextAsync(ws, JsonSerializer.Serialize(new TransferResponseMessage
                        {
                            Accepted = true,
                            Message = "准备开始接收".LanguageValue()
                        }), ct);
                        Dispatcher.Invoke(() => Log($"<- transfer_request (incoming) {req.FileName} size={req.FileSize} mode={req.Mode}"));
                        break;
                    }

                    case "data_chunk":
                    {
                        // Chunks that arrive with no accepted incoming transfer are dropped.
                        if (_clientIncoming == null || _clientIncomingStream == null) return;
                        var chunk = JsonSerializer.Deserialize<DataChunkMessage>(text);
                        if (chunk == null) return;

                        var bytes = Convert.FromBase64String(chunk.Data);
                        await _clientIncomingStream.WriteAsync(bytes, ct);
                        _clientIncomingBytes += bytes.Length;
                        _clientIncomingChunkIndex = chunk.ChunkIndex;

                        // Percentage of the announced size, capped at 100: 150 of 200 bytes gives
                        // 75.
                        var p = _clientIncoming.FileSize == 0 ? 0 : Math.Clamp((_clientIncomingBytes * 100.0) / _clientIncoming.FileSize, 0, 100);
                        Dispatcher.Invoke(() => TransferProgressBar.Value = p);

                        await SendTextAsync(ws, JsonSerializer.Serialize(new ProgressMessage
                        {
                            Progress = (int)Math.Round(p),
                            ReceivedBytes = _clientIncomingBytes,
                            TotalBytes = _clientIncoming.FileSize
                        }), ct);

                        // The receive ends on the chunk whose index is TotalChunks - 1, for
                        // example index 2 of 3, as the sender counts from 0.
                        if (chunk.ChunkIndex == chunk.TotalChunks - 1)
                        {
                            await FinishClientIncomingAsync(ws, ct);
                        }

                        break;
                    }

                    case "transfer_response":
                    {
                        var resp = JsonSerializer.Deserialize<TransferResponseMessage>(text);
                        if (resp == null) break;
                        Dispatcher.Invoke(() => Log($"<- transfer_response accepted={resp.Accepted} msg={resp.Message}"));

                        // Acts only on the first response to a request this window sent; the flag
                        // is cleared before uploading, so a repeated response cannot upload twice.
                        if (_waitingForAccept && _activeSend != null)
                        {
                            _waitingForAccept = false;
                            if (resp.Accepted)
                            {
                                await SendFileDataAsync(ws, _activeSend, ct);
                            }
                            else
                            {
                                Dispatcher.Invoke(() => Log("Peer rejected transfer."));
                            }
                        }
                        break;
                    }

                    case "progress":
                    {
                        var prg = JsonSerializer.Deserialize<ProgressMessage>(text);
                        if (prg == null) break;
                        Dispatcher.Invoke(() => TransferProgressBar.Value = prg.Progress);
                        break;
                    }

                    case "transfer_complete":
                    {
                        var complete = JsonSerializer.Deserialize<TransferCompleteMessage>(text);
                        if (complete == null) break;
                        Dispatcher.Invoke(() =>
                        {
                            TransferProgressBar.Value = 100;
                            Log($"<- transfer_complete success={complete.Success} msg={complete.Message}");
                        });
                        break;
                    }

                    case "error":
                    {
                        var err = JsonSerializer.Deserialize<ErrorMessage>(text);
                        Dispatcher.Invoke(() => Log("<- error " + err?.Message));
                        break;
                    }

                    case "disconnect":
                    {
                        Dispatcher.Invoke(() => Log("<- disconnect"));
                        // Disconnect changes buttons and text, so it has to run on the UI thread.
                        Dispatcher.Invoke(() => Disconnect());
                        break;
                    }

                    default:
                        Dispatcher.Invoke(() => Log("<- " + text));
                        break;
                }
            }
            catch (Exception ex)
            {
                Dispatcher.Invoke(() => Log("Handle message error: " + ex.Message));
            }
        }

        /// <summary>
        /// Drops binary frames when no incoming transfer is open; otherwise appends them.
        /// </summary>
        private Task HandleClientBinaryAsync(byte[] payload, CancellationToken ct)
        {
            if (_clientIncoming == null || _clientIncomingStream == null) return Task.CompletedTask;
            return WriteClientIncomingBinaryAsync(payload, ct);
        }

        /// <summary>
        /// Binary frames have no index, so the receive ends once the byte count reaches the
        /// announced size: two 16-byte frames finish a 32-byte file.
        /// </summary>
        private async Task WriteClientIncomingBinaryAsync(byte[] payload, CancellationToken ct)
        {
            if (_clientIncomingStream == null || _clientIncoming == null) return;
            await _clientIncomingStream.WriteAsync(payload, ct);
            _clientIncomingBytes += payload.Length;

            var p = _clientIncoming.FileSize == 0 ? 0 : Math.Clamp((_clientIncomingBytes * 100.0) / _clientIncoming.FileSize, 0, 100);
            Dispatcher.Invoke(() => TransferProgressBar.Value = p);

            if (_clientIncomingBytes >= _clientIncoming.FileSize && _client != null && _client.State == WebSocketState.Open)
            {
                // Replies on the _client field, not on a socket passed in, and only while that
                // socket is still open.
                await FinishClientIncomingAsync(_client, ct);
            }
        }

        /// <summary>
        /// Closes any earlier incoming file, then creates or overwrites the target file and resets
        /// the counters for the new transfer.
        /// </summary>
        private async Task PrepareClientIncomingAsync(TransferRequestMessage req, CancellationToken ct)
        {
            await FinalizeClientReceiveIfNeededAsync(ct);

            var savePath = GetClientSavePath(req.FileName);
            // GetClientSavePath always joins a file name onto a directory, so the result has a
            // parent directory here.
            var dir = Path.GetDirectoryName(savePath)!;
            Directory.CreateDirectory(dir);

            _clientIncoming = req;
            _clientIncomingBytes = 0;
            _clientIncomingChunkIndex = -1;
            // FileMode.Create truncates a file with the same name; FileShare.Read lets other
            // readers open it while it is being written.
            _clientIncomingStream = new FileStream(savePath, FileMode.Create, FileAccess.Write, FileShare.Read);

            Dispatcher.Invoke(() =>
            {
                TransferProgressBar.Value = 0;
                Log("Incoming file will be saved to: " + savePath);
            });
        }

        /// <summary>
        /// Flushes and closes the stream before hashing, so the MD5 covers every byte written; it
        /// then reports the result to the peer and clears the transfer state.
        /// </summary>
        private async Task FinishClientIncomingAsync(WebSocket ws, CancellationToken ct)
        {
            if (_clientIncoming == null || _clientIncomingStream == null) return;
            var req = _clientIncoming;
            var path = _clientIncomingStream.Name;

            await _clientIncomingStream.FlushAsync(ct);
            _clientIncomingStream.Dispose();
            _clientIncomingStream = null;

            var receivedMd5 = await Utils.ComputeMd5HexAsync(path, ct);
            // Compares hex digests without regard to case, so "AB12" and "ab12" match.
            var ok = receivedMd5.Equals(req.Md5, StringComparison.OrdinalIgnoreCase);
            await SendTextAsync((ClientWebSocket)ws, JsonSerializer.Serialize(new TransferCompleteMessage
            {
                Success = ok,
                Md5 = receivedMd5,
                Message = ok ? "Transfer completed successfully" : "MD5 verification failed"
            }), ct);

            Dispatcher.Invoke(() =>
            {
                TransferProgressBar.Value = 100;
                Log($"Saved: {path} (md5 ok={ok})");
            });

            _clientIncoming = null;
            _clientIncomingBytes = 0;
        }

        private async Task FinalizeClientReceiveIfNeededAsync(CancellationToken ct)
        {
            if (_clientIncomingStream != null)
            {
                try { await _clientIncomingStream.FlushAsync(ct); } catch { }
                try { _clientIncomingStream.Dispose(); } catch { }
                _clientIncomingStream = null;
            }
            _clientIncoming = null;
            _clientIncomingBytes = 0;
            _clientIncomingChunkIndex = -1;
        }

        /// <summary>
        /// Builds a path under the user's Pictures folder in Braratec\Received. Each run of
        /// characters not valid in file names becomes one underscore, so "a::b" gives "a_b".
        /// </summary>
        private static string GetClientSavePath(string fileName)
        {
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "Braratec", "Received");
            var safe = string.Join("_", fileName.Split(Path.GetInvalidFileNameChars(), StringSplitOptions.RemoveEmptyEntries));
            if (string.IsNullOrWhiteSpace(safe))
                safe = Guid.NewGuid().ToString("N") + ".bin";
            return Path.Combine(dir, safe);
        }

        /// <summary>
        /// Streams the file named by request.LocalPath in the agreed mode: Base64 JSON data_chunk
        /// messages, or raw binary messages sized by mode. Progress runs from 0 to 100 as data is
        /// sent.
        /// </summary>
        private async Task SendFileDataAsync(ClientWebSocket ws, TransferRequestMessage request, CancellationToken ct)
        {
            var fileName = request.FileName;

            // Read from disk by the path stored in the request.
            var localPath = request.LocalPath;
            if (string.IsNullOrWhiteSpace(localPath) || !File.Exists(localPath))
            {
                Dispatcher.Invoke(() => Log("Internal error: missing local file path."));
                return;
            }

            Dispatcher.Invoke(() => Log("Sending data mode=" + request.Mode + "..."));

            if (request.Mode == TransferMode.Base64)
            {
                // Base64 JSON chunks
                var bytes = await File.ReadAllBytesAsync(localPath, ct);

                const int chunkSize = TransferConstants.Base64ChunkSize; // 64KB raw chunks
                // Ceiling division for the chunk count: a chunk size of 4 and a 10-byte file give
                // chunks of 4, 4 and 2 bytes.
                var total = (bytes.Length + chunkSize - 1) / chunkSize;
                for (var i = 0; i < total; i++)
                {
                    var offset = i * chunkSize;
                    var size = Math.Min(chunkSize, bytes.Length - offset);
                    var raw = new byte[size];
                    Buffer.BlockCopy(bytes, offset, raw, 0, size);

                    var chunkMsg = new DataChunkMessage
                    {
                        ChunkIndex = i,
                        TotalChunks = total,
                        Data = Convert.ToBase64String(raw)
                    };

                    await SendTextAsync(ws, JsonSerializer.Serialize(chunkMsg), ct);
                    var p = ((i + 1) * 100.0) / total;
                    Dispatcher.Invoke(() => TransferProgressBar.Value = p);
                }

                Dispatcher.Invoke(() => TransferProgressBar.Value = 100);
            }
            else
            {
                // Bulk binary (no JSON): chunked or full-binary modes
                // chunked: 1MB per frame, binary: 16KB per frame
                var frameSize = request.Mode == TransferMode.Chunked ? TransferConstants.ChunkSize : TransferConstants.BinaryFrameSize;
                // The pool may return a larger array, so reads below are limited to frameSize to
                // keep each frame within the mode's size.
                var buf = System.Buffers.ArrayPool<byte>.Shared.Rent(frameSize);
                try
                {
                    using var fs = File.OpenRead(localPath);
                    long offset = 0;
                    int total;
                    while ((total = await fs.ReadAsync(buf.AsMemory(0, frameSize), ct)) > 0)
                    {
                        // Each read goes out as one complete binary message; the receiver counts
                        // bytes, not frames, to know when to finish.
                        await ws.SendAsync(new ArraySegment<byte>(buf, 0, total), WebSocketMessageType.Binary, true, ct);
                        offset += total;
                        // A zero-byte file is shown as 100 percent.
                        var p = request.FileSize == 0 ? 100 : (offset * 100.0 / request.FileSize);
                        Dispatcher.Invoke(() => TransferProgressBar.Value = p);
                    }
                }
                finally
                {
                    System.Buffers.ArrayPool<byte>.Shared.Return(buf);
                }
                Dispatcher.Invoke(() => TransferProgressBar.Value = 100);
            }
        }

        /// <summary>
        /// Tells the peer this machine's name and the three transfer modes this window can send.
        /// </summary>
        private async Task SendDeviceInfoAsync(ClientWebSocket ws, CancellationToken ct)
        {
            var info = new DeviceInfoMessage
            {
                Name = Environment.MachineName,
                Capabilities = new[] { "binary", "base64", "chunked" }
            };
            await SendTextAsync(ws, JsonSerializer.Serialize(info), ct);
        }

        /// <summary>
        /// Encodes the text as UTF-8 and sends it as one complete text message.
        /// </summary>
        private static Task SendTextAsync(ClientWebSocket ws, string text, CancellationToken ct)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            return ws.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, ct);
        }

        #endregion

        private void ClearLog_Click(object sender, RoutedEventArgs e)
        {
            LogBox.Clear();
        }

        /// <summary>
        /// Touches the text box directly, so it must run on the UI thread; callers on background
        /// threads wrap it in Dispatcher.Invoke.
        /// </summary>
        private void Log(string msg)
        {
            LogBox.AppendText($"[{DateTime.Now:HH:mm:ss}] {msg}{Environment.NewLine}");
            LogBox.ScrollToEnd();
        }
    }
}
