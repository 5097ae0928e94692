/*
 * Hosts a WebSocketSharp server at one path and reports client connects, disconnects and messages
 * through three events. Start builds the server, registers TextWebSocketBehavior so each session
 * calls back into the owning helper, and launches a background heartbeat loop that pings tracked
 * sessions and closes those that fail. Session ids live in _clients, which the session callbacks,
 * the heartbeat task and the send methods all touch, so every access takes its lock. StopAsync
 * cancels the loop, stops the server and empties the set; Start does nothing while the server is
 * listening.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Braratec.Transfer.Helper
{
    public sealed class WebSocketClientEventArgs : EventArgs
    {
        public WebSocketClientEventArgs(string clientId)
        {
            ClientId = clientId;
        }

        public string ClientId { get; }
    }

    public sealed class WebSocketMessageEventArgs : EventArgs
    {
        public WebSocketMessageEventArgs(string clientId, string message)
        {
            ClientId = clientId;
            Message = message;
        }

        public string ClientId { get; }
        public string Message { get; }
    }

    public sealed class WebSocketServerHelper : IDisposable
    {
        public event EventHandler<WebSocketClientEventArgs>? ClientConnected;
        public event EventHandler<WebSocketClientEventArgs>? ClientDisconnected;
        public event EventHandler<WebSocketMessageEventArgs>? MessageReceived;

        /// <summary>
        /// A single shared instance is exposed through Instance; its settings persist across
        /// StopAsync, so it can be started again.
        /// </summary>
        private static readonly WebSocketServerHelper webSocketServerHelper = new WebSocketServerHelper();
        public static WebSocketServerHelper Instance => webSocketServerHelper;
        private readonly HashSet<string> _clients = new HashSet<string>();
        public bool IsRunning => _server?.IsListening ?? false;
        /// <summary>
        /// Read before each wait, so a change takes effect on the next round; HeartbeatTimeout, by
        /// contrast, is copied into the server only during Start.
        /// </summary>
        public TimeSpan HeartbeatInterval { get; set; } = TimeSpan.FromSeconds(15); // 心跳间隔
        public TimeSpan HeartbeatTimeout { get; set; } = TimeSpan.FromSeconds(10);  // 超时设置
        private WebSocketSharp.Server.WebSocketServer? _server;
        private string _path = "/";
        private CancellationTokenSource? _heartbeatCts;

        public void Start(string ip, int port = 5042, string path = "/", bool useTls = false, X509Certificate2? serverCertificate = null)
        {
            // The ip check runs before the running check, so a blank ip throws even while a server
            // is already listening.
            if (string.IsNullOrWhiteSpace(ip))
            {
                throw new ArgumentException("IP不能为空", nameof(ip));
            }

            if (IsRunning)
            {
                return;
            }

            if (useTls && serverCertificate is null)
            {
                throw new ArgumentNullException(nameof(serverCertificate), "启用WSS时必须提供服务端证书");
            }

            _path = NormalizePath(path);
            // IPAddress.Parse throws on malformed input before the field is assigned, leaving no
            // server behind.
            _server = new WebSocketSharp.Server.WebSocketServer(IPAddress.Parse(ip), port, useTls);

            if (useTls)
            {
                _server.SslConfiguration.ServerCertificate = serverCertificate;
                // Only TLS 1.2 and 1.3 are accepted for wss connections, and certificate
                // revocation is not checked.
                _server.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls12 | SslProtocols.Tls13;
                _server.SslConfiguration.CheckCertificateRevocation = false;
            }

            // The initializer runs for each new session's behavior instance, linking it back to
            // this helper; IgnoreExtensions makes the handshake ignore any extensions the client
            // requests.
            _server.AddWebSocketService<TextWebSocketBehavior>(_path, behavior =>
            {
                behavior.Owner = this;
                behavior.IgnoreExtensions = true;
            });

            _server.WaitTime = HeartbeatTimeout; // PingTo 等待 pong 的时间
            _server.Start();
            StartHeartbeatLoop();
        }

        private void StartHeartbeatLoop()
        {
            // 取消旧的 Cts
            _heartbeatCts?.Cancel();
            // Cancelling the old source first makes a previous loop exit at its next wait or check
            // instead of running alongside the new one.
            _heartbeatCts?.Dispose();

            _heartbeatCts = new CancellationTokenSource();
            var token = _heartbeatCts.Token;

            _ = Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        // Waiting first means the first ping round happens one interval after
                        // Start, which is 15 seconds with the default.
                        await Task.Delay(HeartbeatInterval, token);

                        if (token.IsCancellationRequested || _server?.IsListening != true)
                            break;

                        var sessions = _server.WebSocketServices[_path].Sessions;
                        List<string> ids;
                        lock (_clients)
                        {
                            // Pinging works on a snapshot, so sessions opening or closing during
                            // the round can change the set without disturbing the iteration.
                            ids = _clients.ToList();
                        }

                        foreach (var id in ids)
                        {
                            try
                            {
                                // 发送一个 Ping 帧，看看是否还活着
                                // PingTo 返回 true 表示连接、可用（WebSocketSharp 默认检测机制）
                                if (!sessions.PingTo(id))
                                {
                                    // 发送 Ping 失败 → 很可能已断线
                                    sessions.CloseSession(id, CloseStatusCode.Away, "Heartbeat timeout");
                                }
                            }
                            catch
                            {
                                // 出现异常，尝试关闭（以防连接已经断开但未触发事件）
                                try
                                {
                                    sessions.CloseSession(id, CloseStatusCode.Abnormal, "Heartbeat failed");
                                }
                                catch
                                {
                                    // 忽略
                                }
                            }
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation during the delay ends the loop; any other error is
                        // swallowed and the next round still runs.
                        break;
                    }
                    catch
                    {
                        // 忽略其他异常，防止影响全局
                    }
                }
            }, token);
        }

        private static string NormalizePath(string? path)
        {
            // Examples: null, blank or "/" give "/"; " files/ " trims to "files/", gains a leading
            // slash and loses the trailing one, giving "/files".
            if (string.IsNullOrWhiteSpace(path) || path == "/")
            {
                return "/";
            }

            // 去掉空格
            path = path.Trim();

            // 确保以 “/” 开头
            if (!path.StartsWith('/'))
            {
                path = "/" + path;
            }

            // 去掉末尾多余的 “/”
            if (path.Length > 1 && path.EndsWith('/'))
            {
                path = path.TrimEnd('/');
            }

            return path;
        }

        private void OnClientConnectedInternal(string clientId)
        {
            // The id is added before the event is raised, so a handler can already send to this
            // client.
            lock (_clients) { _clients.Add(clientId); }
            ClientConnected?.Invoke(this, new WebSocketClientEventArgs(clientId));
        }

        private void OnClientDisconnectedInternal(string clientId)
        {
            // The id is removed before ClientDisconnected fires, so SendMessageAsync from a
            // handler returns false for it.
            lock (_clients) { _clients.Remove(clientId); }
            ClientDisconnected?.Invoke(this, new WebSocketClientEventArgs(clientId));
        }

        private void OnMessageReceivedInternal(string clientId, IPEndPoint remoteEndPoint, string message)
        {
            string? command = null;
            try { command = Newtonsoft.Json.Linq.JObject.Parse(message).Value<string>("type"); }
            catch { } // 纯文本、空消息或 JSON 数组没有 type：仍交给 MessageReceived

            // Unknown or missing types fall through with no automatic reply.
            switch (command)
            {
                case "ping":
                    // The reply goes out before MessageReceived fires, and its result is not
                    // checked.
                    SendMessageAsync(clientId, JsonSerializer.Serialize(new { type = "pong" }));
                    break;
                case "device_info":
                    // Reports this machine's name and a single capability, binary; the serialized
                    // field names come from DeviceInfoMessage.
                    var deviceInfo = new DeviceInfoMessage
                    {
                        Name = Environment.MachineName,
                        Capabilities = ["binary"]
                    };
                    SendMessageAsync(clientId, JsonSerializer.Serialize(deviceInfo));
                    break;
            }

            // Every message reaches MessageReceived, including ping and device_info requests
            // already answered above.
            MessageReceived?.Invoke(this, new WebSocketMessageEventArgs(clientId, message));
        }

        public Task<bool> SendMessageAsync(string clientId, string message, CancellationToken cancellationToken = default)
        {
            bool isConnected = false;
            lock (_clients)
            {
                // HashSet.Contains returns false for a null id, so a null id ends up in the false
                // branch below.
                isConnected = _clients.Contains(clientId);
            }

            if (string.IsNullOrWhiteSpace(clientId) || !IsRunning || !isConnected)
            {
                return Task.FromResult(false);
            }

            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                // SendTo runs synchronously, so the returned task is already complete; the token
                // is checked only once, before sending, and any send error gives false.
                _server!.WebSocketServices[_path].Sessions.SendTo(message ?? string.Empty, clientId);
                return Task.FromResult(true);
            }
            catch
            {
                return Task.FromResult(false);
            }
        }

        public Task<int> BroadcastMessageAsync(string message, CancellationToken cancellationToken = default)
        {
            if (!IsRunning)
            {
                return Task.FromResult(0);
            }

            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                int sendTo;
                lock (_clients)
                {
                    // The count is the tracked client total taken before broadcasting, not a count
                    // of confirmed deliveries; a null message is broadcast as an empty string.
                    sendTo = _clients.Count;
                }

                _server!.WebSocketServices[_path].Sessions.Broadcast(message ?? string.Empty);
                return Task.FromResult(sendTo);
            }
            catch
            {
                return Task.FromResult(0);
            }
        }

        public Task StopAsync()
        {
            try
            {
                _heartbeatCts?.Cancel();
                _heartbeatCts?.Dispose();
                _heartbeatCts = null;

                _server?.Stop();
            }
            catch
            {
                // ignored
            }
            finally
            {
                // Runs even when Stop throws, so IsRunning reads false afterwards and no ids
                // remain; a later Start builds a fresh server.
                _server = null;
                lock (_clients)
                {
                    _clients.Clear();
                }
            }

            return Task.CompletedTask;
        }

        public void Dispose()
        {
            // StopAsync completes synchronously, so the discarded task hides no pending work.
            StopAsync();
        }

        private sealed class TextWebSocketBehavior : WebSocketBehavior
        {
            public WebSocketServerHelper? Owner { get; set; }

            protected override void OnOpen()
            {
                // ID is the session id WebSocketSharp assigns; it is the key used in _clients and
                // by SendTo and PingTo.
                Owner?.OnClientConnectedInternal(ID);
                base.OnOpen();
            }

            protected override void OnClose(CloseEventArgs e)
            {
                Owner?.OnClientDisconnectedInternal(ID);
                base.OnClose(e);
            }

            protected override void OnMessage(MessageEventArgs e)
            {
                string payload;
                // Text frames pass through as they are, binary frames are decoded as UTF-8, and
                // empty ones become an empty string, so the owner always receives a string.
                if (e.IsText)
                {
                    payload = e.Data ?? string.Empty;
                }
                else if (e.RawData is { Length: > 0 })
                {
                    payload = Encoding.UTF8.GetString(e.RawData);
                }
                else
                {
                    payload = string.Empty;
                }

                Owner?.OnMessageReceivedInternal(ID, Context.UserEndPoint, payload);
                base.OnMessage(e);
            }
        }
    }
}
