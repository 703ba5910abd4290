// Stand-in for the servers the code names (firmware look-up and download, app update, setup
// package): a loopback HTTP server that serves the files of a folder it is given, with a
// Content-Length, and answers the firmware server's one query from that folder.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

namespace Stubs;

public sealed class StubHttpServer : IDisposable
{
    private readonly HttpListener listener = new();
    private readonly string root;

    /// <summary>Serves root on 127.0.0.1:port; port 0 takes a free one.</summary>
    public StubHttpServer(string root, int port = 0)
    {
        this.root = Path.GetFullPath(root);
        if (port == 0)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        BaseAddress = $"http://127.0.0.1:{port}/";
        listener.Prefixes.Add(BaseAddress);
        listener.Start();
        _ = Serve();
    }

    public string BaseAddress { get; }

    public void Dispose() => listener.Close();

    private async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception)
            {
                return;
            }
            try
            {
                Answer(context);
            }
            catch (Exception)
            {
                context.Response.StatusCode = 500;
            }
            context.Response.Close();
        }
    }

    private void Answer(HttpListenerContext context)
    {
        var path = Uri.UnescapeDataString(context.Request.Url!.AbsolutePath).TrimStart('/');
        byte[] body;
        if (path == "classifyType/getDriverByVPid")
        {
            body = Encoding.UTF8.GetBytes(DriverInfo(context.Request.QueryString["venId"], context.Request.QueryString["proId"]));
            context.Response.ContentType = "application/json";
        }
        else
        {
            var file = Path.GetFullPath(Path.Combine(root, path));
            if (!file.StartsWith(root) || !File.Exists(file))
            {
                context.Response.StatusCode = 404;
                return;
            }
            body = File.ReadAllBytes(file);
        }
        context.Response.ContentLength64 = body.Length;
        context.Response.OutputStream.Write(body);
    }

    /// <summary>
    /// The firmware server's reply for a VID and PID (hex), from the folder root/VVVV_PPPP: files
    /// version and firmware.bin give version and driverUrl, version2 and firmware2.bin give
    /// version2 and driverUrl2. An unknown device gets an empty list.
    /// </summary>
    private string DriverInfo(string? vid, string? pid)
    {
        var folder = Path.Combine(root, $"{vid}_{pid}".ToUpperInvariant());
        var data = new List<Dictionary<string, string>>();
        if (Directory.Exists(folder))
        {
            var info = new Dictionary<string, string>();
            foreach (var suffix in new[] { "", "2" })
            {
                var version = Path.Combine(folder, "version" + suffix);
                var image = Path.Combine(folder, $"firmware{suffix}.bin");
                info["version" + suffix] = File.Exists(version) ? File.ReadAllText(version).Trim() : "";
                info["driverUrl" + suffix] = File.Exists(image) ? $"{BaseAddress}{Path.GetFileName(folder)}/firmware{suffix}.bin" : "";
            }
            data.Add(info);
        }
        return JsonSerializer.Serialize(new { code = 0, msg = "ok", data });
    }
}
