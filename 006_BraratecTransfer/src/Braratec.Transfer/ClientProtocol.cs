/*
 * Runs one side of a WebSocket file-transfer session. HandleWebSocketAsync reassembles each
 * incoming message and passes JSON text to HandleTextAsync and id-prefixed binary frames to
 * HandleBinaryAsync. A device_info handshake must be accepted before transfer_request messages are
 * honoured. Received data is written into an item and, once its Position reaches Total,
 * MD5-checked and reported with transfer_complete. Outgoing files wait in a pending queue that
 * keeps one transfer_request outstanding, and an accepting transfer_response moves the item to a
 * worker queue capped by MaxConcurrentTransfers. Socket writes pass through one semaphore, and
 * _lock guards the item dictionary, both queues and the Transfers collection.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Braratec.Transfer.Extensions;
using Braratec;
using Braratec.Transfer;
namespace Braratec.Transfer
{
    /// <summary>
    /// WebSocket and TransferHost are init-only and must be set before HandleWebSocketAsync runs,
    /// because the receive loop and the device_info reply dereference them.
    /// </summary>
    public class ClientProtocol: ITransferSession
    {
        public WebSocket WebSocket { get; init; }
        public bool IsSessionAccepted { get; set; } = false;
        public TransferHost TransferHost { get; init; }
        public string Name { get; private set; } = null;

        bool isConnected;
        /// <summary>
        /// Events fire only on a real change: StateChanged first, then SessionStarted or
        /// SessionEnded. Because repeated assignments of the same value raise nothing,
        /// DisconnectAsync and the receive loop's cleanup can both clear the flag without raising
        /// SessionEnded twice.
        /// </summary>
        public bool IsConnected
        {
            get => isConnected;
            set
            {
                if (isConnected == value)
                    return;

                isConnected = value;
                StateChanged?.Invoke(this, isConnected);

                if (isConnected)
                    SessionStarted?.Invoke(this, EventArgs.Empty);
                else
                    SessionEnded?.Invoke(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Guards _streamsById, both send queues, _activeSends and _currentSendingId. Through
        /// EnableCollectionSynchronization it also guards Transfers.
        /// </summary>
        readonly object _lock = new();
        public ObservableCollection<QuickShareTransferItem> Transfers { get; } = new();
        /// <summary>
        /// Holds every live item, sending or receiving, keyed by id with ordinal comparison.
        /// Incoming responses, progress, errors and binary frames find their item here. When the
        /// receive loop ends, every entry is disposed and the dictionary is cleared.
        /// </summary>
        readonly Dictionary<string, QuickShareTransferItem> _streamsById = new(StringComparer.Ordinal);

        public event Action<string> LogMessage;
        public event Action<object, bool> StateChanged;

        public event EventHandler SessionStarted;
        public event EventHandler SessionEnded;

        public event EventHandler<QuickShareTransferItem> TransferStarted;

        public WebSocketState State => WebSocket?.State ?? WebSocketState.None;
        public event Func<TransferRequestMessage, Task<bool>> IncomingTransferRequested;

        public event EventHandler<SessionRequestedEventArgs> SessionRequested;

        /// <summary>
        /// Receives the already timestamped file name and the announced size. A null or whitespace
        /// result makes the incoming request be rejected.
        /// </summary>
        public Func<string, long, string> ResolveIncomingSavePath { get; set; }
        /// <summary>
        /// Caps how many SendFileCoreAsync workers run at once; values below 1 are treated as 1.
        /// </summary>
        public int MaxConcurrentTransfers { get; set; } = 3;
        /// <summary>
        /// Accepted items waiting for a worker slot, each paired with a completion that is settled
        /// when its worker ends.
        /// </summary>
        readonly Queue<(QuickShareTransferItem, TaskCompletionSource)> _sendQueue = new();
        /// <summary>
        /// Items whose transfer_request has not been sent yet. Only one request is outstanding at a
        /// time, tracked by _currentSendingId.
        /// </summary>
        readonly Queue<(QuickShareTransferItem, CancellationToken)> _pendingSendQueue = new();
        /// <summary>
        /// Frames queued by SendBuffer, drained in order by the single background loop started in
        /// OnSend.
        /// </summary>
        readonly ConcurrentQueue<(byte[], WebSocketMessageType)> _sendBuffQueue = new();
        public ClientProtocol()
        {
            // WPF bindings take _lock before enumerating Transfers, so every change to Transfers
            // must be made while holding _lock.
            System.Windows.Data.BindingOperations.EnableCollectionSynchronization(Transfers, _lock); // 与 GetOrCreateUiItem 添加时同一把锁
        }

        /// <summary>
        /// An entry with the same id is replaced, not duplicated.
        /// </summary>
        void AddStream(QuickShareTransferItem stream)
        {
            lock (_lock)
            {
                _streamsById[stream.Id] = stream;
            }
        }
        bool TryGetStream(string id, out QuickShareTransferItem stream)
        {
            lock (_lock)
            {
                return _streamsById.TryGetValue(id, out stream);
            }
        }

        /// <summary>
        /// The factory runs inside the lock, and only when no item with that id exists. A repeated
        /// transfer_request with the same id therefore reuses the first item and its save path. The
        /// lookup is a linear scan of Transfers.
        /// </summary>
        QuickShareTransferItem GetOrCreateUiItem(string id, Func<QuickShareTransferItem> factory)
        {
            lock (_lock)
            {
                var existing = Transfers.FirstOrDefault(x => string.Equals(x.Id, id, StringComparison.Ordinal));
                if (existing != null)
                    return existing;
                var created = factory();
                Transfers.Add(created);
                return created;
            }
        }

        /// <summary>
        /// Fills FileSize from total when it is still unknown. The percentage is clamped, then
        /// rounded. For example, 1536 of 2048 bytes gives 75, a total of 0 gives 0, and a count
        /// beyond the total gives 100.
        /// </summary>
        void UpdateUiProgress(QuickShareTransferItem item, long transferred, long total)
        {
            if (item.FileSize <= 0 && total > 0)
                item.FileSize = total;

            item.TransferredBytes = transferred;
            item.Progress = total <= 0 ? 0 : (int)Math.Round(Math.Clamp(transferred * 100.0 / total, 0, 100));
        }

        /// <summary>
        /// Null items are ignored. Only Receive items are disposed on reaching Complated, Cancelled
        /// or Failed, which releases their write handle; Send items are left open here.
        /// </summary>
        void UpdateUiStatus(QuickShareTransferItem item, TransferState status)
        {
            if (item == null)
                return;
            item.State = status;

            if (item.TransferType == TransferType.Receive)
            {
                if (item.State == TransferState.Complated || item.State == TransferState.Cancelled || item.State == TransferState.Failed)
                    item.Dispose();
            }
        }

        /// <summary>
        /// Each pass clears msgBuffer and appends fragments until EndOfMessage, so messages larger
        /// than the rented buffer are rebuilt whole. Handlers are awaited inline, so the next
        /// message is not read until the previous one has been handled.
        /// </summary>
        public async Task HandleWebSocketAsync(CancellationToken cancellationToken)
        {
            var buffer = ArrayPool<byte>.Shared.Rent(128 * 1024);
            using var msgBuffer = new MemoryStream();
            var ws = WebSocket;

            try
            {
                while (ws.State == WebSocketState.Open)
                {
                    msgBuffer.SetLength(0);

                    WebSocketReceiveResult result;

                    do
                    {
                        // ArrayPool may hand back a larger array than requested; the whole rented
                        // array is used as the receive window.
                        result = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), cancellationToken);
                        // A close frame is answered with a normal close and ends the loop; the
                        // finally block still performs the full cleanup.
                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "bye", cancellationToken);
                            IsConnected = false;
                            return;
                        }

                        msgBuffer.Write(buffer, 0, result.Count);
                    } while (!result.EndOfMessage);

                    var bytes = msgBuffer.ToArray();

                    // The type of the final fragment decides the dispatch; other message types are
                    // read and then dropped.
                    if (result.MessageType == WebSocketMessageType.Text)
                    {

                        var text = Encoding.UTF8.GetString(bytes);
                        await HandleTextAsync(text, cancellationToken);
                    }
                    else if (result.MessageType == WebSocketMessageType.Binary)
                    {
                        await HandleBinaryAsync(bytes, cancellationToken);
                    }
                }
                // The loop also ends without a close frame when a handler closes the socket, as
                // happens on a rejected handshake or a disconnect message.
                return;
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (Exception e)
            {
                WriteLog("[WebSocket连接错误] Error;" + e.Message);
                return;
            }
            finally
            {
                // Cleanup order: return the pooled buffer, abort and dispose the socket, then
                // dispose every tracked item so that in-flight files release their handles.
                // IsConnected is cleared last, so SessionEnded fires after the items are gone.
                ArrayPool<byte>.Shared.Return(buffer, false);
                msgBuffer.Dispose();

                try { ws.Abort(); } catch { }
                ws.Dispose();

                lock (_lock)
                {
                    foreach (var s in _streamsById.Values)
                    {
                        try { s.Dispose(); } catch { }
                    }
                    _streamsById.Clear();
                }

                if (IsConnected)
                    IsConnected = false;
            }
        }

        /// <summary>
        /// The type field is read from a parsed document, and the whole text is then deserialized
        /// again into the matching message class. A missing or unknown type is ignored. Exceptions
        /// are only logged, so one malformed message does not end the receive loop.
        /// </summary>
        async Task HandleTextAsync(string text, CancellationToken ct)
        {
            try
            {
                WriteLog("[接收] " + text);
                using var doc = JsonDocument.Parse(text);
                var root = doc.RootElement;
                if (!root.TryGetProperty("type", out var typeEl))
                    return;
                var ws = WebSocket;
                var type = typeEl.GetString();
                switch (type)
                {
                    // Handshake. With no SessionRequested handler the peer is accepted. A handler
                    // can refuse by leaving Accept false, and a handler that throws also counts as
                    // a refusal, which closes the socket with PolicyViolation.
                    case "device_info":
                        var di = JsonSerializer.Deserialize<DeviceInfoMessage>(text);
                        if (di == null)
                            return;
                        this.Name = di.Name;

                        bool accept = true;
                        var handler = SessionRequested;
                        if (handler != null)
                        {
                            var eventArgs = new SessionRequestedEventArgs(this, di);
                            try
                            {
                                handler.Invoke(this, eventArgs);
                                accept = eventArgs.Accept;
                            }
                            catch
                            {
                                accept = false;
                            }
                        }
                        if (!accept)
                        {
                            IsConnected = false;

                            try
                            {

                                await ws.CloseAsync(
                                    WebSocketCloseStatus.PolicyViolation,
                                    "用户已拒绝".LanguageValue(),
                                    ct);
                            }
                            catch { }
                            return;
                        }


                        // The reply names this host and advertises binary frames. Only after it is
                        // sent do IsSessionAccepted and IsConnected become true, and
                        // SessionStarted is raised.
                        var info = new DeviceInfoMessage();
                        info.Name = TransferHost.Name;
                        info.Capabilities = new[] { "binary" };
                        await SendTextAsync(ws, JsonSerializer.Serialize(info), ct);
                        Name = di.Name;
                        IsSessionAccepted = true;
                        IsConnected = true; break;
                    // Answered at any time, even before the handshake.
                    case "ping":
                        await SendTextAsync(ws, JsonSerializer.Serialize(new { type = "pong" }), ct);
                        break;
                    // Ignored silently before the handshake. After that the checks run in order: a
                    // request that fails to deserialize, an unaccepted session, a refusal by
                    // IncomingTransferRequested (missing handler accepts, a throwing one refuses),
                    // then no save path. Each refusal sends Accepted=false.
                    case "transfer_request":
                        if (!IsConnected)
                            return;
                        var req = JsonSerializer.Deserialize<TransferRequestMessage>(text);
                        if (req == null)
                        {
                            await SendTextAsync(ws, JsonSerializer.Serialize(new TransferResponseMessage
                            {
                                Accepted = false,
                                Message = "无效的请求".LanguageValue()
                            }), ct);
                            return;
                        }
                        if (!IsSessionAccepted)
                        {
                            await SendTextAsync(ws, JsonSerializer.Serialize(new TransferResponseMessage
                            {
                                Id = req.Id,
                                Accepted = false,
                                Message = "会话不存在".LanguageValue()
                            }), ct);
                            return;
                        }
                        var accepted = true;
                        var incoming = IncomingTransferRequested;

                        if (incoming != null)
                        {
                            try
                            {
                                accepted = await incoming(req);
                            }
                            catch
                            {
                                accepted = false;
                            }
                        }

                        if (!accepted)
                        {
                            await SendTextAsync(ws, JsonSerializer.Serialize(new TransferResponseMessage
                            {
                                Id = req.Id,
                                Accepted = false,
                                Message = "拒绝接收"
                            }), ct);
                            return;
                        }

                        var savePath = GetDefaultSavePath(req.FileName, req.FileSize, req.Extensions);
                        if (string.IsNullOrWhiteSpace(savePath))
                        {
                            await SendTextAsync(ws, JsonSerializer.Serialize(new TransferResponseMessage
                            {
                                Id = req.Id,
                                Accepted = false,
                                Message = "空间容量不足"
                            }), ct);
                            return;
                        }

                        // Total comes from the request's FileSize and later decides when
                        // HandleBinaryAsync finishes the file.
                        var ui = GetOrCreateUiItem(req.Id, () => new QuickShareTransferItem
                        {
                            Id = req.Id,
                            FilePath = savePath,
                            FileSize = req.FileSize,
                            Time = DateTime.Now,
                            State = TransferState.None,
                            TransferType = TransferType.Receive,
                            Progress = 0,
                            TransferredBytes = 0,
                            Total = req.FileSize,
                            Md5 = req.Md5
                        });
                        // The receive loop awaits this handler, so no binary frame for this id is
                        // processed until Initialize and AddStream have completed.
                        await ui.Initialize();

                        TransferStarted?.Invoke(this, ui);
                        AddStream(ui);
                        // The accept reply goes out first, then a zero-progress message that also
                        // moves the item to Trasferring. A zero-length file gets no data frames
                        // and is finished right away.
                        await SendTextAsync(ws, JsonSerializer.Serialize(new TransferResponseMessage
                        {
                            Id = req.Id,
                            Accepted = true,
                            Message = "准备开始接收".LanguageValue()
                        }), ct);
                        await SendProgressAsync(ui, ct);
                        if (ui.Total <= 0) // 空文件没有数据帧
                            await FinishReceiveAsync(ui, ct);
                        break;

                    // Only applies to Send items that are not already Cancelled. A refusal cancels
                    // the item, keeps the peer's Error and frees the request slot. An acceptance
                    // sets Wait and queues the item for a worker.
                    case "transfer_response":
                        if (!this.IsConnected)
                            return;
                        var resp = JsonSerializer.Deserialize<TransferResponseMessage>(text);
                        if (resp == null)
                            return;
                        if (TryGetStream(resp.Id, out var sendStream) && sendStream != null)
                        {
                            if (sendStream.TransferType != TransferType.Send || sendStream.State == TransferState.Cancelled) // 已取消：迟到的接受不再发送
                                break;
                            if (!resp.Accepted)
                            {
                                UpdateUiStatus(sendStream, TransferState.Cancelled);
                                sendStream.Error = resp.Error;
                                CompleteCurrentSendAndStartNext(sendStream.Id, ct);
                            }
                            else
                            {
                                UpdateUiStatus(sendStream, TransferState.Wait);
                                // Continuations run asynchronously, so settling the completion on
                                // a worker thread does not run the logging continuation inline on
                                // it.
                                var completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
                                lock (_lock)
                                {
                                    _sendQueue.Enqueue((sendStream, completion));

                                    TryStartNextTransfers_NoLock(ct);
                                }
                                // 不等整个发送结束：发送期间接收循环仍要读取对端的进度、ping 和请求
                                _ = completion.Task.ContinueWith(t => WriteLog("Error: " + t.Exception?.GetBaseException().Message), TaskContinuationOptions.OnlyOnFaulted);
                            }
                        }
                        break;

                    case "progress":
                        // Applies the peer's byte counts to whichever tracked item has this id.
                        var pm = JsonSerializer.Deserialize<ProgressMessage>(text);
                        if (pm != null && TryGetStream(pm.Id, out var fileStream) && fileStream != null)
                        {
                            UpdateUiProgress(fileStream, pm.ReceivedBytes, pm.TotalBytes);
                        }
                        break;

                    case "transfer_complete":
                        // Sent by the receiving peer once it has verified a file. The item is
                        // finalised first, then the request slot is freed so the next pending file
                        // can be offered.
                        var complete = JsonSerializer.Deserialize<TransferCompleteMessage>(text);
                        if (complete == null)
                            return;
                        await TransferCompleteReceived(complete);
                        CompleteCurrentSendAndStartNext(complete.Id, ct);
                        break;
                    case "error":
                        // Marks the item Failed, which also disposes a Receive item, and frees the
                        // request slot if this id held it.
                        var err = JsonSerializer.Deserialize<ErrorMessage>(text);
                        if (err == null)
                            return;
                        QuickShareTransferItem file;
                        TryGetStream(err.Id, out file);
                        if (file == null)
                            return;
                        file.Error = err.Message;
                        UpdateUiStatus(file, TransferState.Failed);
                        CompleteCurrentSendAndStartNext(err.Id, ct);
                        break;
                    case "disconnect":
                        // Closing the socket takes it out of the Open state, so the receive loop
                        // stops after this handler returns and runs its cleanup.
                        try
                        {

                            await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "bye", ct);
                        }
                        catch { }
                        break;

                }
            }
            catch (Exception e)
            {
                WriteLog("Error: " + e.Message);
            }
        }

        /// <summary>
        /// Ignores unknown ids and Receive items. Progress is forced to 100 whatever the outcome,
        /// and a failure is shown as Cancelled with the peer's message. The item is disposed after
        /// a 20 ms delay, and any exception from that is swallowed.
        /// </summary>
        private async Task TransferCompleteReceived(TransferCompleteMessage message)
        {
            if (message == null)
                return;
            QuickShareTransferItem target = null;
            TryGetStream(message.Id, out target);
            if (target == null || target.TransferType == TransferType.Receive)
                return;
            var success = message.Success;
            target.Progress = 100;
            target.TransferredBytes = target.FileSize;
            target.State = success ? TransferState.Complated : TransferState.Cancelled;
            target.Error = success ? null : message.Message;
            try
            {
                await Task.Delay(20);

                target.Dispose();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Frame layout: a 32-byte UTF-8 id padded with NUL or space, then raw file bytes. Frames
        /// of 32 bytes or fewer carry no data and are dropped; for example, a 1000-byte frame
        /// writes 968 bytes.
        /// </summary>
        async Task HandleBinaryAsync(byte[] payload, CancellationToken ct)
        {
            if (payload.Length <= 32)
                return;

            var idFromPayload = Encoding.UTF8.GetString(payload, 0, 32).TrimEnd('\0', ' ');
            if (string.IsNullOrWhiteSpace(idFromPayload))
                return;

            if (!TryGetStream(idFromPayload, out var stream) || stream == null)
                return;

            if (stream.TransferType != TransferType.Receive || stream.State == TransferState.Cancelled) // 已取消：迟到的数据帧丢弃
                return;

            // Each data frame is followed by a progress message, so the sender sees per-frame
            // acknowledgement.
            stream.Write(payload, 32, payload.Length - 32);
            await SendProgressAsync(stream, ct);

            if (stream.Position >= stream.Total)
                await FinishReceiveAsync(stream, ct);
        }
        
        /// <summary>
        /// Besides notifying the peer, this also moves the local item to Trasferring and refreshes
        /// its progress. For example, 250 of 1000 bytes is reported as 25.
        /// </summary>
        async Task SendProgressAsync(QuickShareTransferItem stream, CancellationToken ct)
        {
            var total = stream.Total;
            var received = stream.Position;

            var percent = total <= 0 ? 0 : Math.Clamp(received * 100.0 / total, 0, 100);

            var message = new ProgressMessage
            {
                Id = stream.Id,
                Progress = (int)Math.Round(percent),
                ReceivedBytes = received,
                TotalBytes = total
            };
            UpdateUiStatus(stream, TransferState.Trasferring);
            UpdateUiProgress(stream, received, stream.Total);


            await SendTextAsync(WebSocket, JsonSerializer.Serialize(message), ct);
        }

        /// <summary>
        /// The hash is computed from the file on disk and compared, ignoring case, with the Md5
        /// sent in the request; an item without an Md5 ends Failed. The peer receives the computed
        /// hash and the verdict. If an exception occurs, the item is marked Failed and no
        /// completion message is sent.
        /// </summary>
        async Task FinishReceiveAsync(QuickShareTransferItem file, CancellationToken ct)
        {
            var id = file.Id;
            var path = file.FilePath;
            try
            {
                var baseMd5 = file.Md5;
                file.Dispose(); // 先关闭写句柄
                var md5 = await Utils.ComputeMd5HexAsync(path, ct);
                var ok = md5.Equals(baseMd5, StringComparison.OrdinalIgnoreCase);
                if (!ok)
                {
                    file.Error = "MD5 verification failed";
                }
                file.Time = DateTime.Now;
                var msg = new TransferCompleteMessage
                {
                    Id = id,
                    Success = ok,
                    Md5 = md5,
                    Message = ok ? "Transfer completed successfully" : "MD5 verification failed"
                };
                await SendTextAsync(WebSocket, JsonSerializer.Serialize(msg), ct);
                // The final status update disposes the Receive item again, after it has already
                // been disposed above.
                UpdateUiProgress(file, file.Total, file.Total);
                UpdateUiStatus(file, ok ? TransferState.Complated : TransferState.Failed);
            }
            catch (Exception e)
            {
                UpdateUiStatus(file, TransferState.Failed);
                WriteLog("结束文件接收; Error=" + e.Message);
            }

        }

        /// <summary>
        /// Every outgoing text message is logged before it is sent.
        /// </summary>
        Task SendTextAsync(WebSocket ws, string text, CancellationToken ct)
        {

            WriteLog("[发送] " + text);
            var bytes = Encoding.UTF8.GetBytes(text);
            return SendLockedAsync(ws, bytes, WebSocketMessageType.Text, ct);
        }
        // 一个 WebSocket 同时只能有一个发送：接收循环的回复与发送循环的数据帧依次发出
        readonly SemaphoreSlim _sendLock = new(1, 1);
        /// <summary>
        /// Each call sends one whole message with endOfMessage set. Cancellation while waiting for
        /// the semaphore throws before anything is sent.
        /// </summary>
        async Task SendLockedAsync(WebSocket ws, byte[] bytes, WebSocketMessageType messageType, CancellationToken ct)
        {
            await _sendLock.WaitAsync(ct);
            try
            {
                await ws.SendAsync(bytes, messageType, true, ct);
            }
            finally
            {
                _sendLock.Release();
            }
        }
        /// <summary>
        /// Returns immediately; the frame is sent later by the OnSend drain loop.
        /// </summary>
        void SendBuffer(byte[] buffer, WebSocketMessageType messageType)
        {
            _sendBuffQueue.Enqueue((buffer, messageType));
            OnSend();
        }
        bool _isBufferSending = false;
        /// <summary>
        /// The flag keeps a single drain task running. The loop stops at the first send failure or
        /// once the socket is no longer Open, and leaves any remaining frames queued.
        /// </summary>
        void OnSend()
        {
            if (_isBufferSending)
                return;

            _isBufferSending=true;
            _ = Task.Run(async () =>
            {
                while (_sendBuffQueue.TryDequeue(out var buffer) && WebSocket.State == WebSocketState.Open)
                {
                    try
                    {
                        await SendLockedAsync(WebSocket, buffer.Item1, buffer.Item2, CancellationToken.None);
                    }
                    catch { break; }
                }
                _isBufferSending = false;
            });
        }
        void WriteLog(string msg)
        {
            if (LogMessage != null)
                this.LogMessage?.Invoke(msg);
        }

        /// <summary>
        /// _activeSends counts running SendFileCoreAsync workers. _currentSendingId holds the id
        /// whose transfer_request is still outstanding, or null.
        /// </summary>
        int _activeSends;
        string _currentSendingId;

        /// <summary>
        /// A blank or missing path is ignored without notice. The MD5 of the whole file is computed
        /// before anything is queued, and ct is not passed to that step. The 32-character hex id
        /// exactly fills the 32-byte frame header.
        /// </summary>
        public async Task SendFileAsync(string filePath, CancellationToken ct = default)
        {
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
                return;

            var id = Guid.NewGuid().ToString("N");
            var md5 = await Utils.ComputeMd5HexAsync(filePath, CancellationToken.None);
            var stream = new QuickShareTransferItem
            {
                Id = id,
                FilePath = filePath,
                FileSize = new FileInfo(filePath).Length,
                Total = new FileInfo(filePath).Length,
                TransferType = TransferType.Send,
                Md5 = md5,
                State = TransferState.None,
                Time = DateTime.Now
            };
            await stream.Initialize();

            TransferStarted?.Invoke(this, stream);
            AddStream(stream);

            lock (_lock)
            {
                _pendingSendQueue.Enqueue((stream, ct));
                TryStartNextPendingSend_NoLock();
            }
        }
        /// <summary>
        /// Returns while a request is outstanding. Cancelled or Failed items are dropped when they
        /// reach the front of the queue. The request is sent on the thread pool; if sending throws,
        /// the item is marked Failed and the slot is freed, so the queue keeps moving.
        /// </summary>
        private void TryStartNextPendingSend_NoLock()
        {
            if (!string.IsNullOrWhiteSpace(_currentSendingId))
                return;

            while (_pendingSendQueue.Count > 0)
            {
                var (stream, ct) = _pendingSendQueue.Dequeue();
                if (stream.State == TransferState.Cancelled || stream.State == TransferState.Failed)
                    continue;

                _currentSendingId = stream.Id;

                _ = Task.Run(async () =>
                {
                    try
                    {
                        await SendFileRequestAsync(stream, ct);
                    }
                    catch
                    {
                        UpdateUiStatus(stream, TransferState.Failed);
                        CompleteCurrentSendAndStartNext(stream.Id, ct);
                    }
                }, CancellationToken.None);

                return;
            }
        }
        /// <summary>
        /// Ignores any id that is not the current request, such as receive-side ids or a second
        /// callback for the same file. A null or whitespace id frees the slot unconditionally. For
        /// example, if "a" is current, a call for "b" changes nothing.
        /// </summary>
        private void CompleteCurrentSendAndStartNext(string id, CancellationToken ct)
        {
            lock (_lock)
            {
                // 防止重复回调（非当前ID）
                if (!string.IsNullOrWhiteSpace(id) && !string.Equals(_currentSendingId, id, StringComparison.Ordinal))
                    return;

                _currentSendingId = null;
                TryStartNextPendingSend_NoLock();
            }
        }

        /// <summary>
        /// Registers the item and sends its request immediately, bypassing the pending queue, the
        /// request slot and TransferStarted.
        /// </summary>
        async Task EnqueueSendAsync(string filePath, string id, CancellationToken ct)
        {
            var md5 = await Utils.ComputeMd5HexAsync(filePath, CancellationToken.None);
            var stream = new QuickShareTransferItem
            {
                Id = id,
                FilePath = filePath,
                FileSize = new FileInfo(filePath).Length,
                Total = new FileInfo(filePath).Length,
                TransferType = TransferType.Send,
                Md5 = md5,
                State = TransferState.None,
                Time = DateTime.Now
            };
            await stream.Initialize();
            AddStream(stream);
            await SendFileRequestAsync(stream, ct);

        }

        // 必须在 _lock 内调用
        private void TryStartNextTransfers_NoLock(CancellationToken ct)
        {
            // Starts workers until the limit is reached. For example, with a limit of 3, two
            // active workers and four queued items, one worker starts. Each worker's finally
            // decrements the count under the lock and calls this again to fill the freed slot.
            // Only a failed or cancelled worker frees the request slot itself.
            var limit = Math.Max(1, MaxConcurrentTransfers);

            while (_activeSends < limit && _sendQueue.Count > 0)
            {
                var (stream, completion) = _sendQueue.Dequeue();
                _activeSends++;
                _ = Task.Run(async () =>
                {
                    try
                    {
                        await SendFileCoreAsync(stream, ct);
                        completion.TrySetResult();
                    }
                    catch (OperationCanceledException)
                    {
                        UpdateUiStatus(stream, TransferState.Cancelled);
                        completion.TrySetCanceled(ct);
                        CompleteCurrentSendAndStartNext(stream.Id, ct);
                    }
                    catch (Exception e)
                    {
                        UpdateUiStatus(stream, TransferState.Failed);
                        completion.TrySetException(e);
                        CompleteCurrentSendAndStartNext(stream.Id, ct);
                    }
                    finally
                    {
                        lock (_lock)
                        {
                            _activeSends--;
                            TryStartNextTransfers_NoLock(ct);
                        }
                    }
                }, CancellationToken.None);
            }
        }

        /// <summary>
        /// Binary mode with TotalChunks 0, because the data follows as id-prefixed frames rather
        /// than counted chunks. Extensions is sent without its leading dot.
        /// </summary>
        async Task SendFileRequestAsync(QuickShareTransferItem stream, CancellationToken ct)
        {


            var req = new TransferRequestMessage
            {
                Id = stream.Id,
                FileName = Path.GetFileName(stream.FilePath),
                FileSize = stream.Total,
                FileType = Utils.GuessContentType(stream.FilePath),
                Md5 = stream.Md5,
                Extensions = Path.GetExtension(stream.FilePath).TrimStart('.'),
                Mode = TransferMode.Binary,
                TotalChunks = 0
            };

            await SendTextAsync(WebSocket, JsonSerializer.Serialize(req), ct);
        }

        /// <summary>
        /// The header is built once from the id. Each frame is a new array of 32 plus the bytes
        /// read, because SendLockedAsync sends the whole array. Cancellation is checked after each
        /// frame, and the loop also stops if another path has set Cancelled or Failed.
        /// </summary>
        async Task SendFileCoreAsync(QuickShareTransferItem stream, CancellationToken ct)
        {
            if (string.IsNullOrWhiteSpace(stream.FilePath))
                return;

            if (stream.IsCanceled)
            {
                UpdateUiStatus(stream, TransferState.Cancelled);
                return;
            }

            var frameSize = TransferConstants.BinaryFrameSize;
            var buf = ArrayPool<byte>.Shared.Rent(frameSize);
            var header = new byte[32];
            var idBytes = Encoding.UTF8.GetBytes(stream.Id);
            // Ids longer than 32 bytes are truncated. Shorter ones are padded with zero bytes,
            // which the receiver trims.
            Buffer.BlockCopy(idBytes, 0, header, 0, Math.Min(32, idBytes.Length));

            try
            {
                long sent = 0L;

                UpdateUiStatus(stream, TransferState.Trasferring);

                while (true)
                {
                    // A read of zero bytes marks the end of the file.
                    var read = await stream.ReadAsync(buf.AsMemory(0, frameSize), ct);

                    if (read <= 0)
                        break;

                    var segment = new byte[32 + read];
                    Buffer.BlockCopy(header, 0, segment, 0, 32);
                    Buffer.BlockCopy(buf, 0, segment, 32, read);

                    await SendLockedAsync(WebSocket, segment, WebSocketMessageType.Binary, ct);

                    sent += read;
                    // Position is set explicitly to the running total of bytes sent.
                    stream.Position = sent;
                    UpdateUiProgress(stream, sent, stream.Total);

                    // 用户取消
                    if (stream.IsCanceled)
                    {
                        UpdateUiStatus(stream, TransferState.Cancelled);

                        await SendTextAsync(WebSocket, JsonSerializer.Serialize(new ErrorMessage
                        {
                            Id = stream.Id,
                            Message = "用户取消发送".LanguageValue()
                        }), CancellationToken.None);
                        // The slot is freed here because the peer is told with an error message
                        // and will send no transfer_complete for this id.
                        CompleteCurrentSendAndStartNext(stream.Id, ct);
                        break;
                    }
                    else
                    {
                        if (stream.State == TransferState.Cancelled || stream.State == TransferState.Failed)
                            break;
                    }

                }

                if (stream.State != TransferState.Cancelled && stream.State != TransferState.Failed) // 取消或失败：不显示已发完
                    UpdateUiProgress(stream, stream.Total, stream.Total);

            }
            finally
            {
                ArrayPool<byte>.Shared.Return(buf, false);
            }
        }

        /// <summary>
        /// IsConnected is cleared first, so SessionEnded fires even if the send fails. A disconnect
        /// message is attempted only while the socket is Open. The socket is always aborted, which
        /// ends the receive loop and triggers its cleanup.
        /// </summary>
        public async Task DisconnectAsync(CancellationToken ct = default)
        {
            IsConnected = false;
            var ws = WebSocket;
            try
            {
                if (ws.State == WebSocketState.Open)
                {
                    try
                    {
                        await SendTextAsync(ws, JsonSerializer.Serialize(new DisconnectMessage()), ct);
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
                return;
            }
            finally
            {
                try { ws.Abort(); } catch { }
            }
        }
        /// <summary>
        /// Does nothing when the session is not connected.
        /// </summary>
        public async Task Close()
        {
            if (IsConnected)
            {
                await DisconnectAsync();
            }
        }

        /// <summary>
        /// Adds the requested extension when the name has none, then inserts a timestamp before the
        /// extension, so "photo.jpg" becomes "photo_&lt;timestamp&gt;.jpg". Any directory part of
        /// the sender's name is dropped at this step, before the resolver sees it.
        /// </summary>
        string GetDefaultSavePath(string fileName, long size, string extensions)
        {
            if (!Path.HasExtension(fileName))
            {
                fileName = fileName + "." + extensions;
            }

            fileName = Path.GetFileNameWithoutExtension(fileName) + "_" + DateTime.Now.ToString("yyyyMMddHHmmssff") + Path.GetExtension(fileName);

            if (ResolveIncomingSavePath != null)
                return ResolveIncomingSavePath(fileName, size);

            // The default location, used when no resolver is set, is a Braratec\Received folder
            // under the user's Pictures folder.
            var dir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyPictures),
                "Braratec",
                "Received"
            );

            // 过滤文件名非法字符
            var safeName = string.Join("_", fileName.Split(Path.GetInvalidFileNameChars(), StringSplitOptions.RemoveEmptyEntries));
            // Splitting on invalid characters removes them and joins the remaining pieces with
            // "_". If nothing is left, a random id with a .bin extension is used instead.
            if (string.IsNullOrWhiteSpace(safeName))
                safeName = Guid.NewGuid().ToString("N") + ".bin";

            Directory.CreateDirectory(dir);

            // 处理重名
            var fullPath = Path.Combine(dir, safeName);


            if (!File.Exists(fullPath))
                return fullPath;

            // On a collision a second timestamp suffix is added, and the new path is not checked
            // for existence again.
            var nameNoExt = Path.GetFileNameWithoutExtension(safeName);
            var ext = Path.GetExtension(safeName);
            var suffix = DateTime.Now.ToString("yyyyMMddHHmmssff");

            fullPath = Path.Combine(dir, $"{nameNoExt}_{suffix}{ext}");
            return fullPath;
        }

        /// <summary>
        /// A Send item that is Trasferring is only flagged, and its worker stops after the current
        /// frame. Any other item, whether receiving, waiting or still pending, is cancelled at
        /// once: a Receive item is disposed, the peer is sent an error and the request slot is
        /// freed if this id held it.
        /// </summary>
        public async Task CancelTransferring(QuickShareTransferItem item)
        {
            if (item == null)
                return;

            if (item.State == TransferState.Trasferring && item.TransferType == TransferType.Send) // 发送循环查看 IsCanceled；接收中的文件立即取消并告知对端
            {
                item.IsCanceled = true;
            }
            else
            {
                UpdateUiStatus(item, TransferState.Cancelled);
                await SendTextAsync(WebSocket, JsonSerializer.Serialize(new ErrorMessage
                {
                    Id = item.Id,
                    Message = "用户取消发送".LanguageValue()
                }), CancellationToken.None);
                CompleteCurrentSendAndStartNext(item.Id, CancellationToken.None);
            }
        }
    }
}
