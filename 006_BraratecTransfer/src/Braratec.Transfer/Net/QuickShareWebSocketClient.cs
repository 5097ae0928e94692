/*
 * Runs one side of a WebSocket file-transfer session. JSON text messages carry control
 * (device_info, transfer_request/response, progress, transfer_complete, error, disconnect), and
 * binary frames carry file data, each prefixed by a 32-byte transfer id. A background receive loop
 * reassembles messages and dispatches them. Incoming files are registered on transfer_request,
 * written frame by frame, then MD5-checked and answered with transfer_complete. Outgoing files
 * pass through a pending queue that allows one outstanding transfer_request at a time (gated by
 * _currentSendingId), then, once accepted, a send queue drained by up to MaxConcurrentTransfers
 * background senders. Items live in _streamsById and Transfers, both guarded by _lock, while
 * _sendLock keeps socket sends from overlapping.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.Threading;
using System.Threading.Tasks;
using Braratec.Transfer.Extensions;
namespace Braratec.Transfer
{
    /// <summary>
    /// Acts as its own session: CurrentSession returns this instance, and the explicit
    /// ITransferSession members forward to the public methods below.
    /// </summary>
    internal sealed class QuickShareWebSocketClient : IDisposable, ITransferSession, ITransferSessionService
    {
        /// <summary>
        /// Current socket. It is replaced on connect and set to null first in DisconnectAsync, so
        /// senders that read it afterwards find no socket and send nothing.
        /// </summary>
        private ClientWebSocket? _ws;
        /// <summary>
        /// Kept while connected and cleared in DisconnectAsync.
        /// </summary>
        private Task? _receiveLoop;
        /// <summary>
        /// Number of SendFileCoreAsync tasks currently running; it is read and changed only while
        /// _lock is held.
        /// </summary>
        private int _activeSends;
        public WebSocketState State => _ws?.State ?? WebSocketState.None;

        public string? Name { get;private set; }

        public event Action<string>? LogMessage;
        public bool IsConnected => State == WebSocketState.Open;
        public event EventHandler? SessionStarted;
        public event EventHandler? SessionEnded;
        public event EventHandler<QuickShareTransferItem>? TransferStarted;
        public event Func<string, CancellationToken, Task>? TextReceived;
        public event Func<byte[], CancellationToken, Task>? BinaryReceived;
        public event Action<Exception?>? Disconnected;
        public event Func<DeviceInfoMessage, CancellationToken, Task>? DeviceInfoReceived;
        public event Func<string, string, bool, CancellationToken, Task>? IncomingFileCompleted;
        public event EventHandler<SessionRequestedEventArgs>? SessionRequested;
        public event EventHandler<ValueChangedEventArgs<ITransferSession>>? CurrentSessionChanged;
        /// <summary>
        /// When set, chooses the full save path for an incoming file from its name (extension
        /// already appended) and size; a blank result makes the request be rejected.
        /// </summary>
        public Func<string, long, string>? ResolveIncomingSavePath { get; set; }
        public ITransferSession? CurrentSession => this;
        /// <summary>
        /// Held only around a single SendAsync call, so frames from several senders interleave
        /// frame by frame rather than file by file.
        /// </summary>
        private readonly SemaphoreSlim _sendLock = new(1, 1);
        /// <summary>
        /// Accepted outgoing items waiting for a free sender slot; the completion source is set
        /// when that item's send task ends.
        /// </summary>
        private readonly Queue<(QuickShareTransferItem Item, TaskCompletionSource Completion)> _sendQueue = new();

        /// <summary>
        /// Id of the outgoing item whose transfer_request is outstanding; while it is non-blank, no
        /// further request is started.
        /// </summary>
        private string? _currentSendingId;
        /// <summary>
        /// Outgoing items not yet announced to the peer, paired with the token given to
        /// SendFileAsync, which is later used for the request and the data frames.
        /// </summary>
        private readonly Queue<(QuickShareTransferItem Item, CancellationToken ct)> _pendingSendQueue = new();
        /// <summary>
        /// Guards _streamsById, Transfers, both queues, _currentSendingId and _activeSends.
        /// </summary>
        private readonly object _lock = new();
        /// <summary>
        /// 最大并发数
        /// </summary>
        public int MaxConcurrentTransfers { get; set; } = TransferConstants.MaxConcurrentTransfers;
        /// <summary>
        /// Every incoming and outgoing item by transfer id, compared ordinally; it is emptied when
        /// the receive loop ends.
        /// </summary>
        private readonly Dictionary<string, QuickShareTransferItem> _streamsById = new(StringComparer.Ordinal);
        public ObservableCollection<QuickShareTransferItem> Transfers = [];
        public QuickShareWebSocketClient()
        {
            // Registers _lock with WPF so bindings can read Transfers while background threads add
            // to it, which is why each Add below runs under lock(_lock).
            BindingOperations.EnableCollectionSynchronization(Transfers, _lock);

        }
        /// <summary>
        /// Looks up an item under _lock and returns false when the id is unknown.
        /// </summary>
        private bool TryGetStream(string id, out QuickShareTransferItem? stream)
        {
            lock (_lock)
                _streamsById.TryGetValue(id, out stream);
            return stream != null;
        }

        /// <summary>
        /// Drops any existing connection first, then opens a new socket and starts the receive loop
        /// on the thread pool with that socket, so the loop keeps reading the socket it was started
        /// with even if _ws changes later.
        /// </summary>
        public async Task ConnectAsync(Uri uri, TimeSpan keepAlive, CancellationToken ct)
        {
            await DisconnectAsync(ct).ConfigureAwait(false);

            var ws = new ClientWebSocket();
            ws.Options.KeepAliveInterval = keepAlive;

            try
            {
                await ws.ConnectAsync(uri, ct).ConfigureAwait(false);
            }
            catch
            {
                ws.Dispose(); // 连接失败或取消：释放未用上的 socket
                throw;
            }
            _ws = ws;
            // The same token ends the receive loop, so cancelling ct after connecting also ends
            // the session.
            _receiveLoop = Task.Run(() => ReceiveLoopAsync(ws, ct));

            // Raised only after the connection is open and reading has started.
            SessionStarted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Connects, then announces this device with a device_info message advertising binary
        /// capability; a blank name falls back to the machine name.
        /// </summary>
        public async Task ConnectWithHandshakeAsync(Uri uri, TimeSpan keepAlive, string deviceName, CancellationToken ct)
        {
            await ConnectAsync(uri, keepAlive, ct).ConfigureAwait(false);
            var info = new DeviceInfoMessage
            {
                Name = string.IsNullOrWhiteSpace(deviceName) ? Environment.MachineName : deviceName,
                Capabilities = new[] { "binary" }
            };
            await SendTextAsync(JsonSerializer.Serialize(info), ct).ConfigureAwait(false);
        }

        /// <summary>
        /// With no open socket it returns a completed task, sending nothing and raising no error,
        /// so callers cannot tell that the message was dropped.
        /// </summary>
        public Task SendTextAsync(string text, CancellationToken ct)
        {
            var ws = _ws;
            if (ws == null || ws.State != WebSocketState.Open)
                return Task.CompletedTask;

            LogMessage?.Invoke("[发送]: " + text);
            var bytes = Encoding.UTF8.GetBytes(text);
            return SendLockedAsync(ws, bytes, WebSocketMessageType.Text, ct);
        }

        /// <summary>
        /// Follows the same rule as SendTextAsync for a missing or closed socket; the payload goes
        /// out as one binary message.
        /// </summary>
        public Task SendBinaryAsync(byte[] payload, CancellationToken ct)
        {
            var ws = _ws;
            if (ws == null || ws.State != WebSocketState.Open)
                return Task.CompletedTask;

            return SendLockedAsync(ws, payload, WebSocketMessageType.Binary, ct);
        }

        // 一个 WebSocket 同时只能有一个发送：接收循环的回复与发送循环的数据帧依次发出
        private async Task SendLockedAsync(ClientWebSocket ws, byte[] bytes, WebSocketMessageType messageType, CancellationToken ct)
        {
            // Waiting honours ct, so a cancelled sender throws here without touching the socket.
            await _sendLock.WaitAsync(ct).ConfigureAwait(false);
            try
            {
                // Each call sends one complete message (endOfMessage is true).
                await ws.SendAsync(new ArraySegment<byte>(bytes), messageType, true, ct).ConfigureAwait(false);
            }
            finally
            {
                _sendLock.Release();
            }
        }
        
        /// <summary>
        /// Reads until the socket stops being Open, a Close message arrives or ct is cancelled.
        /// Handlers are awaited one message at a time, so a slow handler delays reading of the next
        /// message.
        /// </summary>
        private async Task ReceiveLoopAsync(ClientWebSocket ws, CancellationToken ct)
        {
            // A 128 KiB rented buffer; larger messages arrive over several reads and are joined in
            // ms.
            var buffer = ArrayPool<byte>.Shared.Rent(128 * 1024);
            var ms = new MemoryStream();
            Exception? error = null;

            try
            {
                while (!ct.IsCancellationRequested && ws.State == WebSocketState.Open)
                {
                    // One MemoryStream is reused for every message; truncating it keeps its
                    // capacity.
                    ms.SetLength(0);

                    WebSocketReceiveResult result;
                    do
                    {
                        result = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), ct).ConfigureAwait(false);
                        // Returning still runs the finally block, so a peer close ends the session
                        // like any other exit.
                        if (result.MessageType == WebSocketMessageType.Close)
                            return;

                        ms.Write(buffer, 0, result.Count);
                    }
                    while (!result.EndOfMessage);

                    if (result.MessageType == WebSocketMessageType.Text)
                    {
                        // GetBuffer avoids a copy; only the first ms.Length bytes are valid
                        // because the underlying buffer can be larger.
                        var text = Encoding.UTF8.GetString(ms.GetBuffer(), 0, (int)ms.Length);
                        // Internal handling runs before external subscribers see the text.
                        await HandleClientTextAsync(text, ct).ConfigureAwait(false);
                        if (TextReceived != null)
                            await TextReceived(text, ct).ConfigureAwait(false);
                    }
                    else if (result.MessageType == WebSocketMessageType.Binary)
                    {
                        // ToArray gives the handlers their own copy, independent of the stream
                        // that is reused for the next message.
                        var payload = ms.ToArray();
                        await HandleClientBinaryAsync(payload, ct).ConfigureAwait(false);
                        if (BinaryReceived != null)
                            await BinaryReceived(payload, ct).ConfigureAwait(false);
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Other failures are passed to Disconnected, while cancellation and a normal close
                // report null.
                error = ex;
            }
            finally
            {
                ArrayPool<byte>.Shared.Return(buffer);
                ms.Dispose();
                // Disposes every item, incoming and outgoing, and forgets all ids, so later
                // messages naming them are ignored.
                await FinalizeIncomingAllAsync(ct).ConfigureAwait(false);
                Disconnected?.Invoke(error);
                SessionEnded?.Invoke(this, EventArgs.Empty);
                // Reports the session changing from this instance to none.
                CurrentSessionChanged?.Invoke(this, new ValueChangedEventArgs<ITransferSession>(this, null));
            }
        }

        /// <summary>
        /// Dispatches a JSON message by its type property. Messages without type, unknown types,
        /// malformed JSON and any exception thrown inside a branch are silently absorbed by the
        /// outer catch.
        /// </summary>
        private async Task HandleClientTextAsync(string text, CancellationToken ct)
        {
            try
            {
                LogMessage?.Invoke("[接收]: " + text);
                using var doc = JsonDocument.Parse(text);
                var root = doc.RootElement;
                if (root.TryGetProperty("type", out var typeEl))
                {
                    var type = typeEl.GetString();
                    switch (type)
                    {

                        case "device_info":
                            {
                                // The whole text is deserialised again into the typed message; the
                                // JsonDocument is used only to read type.
                                var info = JsonSerializer.Deserialize<DeviceInfoMessage>(text);
                                if (info != null)
                                {
                                     // Stores the peer's device name; the change event reports the
                                     // session going from none to this instance.
                                     Name = info.Name;
                                    CurrentSessionChanged?.Invoke(this, new ValueChangedEventArgs<ITransferSession>(null, this));
                                }
                                break;
                            }
                        case "transfer_request":
                            {
                                var request = JsonSerializer.Deserialize<TransferRequestMessage>(text);
                                // A request without an Id is dropped without a reply.
                                if (request == null || string.IsNullOrWhiteSpace(request.Id))
                                    break;

                                // decide save path
                                var savePath = GetDefaultSavePath(request.FileName, request.FileSize,request.Extensions);

                                // A blank path can come only from ResolveIncomingSavePath, because
                                // the default path is never blank; it rejects the request with a
                                // message that space is insufficient.
                                if (string.IsNullOrWhiteSpace(savePath))
                                {
                                    var response = new TransferResponseMessage { Id = request.Id, Accepted = false, Message = "空间容量不足".LanguageValue() };
                                    await SendTextAsync(JsonSerializer.Serialize(response), ct);
                                    break;
                                }

                                // Total starts as the declared size, and both the progress
                                // percentage and the finish check compare the written position
                                // with it.
                                var stream = new QuickShareTransferItem()
                                {
                                    Id = request.Id,
                                    FilePath = savePath,
                                    FileSize = request.FileSize,                                    
                                    Time =  DateTime.Now,    
                                    TransferType =  TransferType.Receive,
                                    Progress = 0,
                                    TransferredBytes = 0,
                                    Total = request.FileSize,
                                    Md5 = request.Md5,
                                };
                                // Initialize finishes before the item is registered, and since the
                                // receive loop awaits this handler, no data frame for the id is
                                // processed before then.
                                await stream.Initialize();
                                lock (_lock)
                                    _streamsById.Add(request.Id, stream);
                                try
                                {
                                    lock (_lock)
                                        Transfers.Add(stream);
                                }
                                catch(Exception ex) { }
                                TransferStarted?.Invoke(this, stream);

                                // Acceptance goes out before any data can arrive, followed by an
                                // initial progress message.
                                var accept = new TransferResponseMessage { Id = request.Id, Accepted = true, Message = "准备开始接收".LanguageValue() };
                                await SendTextAsync(JsonSerializer.Serialize(accept), ct);
                                // 发送一次进度，便于电脑端立即进入接收进度状态
                                await SendProgressAsync(stream, ct);
                                // A zero-size file is therefore hashed and confirmed right away
                                // instead of waiting for HandleClientBinaryAsync.
                                if (stream.Total <= 0) // 空文件没有数据帧
                                    await FinishIncomingAsync(request.Id, stream, ct);
                                break;
                            }
                        case "transfer_response":
                            {
                                var response = JsonSerializer.Deserialize<TransferResponseMessage>(text);
                                if (response == null)
                                    break;

                                // 关键：用 response.Id 查到“本端作为发送方”的那条任务
                                if (!TryGetStream(response.Id, out var sendItem) || sendItem == null || sendItem.TransferType != TransferType.Send || sendItem.State == TransferState.Cancelled)
                                    break;

                                // A rejection cancels the item and frees the request gate, so the
                                // next pending file is announced.
                                if (!response.Accepted)
                                {
                                    sendItem.State = TransferState.Cancelled;
                                    sendItem.Error = response.Error;
                                    CompleteCurrentSendAndStartNext(sendItem.Id, ct);//通知下一个发送
                                    break;
                                }
                                // Wait marks the item as accepted but not yet sending.
                                sendItem.State = TransferState.Wait;
                                var completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);                             
                                // 推送发送队列（不等它发完：发送期间接收循环仍要读取对端的进度）
                                lock (_lock)
                                {
                                    // Enqueueing and starting happen under the same lock, which
                                    // TryStartNextSends_NoLock requires.
                                    _sendQueue.Enqueue((sendItem, completion));
                                    // 最大化并发发送：当并发额度允许时立刻启动多个发送协程
                                    TryStartNextSends_NoLock(ct);                               
                                }

                                break;
                            }
                        case "progress":
                            {
                                var prog = JsonSerializer.Deserialize<ProgressMessage>(text);
                                if (prog == null) break;
                                // Progress from the peer updates the matching item, typically an
                                // outgoing one as the peer receives it.
                                await ProgressReceived(prog).ConfigureAwait(false);
                                break;
                            }
                        case "transfer_complete":
                            {
                                var completeMsg = JsonSerializer.Deserialize<TransferCompleteMessage>(text);
                                if (completeMsg == null) break;
                                // Updates the outgoing item, then frees the request gate so the
                                // next pending file can be announced; a complete message for a
                                // different id leaves the gate alone.
                                await TransferCompleteReceived(completeMsg).ConfigureAwait(false);
                                CompleteCurrentSendAndStartNext(completeMsg.Id, ct);//通知下一个发送
                                break;
                            }                            
                        case "disconnect":
                            {
                                try
                                {
                                    // This only starts the close; the receive loop then sees the
                                    // socket leave the Open state or receives the Close reply,
                                    // ends, and runs its cleanup.
                                    if (_ws != null) await _ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "bye", ct).ConfigureAwait(false);
                                }
                                catch { }

                                break;
                            }
                        case "error":
                            {
                                var errMsg = JsonSerializer.Deserialize<ErrorMessage>(text);
                                    if (errMsg == null) break;

                                    // An unknown id ends handling. A known item, incoming or
                                    // outgoing, is failed and disposed, and the gate is freed if
                                    // it was held for it.
                                    TryGetStream(errMsg.Id, out var item);
                                    if (item == null) break;
                                    item.Error = errMsg.Message; 

                                    item.State = TransferState.Failed;
                                    item.Dispose();
                                    CompleteCurrentSendAndStartNext(errMsg.Id, ct);//通知下一个发送
                                break;
                            }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Applies a peer progress report. Size fields are filled only while still unknown, bytes
        /// and a clamped 0–100 percent are copied, and the state follows the percent unless the
        /// item was cancelled. Example: Progress 140 is stored as 100 and marks the item Complated,
        /// while 0 leaves the state unchanged.
        /// </summary>
        private async Task ProgressReceived(ProgressMessage message)
        {
            if (message == null || string.IsNullOrWhiteSpace(message.Id))
                return;

            if (!TryGetStream(message.Id, out var stream) || stream == null)
                return;

            if (stream.FileSize <= 0 && message.TotalBytes > 0)
                stream.FileSize = message.TotalBytes;
            if (stream.Total <= 0 && message.TotalBytes > 0)
                stream.Total = message.TotalBytes;

            stream.TransferredBytes = message.ReceivedBytes;
            stream.Progress = Math.Clamp(message.Progress, 0, 100);
            if (!stream.IsCanceled && stream.State != TransferState.Cancelled)
            {
                if (stream.Progress >= 100)
                    stream.State = TransferState.Complated;
                else if (stream.Progress > 0)
                    stream.State = TransferState.Trasferring;
            }
            await Task.CompletedTask;
        }

        /// <summary>
        /// Finishes an outgoing item from the peer's confirmation; incoming items are ignored here
        /// because FinishIncomingAsync already completed them on this side.
        /// </summary>
        private async Task TransferCompleteReceived(TransferCompleteMessage message)
        {
            if (message == null)
                return;

           QuickShareTransferItem? target = null;

            lock (_lock)
            {
                _streamsById.TryGetValue(message.Id, out target);
            }

            if (target == null || target.TransferType == TransferType.Receive)
                return;

            bool success = message.Success;              
            // Progress is forced to 100 even on failure, with State and Error telling the outcome.
            target.Progress = 100;
            target.TransferredBytes = target.FileSize;
            target.State = success ? TransferState.Complated : TransferState.Failed;
            target.Error = success ? null : message.Message;
          
            try 
            { 
               // Disposal runs after a 20 ms delay, and any error from it is ignored.
               await Task.Delay(20);
                target.Dispose(); 
            } 
            catch { }

        }    
        /// <summary>
        /// Reports this side's receive position for an incoming item. Example: Position 3,000 of
        /// Total 12,000 gives 25.0, sent as 25; a Total of 0 gives 0.
        /// </summary>
        private async Task SendProgressAsync(QuickShareTransferItem stream, CancellationToken ct)
        {
            var total = stream.Total;
            var received = stream.Position;
            var pct = total <= 0 ? 0 : Math.Clamp(received * 100.0 / total, 0.0, 100.0);
            var message = new ProgressMessage
            {
                Id = stream.Id,
                Progress = (int)Math.Round(pct),
                ReceivedBytes = received,
                TotalBytes = total
            };

            await SendTextAsync(JsonSerializer.Serialize(message), ct);
        }     

        /// <summary>
        /// Handles a data frame whose first 32 bytes name the transfer and whose rest is file data;
        /// frames of 32 bytes or fewer carry no data and are dropped.
        /// </summary>
        private async Task HandleClientBinaryAsync(byte[] payload, CancellationToken ct)
        {
            if (payload.Length <= 32)
                return;

            // Ids padded to 32 bytes with zeros or spaces are trimmed back; a 32-character Guid in
            // N format fills the header exactly.
            var id = Encoding.UTF8.GetString(payload, 0, 32).TrimEnd('\0', ' ');
            if (string.IsNullOrWhiteSpace(id))
                return;

            if (!TryGetStream(id, out var item) || item.State == TransferState.Cancelled) // 已取消：迟到的数据帧丢弃
                return;

            item.Write(payload, 32, payload.Length - 32);

            var received = item.Position;
            var total = item.Total;
            // Example: Position 65,536 of Total 262,144 gives 25.
            var progress = total <= 0 ? 0 : Math.Clamp(received * 100.0 / total, 0.0, 100.0);

            item.TransferredBytes = received;
            item.Progress = (int)Math.Round(progress);
            item.State = TransferState.Trasferring;

            var message = new ProgressMessage
            {
                Id = id,
                Progress = item.Progress,
                ReceivedBytes = received,
                TotalBytes = total
            };

            // Every frame is answered with a progress message, so the sender sees progress per
            // frame.
            await SendTextAsync(JsonSerializer.Serialize(message), ct).ConfigureAwait(false);

             // The item is finished once the position reaches the declared total.
             if (received >= total)
                await FinishIncomingAsync(id, item, ct).ConfigureAwait(false);
        }
        /// <summary>
        /// Completes an incoming file. The item is disposed before the file at its path is hashed,
        /// and the hash is compared with the sender's, where a blank expected hash counts as a
        /// match. The result goes to the peer and to IncomingFileCompleted.
        /// </summary>
        private async Task FinishIncomingAsync(string id, QuickShareTransferItem item, CancellationToken ct)
        {
            var path = item.FilePath ?? string.Empty;
            try 
            { 
              await Task.Delay(20); 
               item.Dispose(); 
            } 
            catch { }

            try
            {
                var actualMd5 = await Utils.ComputeMd5HexAsync(path, ct).ConfigureAwait(false);
                var ok = string.IsNullOrWhiteSpace(item.Md5) || actualMd5.Equals(item.Md5, StringComparison.OrdinalIgnoreCase);

                // Progress and bytes are set to full whatever the hash result; State and Error
                // carry the outcome.
                item.Progress = 100;
                item.TransferredBytes = item.FileSize;
                item.State = ok ? TransferState.Complated : TransferState.Failed;
                if (!ok)
                    item.Error = "MD5 verification failed";
                item.Time = DateTime.Now;
                var completeMsg = new TransferCompleteMessage
                {
                    Id = id,
                    Success = ok,
                    Md5 = actualMd5,
                    Message = ok ? "Transfer completed successfully" : "MD5 verification failed"
                };
                await SendTextAsync(JsonSerializer.Serialize(completeMsg), ct).ConfigureAwait(false);

                if (IncomingFileCompleted != null)
                    await IncomingFileCompleted(id, path, ok, ct).ConfigureAwait(false);
            }
            catch
            {
                // A failure while hashing or reporting marks the item Failed without telling the
                // peer.
                item.State = TransferState.Failed;
            }
        }
        /// <summary>
        /// Runs under _lock as the receive loop ends; one failing Dispose does not stop the others.
        /// </summary>
        private async Task FinalizeIncomingAllAsync(CancellationToken ct)
        {
            lock (_lock)
            {
                foreach (var kv in _streamsById)
                {
                    try 
                    { 
                        kv.Value.Dispose(); 
                    } 
                    catch { }
                }
                _streamsById.Clear();
            }
            await Task.CompletedTask;
        }

        /// <summary>
        /// Builds the save path for an incoming file. A name without an extension gets the declared
        /// one, so photo with jpg becomes photo.jpg; when a resolver is set, it alone then decides.
        /// </summary>
        private string GetDefaultSavePath(string fileName, long size, string extensions)
        {
        

            if (!Path.HasExtension(fileName))
                fileName += "."+extensions;
            
            if (ResolveIncomingSavePath != null)
                return ResolveIncomingSavePath(fileName, size);   
            
            var baseDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyPictures),
                "Braratec", "Received");

            // Invalid file-name characters split the name, and the non-empty parts are joined with
            // underscores, so a<<b.txt becomes a_b.txt. A name made only of invalid characters
            // gets a random Guid name ending in .bin.
            var safeName = string.Join("_", fileName.Split(Path.GetInvalidFileNameChars(), StringSplitOptions.RemoveEmptyEntries));
            if (string.IsNullOrWhiteSpace(safeName))
                safeName = Guid.NewGuid().ToString("N") + ".bin";

            Directory.CreateDirectory(baseDir);
            var full = Path.Combine(baseDir, safeName);
            if (!File.Exists(full))
                return full;

            // avoid overwriting existing file
            var stem = Path.GetFileNameWithoutExtension(safeName);
            var ext = Path.GetExtension(safeName);
            // To avoid overwriting an existing file, the local time in yyyyMMddHHmmss form is
            // inserted before the extension.
            var stamp = DateTime.Now.ToString("yyyyMMddHHmmss");
            return Path.Combine(baseDir, $"{stem}_{stamp}{ext}");
        }     
      
        public async Task DisconnectAsync()
        {
            await DisconnectAsync(CancellationToken.None).ConfigureAwait(false);
        }
        /// <summary>
        /// Clears _ws before closing, so concurrent senders stop at once. The close handshake is
        /// tried only on an open socket, and every error is ignored. The receive loop is not
        /// awaited; it ends when the socket closes or is disposed and then raises the session-ended
        /// events.
        /// </summary>
        public async Task DisconnectAsync(CancellationToken ct)
        {
            var ws = _ws;
            _ws = null;

            if (ws == null)
            {

                return;            
            }

            try
            {
                if (ws.State == WebSocketState.Open)
                    await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "bye", ct).ConfigureAwait(false);
            }
            catch { }

            try { ws.Dispose(); } catch { }
            _receiveLoop = null;
        }

        Task ITransferSession.DisconnectAsync(CancellationToken ct)
        {
            return DisconnectAsync(ct);
        }

        Task ITransferSession.SendFileAsync(string filePath, CancellationToken ct)
        {
            return SendFileAsync(filePath, ct);
        }        

        /// <summary>
        /// Announces a local file to the peer. Missing files are ignored, the MD5 is computed up
        /// front, and the new item is registered and queued; the call returns once the item is
        /// queued, not when the file is sent.
        /// </summary>
        public async Task SendFileAsync(string filePath, CancellationToken ct = default)
        {
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
                return;

            var fi = new FileInfo(filePath);
            if (!fi.Exists)
                return;

            var md5 = await Utils.ComputeMd5HexAsync(filePath, ct).ConfigureAwait(false);

            // A 32-character id, matching the 32-byte binary header exactly.
            var id = Guid.NewGuid().ToString("N");

            var stream = new QuickShareTransferItem()
            {
                Id = id,
                FilePath = filePath,
                FileSize = fi.Length,
                Total = fi.Length,
                Time = DateTime.Now,
                Progress = 0,
                TransferredBytes = 0,
                TransferType = TransferType.Send,
                State = TransferState.None,
                Md5 = md5,
            };
            await stream.Initialize();
            lock (_lock)
                _streamsById[id] = stream;

            try 
            { 
              lock (_lock)
                  Transfers.Add(stream);
            } 
            catch (Exception ex) {  }


            TransferStarted?.Invoke(this, stream);
            
            lock (_lock)
            {
                // The caller's token travels with the item and is used later for its request and
                // data frames.
                _pendingSendQueue.Enqueue((stream, ct));
                TryStartNextPendingSend_NoLock();
            }
        }
        /// <summary>
        /// The caller must hold _lock. Starts the request for the first pending item that is not
        /// Cancelled or Failed, discarding those, and does nothing while another request is
        /// outstanding.
        /// </summary>
        private void TryStartNextPendingSend_NoLock()
        {
            // 已有在发送中的任务就不进来
            if (!string.IsNullOrWhiteSpace(_currentSendingId))
                return;

            while (_pendingSendQueue.Count > 0)
            {
                var (stream, ct) = _pendingSendQueue.Dequeue();

                // 取消/失败的跳过
                if (stream.State == TransferState.Cancelled || stream.State == TransferState.Failed)
                    continue;

                // Set before the request task starts, so a second call under the lock returns
                // early.
                _currentSendingId = stream.Id;

                // 发起 transfer_request（等待对端返回 transfer_response 后再真正推送）
                _ = Task.Run(async () =>
                {
                    try
                    {
                        await SendFileRequestAsync(stream, ct);
                    }
                    catch
                    {
                        // A failed request frees the gate at once. Otherwise the gate stays set
                        // until the peer's rejection, completion or error arrives, the send fails,
                        // or the user cancels.
                        stream.State = TransferState.Failed;
                        CompleteCurrentSendAndStartNext(stream.Id, ct);
                    }
                }, CancellationToken.None);

                return;
            }
        }
        /// <summary>
        /// Clears the request gate and starts the next pending request, but only when id is blank
        /// or matches the current one. Example: with _currentSendingId set to a, a call for b
        /// changes nothing.
        /// </summary>
        private void CompleteCurrentSendAndStartNext(string id, CancellationToken ct)
        {
            lock (_lock)
            {
                if (!string.IsNullOrWhiteSpace(id) && !string.Equals(_currentSendingId, id, StringComparison.Ordinal))
                    return;

                _currentSendingId = null;
                TryStartNextPendingSend_NoLock();
            }
        }


        /// <summary>
        /// The extension goes without its dot, so report.pdf gives pdf; the receiver appends it
        /// only when the file name lacks one.
        /// </summary>
        private async Task SendFileRequestAsync(QuickShareTransferItem stream, CancellationToken ct)
        {
            var request = new TransferRequestMessage
            {
                Id = stream.Id,
                FileName = Path.GetFileName(stream.FilePath),
                FileSize = stream.Total,
                FileType =  Utils.GuessContentType(stream.FilePath),
                Md5 = stream.Md5,
                Mode = TransferMode.Binary,
                Extensions = Path.GetExtension(stream.FilePath).TrimStart('.'),
                TotalChunks = 0
            };
            await SendTextAsync(JsonSerializer.Serialize(request), ct);
        }

        /// <summary>
        /// The caller must hold _lock. Starts sender tasks while free slots remain, and a limit of
        /// 0 or less counts as 1. Example: with a limit of 3, 2 active and 4 queued, one task
        /// starts; each finishing task frees its slot and refills from the queue under the lock in
        /// its finally.
        /// </summary>
        private void TryStartNextSends_NoLock(CancellationToken ct)
        {
            var max = Math.Max(1, MaxConcurrentTransfers);
            while (_activeSends < max && _sendQueue.Count > 0)
            {
                var (stream, completion) = _sendQueue.Dequeue();
                _activeSends++;
                _ = Task.Run(async () =>
                {
                    try
                    {
                        // Success does not free the request gate; that waits for the peer's
                        // transfer_complete.
                        await SendFileCoreAsync(stream, ct);
                        completion.TrySetResult();
                    }
                    catch (OperationCanceledException)
                    {
                        stream.State = TransferState.Failed;
                        completion.TrySetCanceled(ct);
                        CompleteCurrentSendAndStartNext(stream.Id, ct);
                    }
                    catch (Exception ex)
                    {
                        stream.State = TransferState.Failed;
                        completion.TrySetException(ex);
                        CompleteCurrentSendAndStartNext(stream.Id, ct);
                    }
                    finally
                    {
                        lock (_lock)
                        {
                            _activeSends--;
                            TryStartNextSends_NoLock(ct);
                        }
                    }
                }, CancellationToken.None);
            }
        }

        /// <summary>
        /// Streams an accepted outgoing file as binary frames of the header plus up to frameSize
        /// bytes, updating progress from the bytes sent.
        /// </summary>
        private async Task SendFileCoreAsync(QuickShareTransferItem stream, CancellationToken ct)
        {
            var ws = _ws;
            // With no open socket it returns without changing the item's state.
            if (ws == null || ws.State != WebSocketState.Open)
                return;

            if (stream.IsCanceled)
            {
                stream.State = TransferState.Cancelled;
                return;
            }

            // 发送二进制数据时附带文件id
            var header = new byte[32];
            var idBytes = Encoding.UTF8.GetBytes(stream.Id);
            // Ids longer than 32 bytes are cut, and shorter ones are zero-padded, which the
            // receiver trims.
            Buffer.BlockCopy(idBytes, 0, header, 0, Math.Min(32, idBytes.Length));

            // frame = header(32) + chunk
            const int frameSize = TransferConstants.BinaryFrameSize;
            // The rented array can be larger than frameSize, but only frameSize bytes are read
            // into it.
            var buf = ArrayPool<byte>.Shared.Rent(frameSize);
            try
            {
                long sent = 0;
                int read;
                while ((read = await stream.ReadAsync(buf.AsMemory(0, frameSize), ct).ConfigureAwait(false)) > 0)
                {
                    // A fresh array is needed for each frame because the socket send uses the
                    // whole array.
                    var payload = new byte[32 + read];
                    Buffer.BlockCopy(header, 0, payload, 0, 32);
                    Buffer.BlockCopy(buf, 0, payload, 32, read);
                    await SendLockedAsync(ws, payload, WebSocketMessageType.Binary, ct).ConfigureAwait(false);
                    sent += read;
                    stream.TransferredBytes = sent;
                    // Example: 250,000 of 1,000,000 bytes gives 25.
                    stream.Progress = stream.FileSize <= 0
                        ? 0
                        : (int)Math.Round(Math.Clamp(sent * 100.0 / stream.FileSize, 0.0, 100.0));
                    // Checked after each frame, so cancellation takes effect at a frame boundary;
                    // the notice to the peer uses no token, so it still goes out when ct is
                    // cancelled.
                    if (stream.IsCanceled)
                    {
                        stream.State = TransferState.None;
                        await SendTextAsync(JsonSerializer.Serialize(new ErrorMessage { Id = stream.Id, Message ="用户取消发送".LanguageValue()}), CancellationToken.None);
                        stream.State = TransferState.Cancelled;
                        CompleteCurrentSendAndStartNext(stream.Id, ct);//通知下一个发送
                        break;
                    }
                    // The state can be changed elsewhere during sending, for example by a peer
                    // error message or by CancelTransferring on an item not yet marked
                    // Trasferring.
                    if(stream.State == TransferState.Cancelled || stream.State == TransferState.Failed)
                        break;
                }
                if (stream.State != TransferState.Cancelled && stream.State != TransferState.Failed) // 取消或失败：不显示已发完
                    stream.Progress = 100;
            }
            catch
            {
                // Any failure here, cancellation included, is absorbed, so the caller's catch
                // blocks see only exceptions from before the try.
                stream.State = TransferState.Failed;
                CompleteCurrentSendAndStartNext(stream.Id, ct);//通知下一个发送
            }
            finally
            {
                ArrayPool<byte>.Shared.Return(buf);
            }
        }        

        /// <summary>
        /// Outgoing items in the Trasferring state are only flagged, leaving the notice and cleanup
        /// to the send loop. Every other item is cancelled at once, the peer is told with an error
        /// message, and the request gate is freed if it was held for this item.
        /// </summary>
        public async Task CancelTransferring(QuickShareTransferItem item)
        {
            if (item == null) 
                return;
            
            if (item.State == TransferState.Trasferring && item.TransferType == TransferType.Send) // 发送循环查看 IsCanceled；接收中的文件立即取消并告知对端
                item.IsCanceled = true;           
            else
            {
                item.State = TransferState.Cancelled;
                await SendTextAsync(JsonSerializer.Serialize(new ErrorMessage { Id = item.Id, Message = "用户取消发送".LanguageValue() }), CancellationToken.None);
                CompleteCurrentSendAndStartNext(item.Id, CancellationToken.None);//通知下一个发送
            }
        }

        /// <summary>
        /// Starts the disconnect without waiting for it to finish.
        /// </summary>
        public void Dispose()
        {
            _ = DisconnectAsync();
        }


    }   
}
