/*
 * Runs a WebSocket server on fixed port 5042 through HttpListener. An accept loop hands each
 * request to its own task: plain HTTP gets a text reply, and a WebSocket becomes a ClientProtocol
 * whose log, state and session-request events feed back into this host. ClientDevices lists
 * clients that reported a connected state and is guarded by a lock shared with WPF bindings. One
 * client at a time holds the active session, granted through SessionRequested subscribers. Start
 * must succeed before anything is accepted, and Dispose stops the listener to end the loop.
 */
using System.Collections.ObjectModel;
using System.Net;
using System.Net.WebSockets;
using Braratec.Shared;

namespace Braratec.Transfer;

public sealed class TransferHost:IDisposable,ITransferSessionService
{
    public ushort Port { get; private set; }
    public event Action<string>? LogMessage;
    public event EventHandler<FileReceivedEventArgs>? FileReceived;
    public event EventHandler<TransferResponseMessage>? TransferResponseReceived;
    public event EventHandler<SessionRequestedEventArgs>? SessionRequested;
    public event Action<bool>? SessionStateChanged;

    public event EventHandler<ValueChangedEventArgs<ITransferSession>>? CurrentSessionChanged; 
    public ITransferSession? CurrentSession => ActiveSessionClient;
    public ClientProtocol? ActiveSessionClient
    {
        get => activeSession;
        private set
        {
            // Same-reference assignments return early so both events fire only on a real change;
            // SessionStateChanged reports whether any session is active now, then
            // CurrentSessionChanged carries old and new values.
            if(ReferenceEquals(activeSession, value)) return;
            var oldActiveSession = activeSession;

            activeSession = value;
            SessionStateChanged?.Invoke(activeSession != null);

            CurrentSessionChanged?.Invoke(this,new ValueChangedEventArgs<ITransferSession>(oldActiveSession,activeSession));
        }
    }
    /// <summary>
    /// CurrentClient is set only when a session request is accepted, so this reflects that client,
    /// not any entry in ClientDevices.
    /// </summary>
    public bool HasConnectedClient =>
        CurrentClient?.WebSocket?.State == WebSocketState.Open;
    public bool SessionAccepted =>
        CurrentClient?.IsSessionAccepted == true;

    public ObservableCollection<ClientProtocol> ClientDevices { get; } = new();
    public ClientProtocol? CurrentClient { get; private set; }
    public string Name => _deviceName;

   public event System.Collections.Specialized.NotifyCollectionChangedEventHandler? ClientDevicesChanged;
    private readonly CancellationTokenSource _cts = new();
    private HttpListener _listener = new();
    private readonly string _deviceName;
    private ClientProtocol? activeSession;
    private readonly object _clientDevicesLock = new();

    public TransferHost(string deviceName)
    {
        _deviceName=deviceName;
        ClientDevices.CollectionChanged += ClientDevices_CollectionChanged;
        // Lets WPF bindings read ClientDevices while background connection tasks change it; every
        // add or remove must take _clientDevicesLock for this to hold.
        System.Windows.Data.BindingOperations.EnableCollectionSynchronization(ClientDevices, _clientDevicesLock);
    }

    void ClientDevices_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        ClientDevicesChanged?.Invoke(this, e);
    }
    /// <summary>
    /// canOpen is asked after the listener has already started; a false answer stops it again. On
    /// any failure Port keeps its previous value, 0 if never set, and no accept loop runs.
    /// </summary>
    public void Start(Func<ushort,bool>? canOpen=null)
    {
        var listener = new HttpListener();
        try
        {
            listener = new HttpListener();
            listener.Prefixes.Add($"http://+:5042/");
            listener.Start();
            if(canOpen!=null && !canOpen(5042))
            {
                listener.Stop();
                WriteLog("Listen error: port 5042 not opened");
                return;
            }
            Port=5042;
        }
        catch (Exception e)
        {
            // 端口被占用或缺少 URL 保留：不监听，也不启动接收循环
            WriteLog("Listen error: " + e.Message);
            return;
        }
        // Swapped in only after a successful start, so the accept loop and Dispose work on the
        // listener that is actually listening.
        _listener = listener;
        _ = Task.Run(()=>AcceptLoopAsync(_cts.Token));
        WriteLog($"Listening on ws://<ip>:{Port}/ws");
    }

    private async Task AcceptLoopAsync(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            HttpListenerContext ctx;
            // GetContextAsync takes no token, so the loop ends when Dispose stops or closes the
            // listener and the pending call throws one of the two exceptions caught below.
            try { ctx = await _listener.GetContextAsync(); }
            catch (HttpListenerException) { break; }
            catch (ObjectDisposedException) { break; }

            // Each connection runs on its own task, because HandleContextAsync stays awaited for
            // the whole WebSocket lifetime and would otherwise block further accepts.
            _ = Task.Run(() => HandleContextAsync(ctx, cancellationToken), cancellationToken);
        }
    }

    private async Task HandleContextAsync(HttpListenerContext ctx, CancellationToken cancellationToken)
    {
        ClientProtocol? client = null;
        try
        {
            if (!ctx.Request.IsWebSocketRequest)
            {
                ctx.Response.StatusCode = 200;
                var body = "Braratec.Transfer host running. Connect WebSocket at /ws"u8.ToArray();
                ctx.Response.ContentType = "text/plain";
                await ctx.Response.OutputStream.WriteAsync(body, cancellationToken);
                ctx.Response.Close();
                return;
            }

            var wsContext = await ctx.AcceptWebSocketAsync(null);
            var ws = wsContext.WebSocket;
            WriteLog("WebSocket client connected.");
            client = new ClientProtocol
            {
                WebSocket = ws,
                IsSessionAccepted = false,
                TransferHost = this
            };
            client.LogMessage+=WriteLog;
            client.StateChanged += StateChanged;
            client.SessionRequested+=OnSessionRequested;

            // Returns only when the client's socket handling ends, which sends control to the
            // cleanup in finally.
            await client.HandleWebSocketAsync(cancellationToken);
        }
        catch (Exception e)
        {
            WriteLog("Context error: " + e.Message);
        }
        finally
        {
            if (client != null)
            {
                // The active session is cleared only if it belongs to this client, so another
                // client's session survives this disconnect. Exceptions from the final removal are
                // swallowed.
                if(ReferenceEquals(ActiveSessionClient,client))
                {
                    await client.Close();
                    ActiveSessionClient=null;
                }
                if(ReferenceEquals(CurrentClient,client))
                    CurrentClient=null;
                try { lock (_clientDevicesLock) ClientDevices.Remove(client); } catch { }
            }

        }
    }

    /// <summary>
    /// A request from a client other than the current session holder is refused without asking
    /// subscribers. Otherwise subscribers decide through e.Accept, and on acceptance the sender
    /// becomes both ActiveSessionClient and CurrentClient. Example: A holds the session and B asks,
    /// so Accept is false; if A asks again, the request is forwarded.
    /// </summary>
    private void OnSessionRequested(object? sender, SessionRequestedEventArgs e)
    {
        if(ActiveSessionClient!=null
            && !ReferenceEquals(ActiveSessionClient,sender))
        {
            e.Accept=false;
            return;
        }
        SessionRequested?.Invoke(this, e);
        if(e.Accept)
            ActiveSessionClient=CurrentClient=sender as ClientProtocol;

    }
    public void StateChanged(object? sender,bool state)
    {
        if(sender is not ClientProtocol client) return;
        // A true state adds the client, and false removes it and drops the active session if it is
        // this client; CurrentClient is left untouched here.
        if (state)
            lock (_clientDevicesLock) ClientDevices.Add(client);
        else
        {
            lock (_clientDevicesLock) ClientDevices.Remove(client);
            if(ReferenceEquals(ActiveSessionClient,client))
                ActiveSessionClient=null;
        }
    }
    private void WriteLog(string msg) => LogMessage?.Invoke(msg);

    public void Dispose()
    {
        // Each step is wrapped separately so a failure in one does not skip the rest of the
        // teardown.
        try { _cts.Cancel(); } catch { }
        try { _listener.Stop(); } catch { }
        try { _listener.Close(); } catch { }
        ClientDevices.CollectionChanged-=ClientDevices_CollectionChanged;

    }

    public sealed class SessionRequestEventArgs : EventArgs
    {
        public SessionRequestEventArgs(string clientName) => ClientName = clientName;
        public string ClientName { get; }
    }

}
