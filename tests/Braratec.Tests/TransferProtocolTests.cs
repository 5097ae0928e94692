using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text.Json;
using Braratec.Transfer;
using Braratec.Transfer.Extensions;
using Braratec.Transfer.Helper;

namespace Braratec.Tests;

[CollectionDefinition(Name, DisableParallelization = true)]
public sealed class TransferHostCollection
{
    public const string Name = "TransferHost on port 5042";
}

/// <summary>
/// The transfer protocol on 127.0.0.1:5042: TransferHost + ClientProtocol on the host side,
/// QuickShareWebSocketClient on the client side, joined as the view models join them.
/// </summary>
[Collection(TransferHostCollection.Name)]
public sealed class TransferProtocolTests : IAsyncLifetime
{
    private readonly string _dir = Path.Combine(TestEnvironment.Home, "transfer", Guid.NewGuid().ToString("N"));
    private readonly TransferHost _host = new("HostPC");
    private readonly List<QuickShareWebSocketClient> _clients = [];
    private readonly ConcurrentQueue<QuickShareTransferItem> _hostItems = new();
    private readonly ConcurrentQueue<QuickShareTransferItem> _clientItems = new();
    private readonly ConcurrentQueue<string> _clientTexts = new();

    private string HostDir => Path.Combine(_dir, "host");
    private string ClientDir => Path.Combine(_dir, "client");

    public Task InitializeAsync()
    {
        Directory.CreateDirectory(HostDir);
        Directory.CreateDirectory(ClientDir);
        // as TransferViewModel: accept while no session is active, save into the transfer directory
        _host.SessionRequested += (_, e) => e.Accept = true;
        _host.CurrentSessionChanged += (_, e) =>
        {
            if (e.NewValue == null)
                return;
            e.NewValue.ResolveIncomingSavePath = (name, _) => Path.Combine(HostDir, name);
            e.NewValue.TransferStarted += (_, item) => _hostItems.Enqueue(item);
        };
        _host.Start();
        return Task.CompletedTask;
    }

    public async Task DisposeAsync()
    {
        foreach (var client in _clients)
            await client.DisconnectAsync();
        _host.Dispose();
    }

    private async Task<QuickShareWebSocketClient> ConnectAsync(string name)
    {
        var client = new QuickShareWebSocketClient();
        _clients.Add(client);
        client.ResolveIncomingSavePath = (file, _) => Path.Combine(ClientDir, file);
        client.TransferStarted += (_, item) => _clientItems.Enqueue(item);
        client.TextReceived += (text, _) =>
        {
            _clientTexts.Enqueue(text);
            return Task.CompletedTask;
        };
        await client.ConnectWithHandshakeAsync(new Uri("ws://127.0.0.1:5042/ws"), TimeSpan.FromSeconds(20), name, CancellationToken.None);
        return client;
    }

    private async Task<QuickShareWebSocketClient> OpenSessionAsync()
    {
        var client = await ConnectAsync("Tester");
        await WaitUntil(() => client.Name == "HostPC" && _host.ActiveSessionClient?.IsConnected == true);
        return client;
    }

    private string WritePhoto(string name, int size)
    {
        var path = Path.Combine(_dir, name);
        var bytes = new byte[size];
        Random.Shared.NextBytes(bytes);
        File.WriteAllBytes(path, bytes);
        return path;
    }

    private static async Task WaitUntil(Func<bool> condition)
    {
        for (var i = 0; i < 500 && !condition(); i++)
            await Task.Delay(20);
        Assert.True(condition(), "timed out waiting for the transfer");
    }

    private static async Task<QuickShareTransferItem> ItemOf(ConcurrentQueue<QuickShareTransferItem> items, TransferType type)
    {
        await WaitUntil(() => items.Any(x => x.TransferType == type));
        return items.First(x => x.TransferType == type);
    }

    [Fact]
    public async Task DeviceInfoIsAnsweredAndTheSessionOpens()
    {
        var client = await ConnectAsync("Tester");

        await WaitUntil(() => client.Name == "HostPC" && _host.ClientDevices.Count == 1);
        var session = Assert.IsType<ClientProtocol>(_host.CurrentSession);
        Assert.Equal("Tester", session.Name);
        Assert.True(session.IsConnected);
        Assert.Same(session, Assert.Single(_host.ClientDevices));
        await WaitUntil(() => _host.SessionAccepted);
        Assert.True(_host.HasConnectedClient);
    }

    [Fact]
    public void AHostThatCannotListenLogsTheErrorAndNotListening()
    {
        // port 5042 is held by this fixture's host
        var second = new TransferHost("Second");
        var logs = new List<string>();
        second.LogMessage += logs.Add;

        second.Start();
        second.Dispose();

        Assert.DoesNotContain(logs, l => l.StartsWith("Listening"));
        Assert.Contains(logs, l => l.StartsWith("Listen error: "));
    }

    [Fact]
    public async Task ASecondClientIsRefusedWhileASessionIsActive()
    {
        var first = await OpenSessionAsync();
        var session = _host.ActiveSessionClient;

        var second = await ConnectAsync("Second");

        await WaitUntil(() => second.State != WebSocketState.Open);

        Assert.Null(second.Name);
        Assert.Same(session, _host.ActiveSessionClient);
        Assert.Equal("Tester", session.Name);
        Assert.True(first.IsConnected);
        Assert.True(_host.HasConnectedClient && _host.SessionAccepted);
    }

    [Fact]
    public async Task AFileFromTheClientArrivesCompleteWithTransferCompleteSuccess()
    {
        var client = await OpenSessionAsync();
        var photo = WritePhoto("photo.jpg", 100_000);

        await client.SendFileAsync(photo);

        await WaitUntil(() => _clientTexts.Any(t => t.Contains("\"transfer_complete\"")));
        var complete = JsonSerializer.Deserialize<TransferCompleteMessage>(_clientTexts.First(t => t.Contains("\"transfer_complete\"")));
        Assert.True(complete.Success);
        Assert.Equal(await Utils.ComputeMd5HexAsync(photo, default), complete.Md5);
        var received = await ItemOf(_hostItems, TransferType.Receive);
        await WaitUntil(() => received.State == TransferState.Complated);
        Assert.Equal(HostDir, Path.GetDirectoryName(received.FilePath));
        Assert.StartsWith("photo_", Path.GetFileName(received.FilePath));
        Assert.Equal(File.ReadAllBytes(photo), File.ReadAllBytes(received.FilePath));
        var sent = await ItemOf(_clientItems, TransferType.Send);
        await WaitUntil(() => sent.State == TransferState.Complated);
    }

    [Fact]
    public async Task AFileFromTheHostArrivesAtTheClient()
    {
        var client = await OpenSessionAsync();
        var arrived = new TaskCompletionSource<(string Path, bool Ok)>();
        client.IncomingFileCompleted += (_, path, ok, _) =>
        {
            arrived.TrySetResult((path, ok));
            return Task.CompletedTask;
        };
        var photo = WritePhoto("album.png", 70_000);

        await _host.ActiveSessionClient.SendFileAsync(photo);

        var (path, ok) = await arrived.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.True(ok);
        Assert.Equal(Path.Combine(ClientDir, "album.png"), path);
        Assert.Equal(File.ReadAllBytes(photo), File.ReadAllBytes(path));
        var sent = await ItemOf(_hostItems, TransferType.Send);
        await WaitUntil(() => sent.State == TransferState.Complated && sent.Error == null);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task AWrongMd5EndsFailedAndTheSenderIsTold(bool hostReceives)
    {
        var client = await OpenSessionAsync();
        ITransferSession sender = hostReceives ? client : _host.ActiveSessionClient;
        ITransferSession receiver = hostReceives ? _host.ActiveSessionClient : client;
        var photo = WritePhoto("changed.jpg", 50_000);
        var saveTo = hostReceives ? HostDir : ClientDir;
        // the photo changes on disk after the sender computed its MD5, before its bytes go out
        receiver.ResolveIncomingSavePath = (name, _) =>
        {
            var first = File.ReadAllBytes(photo)[0];
            using (var change = new FileStream(photo, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
                change.WriteByte((byte)~first);
            return Path.Combine(saveTo, name);
        };

        await sender.SendFileAsync(photo);

        var received = await ItemOf(hostReceives ? _hostItems : _clientItems, TransferType.Receive);
        var sent = await ItemOf(hostReceives ? _clientItems : _hostItems, TransferType.Send);
        await WaitUntil(() => received.State == TransferState.Failed && sent.Error != null);
        Assert.Equal("MD5 verification failed", received.Error);
        Assert.Equal("MD5 verification failed", sent.Error);
        Assert.NotEqual(TransferState.Complated, sent.State);
    }

    [Fact]
    public async Task ACancelledSendStopsAndThePeerGetsTheErrorMessage()
    {
        var client = await OpenSessionAsync();
        var session = _host.ActiveSessionClient;
        const int size = 4 * 1024 * 1024;
        var photo = WritePhoto("large.jpg", size);
        // the user presses cancel once the first bytes have gone out
        session.TransferStarted += (_, item) => item.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(QuickShareTransferItem.TransferredBytes) && item.TransferredBytes > 0 && !item.IsCanceled)
                _ = session.CancelTransferring(item);
        };

        await session.SendFileAsync(photo);

        var received = await ItemOf(_clientItems, TransferType.Receive);
        await WaitUntil(() => received.State == TransferState.Failed);
        Assert.Equal("用户取消发送".LanguageValue(), received.Error);
        Assert.True(new FileInfo(received.FilePath).Length < size);
        var sent = await ItemOf(_hostItems, TransferType.Send);
        Assert.Equal(TransferState.Cancelled, sent.State);
        Assert.DoesNotContain(_clientTexts, t => t.Contains("\"transfer_complete\""));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task ACancelledReceiveStopsTheSenderAndTheNextFileStillGoes(bool hostReceives)
    {
        var client = await OpenSessionAsync();
        ITransferSession sender = hostReceives ? client : _host.ActiveSessionClient;
        ITransferSession receiver = hostReceives ? _host.ActiveSessionClient : client;
        var received = hostReceives ? _hostItems : _clientItems;
        const int size = 4 * 1024 * 1024;
        var photo = WritePhoto("large.jpg", size);
        var next = WritePhoto("next.jpg", 20_000);
        // the receiving user presses cancel once, while the first photo is being received
        var pressed = false;
        receiver.TransferStarted += (_, item) => item.PropertyChanged += (_, _) =>
        {
            if (!pressed && item.TransferType == TransferType.Receive && item.TransferredBytes > 0 && item.State == TransferState.Trasferring)
            {
                pressed = true;
                _ = receiver.CancelTransferring(item);
            }
        };

        await sender.SendFileAsync(photo);
        await sender.SendFileAsync(next);

        // the next file comes after every frame of the cancelled one
        await WaitUntil(() => received.Any(x => x.TransferType == TransferType.Receive && x.State == TransferState.Complated));
        var cancelled = received.First(x => x.TransferType == TransferType.Receive);
        Assert.Equal(TransferState.Cancelled, cancelled.State);
        Assert.True(new FileInfo(cancelled.FilePath).Length < size);
        var sent = (hostReceives ? _clientItems : _hostItems).First(x => x.FilePath == photo);
        Assert.Equal(TransferState.Failed, sent.State);
        Assert.Equal("用户取消发送".LanguageValue(), sent.Error);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task AZeroByteFileCompletesAndTheNextFileStillGoes(bool hostReceives)
    {
        var client = await OpenSessionAsync();
        ITransferSession sender = hostReceives ? client : _host.ActiveSessionClient;
        var empty = WritePhoto("empty.jpg", 0);
        var next = WritePhoto("next.jpg", 20_000);

        await sender.SendFileAsync(empty);
        await sender.SendFileAsync(next);

        var received = hostReceives ? _hostItems : _clientItems;
        await WaitUntil(() => received.Count(x => x.TransferType == TransferType.Receive && x.State == TransferState.Complated) == 2);
        var sent = (hostReceives ? _clientItems : _hostItems).Where(x => x.TransferType == TransferType.Send).ToArray();
        Assert.Equal(2, sent.Length);
        await WaitUntil(() => sent.All(x => x.State == TransferState.Complated));
        var first = received.First(x => x.TransferType == TransferType.Receive);
        Assert.StartsWith("empty", Path.GetFileName(first.FilePath));
        Assert.Equal(0, new FileInfo(first.FilePath).Length);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task AFileCancelledBeforeThePeerAcceptsIsNotSentOnTheLateAccept(bool hostSends)
    {
        var client = await OpenSessionAsync();
        ITransferSession sender = hostSends ? _host.ActiveSessionClient : client;
        ITransferSession receiver = hostSends ? client : _host.ActiveSessionClient;
        var sent = hostSends ? _hostItems : _clientItems;
        var received = hostSends ? _clientItems : _hostItems;
        var saveTo = hostSends ? ClientDir : HostDir;
        var first = WritePhoto("first.jpg", 200_000);
        var second = WritePhoto("second.jpg", 20_000);
        // the user cancels the first photo while the receiver has not yet answered its transfer_request
        receiver.ResolveIncomingSavePath = (name, size) =>
        {
            if (name.StartsWith("first"))
                _ = sender.CancelTransferring(sent.First(x => x.FilePath == first));
            return Path.Combine(saveTo, name);
        };

        await sender.SendFileAsync(first);
        await sender.SendFileAsync(second);

        await WaitUntil(() => sent.Any(x => x.FilePath == second && x.State == TransferState.Complated));
        Assert.Equal(TransferState.Cancelled, sent.First(x => x.FilePath == first).State);
        var firstReceived = received.First(x => Path.GetFileName(x.FilePath).StartsWith("first"));
        Assert.Equal(0, new FileInfo(firstReceived.FilePath).Length);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task APhotoTheOtherWayIsTakenWhileALargePhotoIsSent(bool hostSendsLarge)
    {
        var client = await OpenSessionAsync();
        ITransferSession large = hostSendsLarge ? _host.ActiveSessionClient : client;
        ITransferSession small = hostSendsLarge ? client : _host.ActiveSessionClient;
        var largeItems = hostSendsLarge ? _hostItems : _clientItems;
        var smallItems = hostSendsLarge ? _clientItems : _hostItems;
        const int size = 32 * 1024 * 1024;
        var big = WritePhoto("large.jpg", size);
        var photo = WritePhoto("small.jpg", 20_000);
        // how far the large photo's sender has read it when the small photo's request reaches that sender
        long readWhenAsked = -1;
        large.TransferStarted += (_, item) =>
        {
            if (item.TransferType == TransferType.Receive)
                readWhenAsked = largeItems.First(x => x.TransferType == TransferType.Send).Position;
        };

        await large.SendFileAsync(big);
        var receiving = await ItemOf(smallItems, TransferType.Receive);
        await WaitUntil(() => receiving.TransferredBytes > 0);
        await small.SendFileAsync(photo);

        await WaitUntil(() => readWhenAsked >= 0);
        Assert.True(readWhenAsked < size);
        var arrived = await ItemOf(largeItems, TransferType.Receive);
        await WaitUntil(() => arrived.State == TransferState.Complated && receiving.State == TransferState.Complated);
    }
}

/// <summary>
/// WebSocketServerHelper (websocket-sharp) on 127.0.0.1:5042, in the host's collection for the port.
/// </summary>
[Collection(TransferHostCollection.Name)]
public sealed class WebSocketServerHelperTests
{
    [Fact]
    public async Task PlainTextStillReachesMessageReceived()
    {
        using var server = new WebSocketServerHelper();
        var received = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        var opened = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        server.MessageReceived += (_, e) => received.TrySetResult(e.Message);
        server.ClientConnected += (_, _) => opened.TrySetResult();
        server.Start("127.0.0.1");
        using var ws = new ClientWebSocket();
        await ws.ConnectAsync(new Uri("ws://127.0.0.1:5042/"), CancellationToken.None);
        // websocket-sharp on .NET drops the connection when a message comes while its OnOpen still runs
        await opened.Task.WaitAsync(TimeSpan.FromSeconds(10));

        await ws.SendAsync("hello"u8.ToArray(), WebSocketMessageType.Text, true, CancellationToken.None);

        Assert.Equal("hello", await received.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "bye", CancellationToken.None);
    }
}
