using System.Net;
using System.Net.Sockets;
using System.Text;
using Braratec.Core.Helpers;

namespace Braratec.Tests;

public class UpdateHelperTests
{
    internal static int FreeLoopbackPort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task OnlyANewerVersionGivesUpdateInfo(bool newer)
    {
        var current = AppVersionHelper.GetEntryAssemblyVersion();
        var served = newer ? new Version(current.Major + 1, 0, 0) : current;
        var url = $"http://127.0.0.1:{FreeLoopbackPort()}/";
        using var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        var answer = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            var body = Encoding.UTF8.GetBytes($"{{\"version\":\"{served}\",\"isConstraint\":true}}");
            context.Response.ContentType = "application/json";
            await context.Response.OutputStream.WriteAsync(body);
            context.Response.Close();
        });
        CoreServices.CameraIni.UpdateUrl = url;

        var info = await UpdateHelper.CheckUpdateVersion();
        await answer;

        if (newer)
            Assert.Equal((served.ToString(), true), (info.Version, info.IsConstraint));
        else
            Assert.Null(info);
    }

    [Fact]
    public async Task NoAnswerGivesNoUpdate()
    {
        CoreServices.CameraIni.UpdateUrl = $"http://127.0.0.1:{FreeLoopbackPort()}/";

        Assert.Null(await UpdateHelper.CheckUpdateVersion());
    }
}
