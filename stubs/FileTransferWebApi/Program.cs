// Stand-in for FileTransferWebApi, the phone-side web server of Braratec's phone transfer (not in the repo).
// Braratec.Transfer's Tools.TryOpenWebApi starts it from <app folder>/FileTransferWebApi/ with
// "--urls http://0.0.0.0:5041"; the QR code leads the phone to http://<ip>:5041/index.html. It serves the
// files of wwwroot/; the page's script speaks the transfer protocol of ClientProtocol to ws://<ip>:5042/.
// --urls sets the address (0.0.0.0, * or + for all interfaces, the default; 127.0.0.1 for local runs).
using System.Net;

var url = "http://0.0.0.0:5041";
for (var i = 0; i < args.Length - 1; i++)
{
    if (args[i] == "--urls")
        url = args[i + 1].Split(';')[0];
}
var hostPort = url[(url.IndexOf("://") + 3)..].TrimEnd('/');
var host = hostPort[..hostPort.LastIndexOf(':')];
var port = hostPort[(hostPort.LastIndexOf(':') + 1)..];
if (host is "0.0.0.0" or "*" or "+" or "[::]")
    host = "+";

var root = Path.Combine(AppContext.BaseDirectory, "wwwroot") + Path.DirectorySeparatorChar;
var types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
{
    [".html"] = "text/html; charset=utf-8",
    [".js"] = "text/javascript; charset=utf-8",
    [".css"] = "text/css; charset=utf-8",
    [".png"] = "image/png",
    [".ico"] = "image/x-icon",
};

using var listener = new HttpListener();
listener.Prefixes.Add($"http://{host}:{port}/");
listener.Start();
Console.WriteLine($"FileTransferWebApi: serving {root} at http://{host}:{port}/");

while (listener.IsListening)
{
    var context = await listener.GetContextAsync();
    _ = Task.Run(() => Serve(context));
}

void Serve(HttpListenerContext context)
{
    var response = context.Response;
    try
    {
        var path = Uri.UnescapeDataString(context.Request.Url!.AbsolutePath).TrimStart('/');
        var file = Path.GetFullPath(Path.Combine(root, path.Length == 0 ? "index.html" : path));
        if (!file.StartsWith(root, StringComparison.Ordinal) || !File.Exists(file))
        {
            response.StatusCode = 404;
            return;
        }
        var bytes = File.ReadAllBytes(file);
        response.ContentType = types.GetValueOrDefault(Path.GetExtension(file), "application/octet-stream");
        response.Headers["Cache-Control"] = "no-cache";
        response.ContentLength64 = bytes.Length;
        if (context.Request.HttpMethod != "HEAD")
            response.OutputStream.Write(bytes);
    }
    catch (Exception e)
    {
        Console.WriteLine("FileTransferWebApi: " + e.Message);
        response.StatusCode = 500;
    }
    finally
    {
        response.Close();
    }
}
