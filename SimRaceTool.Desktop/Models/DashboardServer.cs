/*
 * Serves a minimal HTTP/1.1 dashboard over raw TCP: it reads one request line per connection,
 * sends a single response and closes. Start binds a listener on every interface and hands
 * accepting to a background loop, which spawns a task per client. A request for the data path gets
 * a JSON snapshot of the GameData property, which other code sets. Any other path is served as a
 * static file from the www folder beside the executable, or answered with 404. Stop cancels the
 * loop and stops the listener.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

using SimRaceTool.SDK;

namespace SimRaceTool.Desktop.Models;

internal class DashboardServer(int port = 8080)
{
    private TcpListener _listener;
    private CancellationTokenSource _cts;

    public int Port { get; } = port;
    /// <summary>
    /// Guards Start and Stop so repeated calls do nothing; each Start makes a fresh token source
    /// and listener.
    /// </summary>
    public bool IsRunning { get; private set; } = false;
    public GameData GameData { get; set; } = new GameData();

    public void Start()
    {
        if (IsRunning)
            return;

        _cts = new CancellationTokenSource();
        _listener = new TcpListener(IPAddress.Any, Port);
        _listener.Start();

        IsRunning = true;

        Task.Run(() => AcceptLoop(_cts.Token));
    }

    public void Stop()
    {
        if (!IsRunning) return;
        IsRunning = false;
        _cts.Cancel();
        _cts.Dispose();
        _listener.Stop();
    }

    /// <summary>
    /// Ends when cancellation or Stop aborts the pending accept; the resulting exception is caught
    /// and the loop exits quietly.
    /// </summary>
    private async Task AcceptLoop(System.Threading.CancellationToken token)
    {
        try
        {
            while (!token.IsCancellationRequested)
            {
                var client = await _listener.AcceptTcpClientAsync(token);
                // Clients are not awaited, so a slow one does not hold up accepting the next.
                _ = Task.Run(() => HandleClient(client), token);
            }
        }
        catch (SocketException ex) when (ex.ErrorCode == (int)SocketError.Interrupted)
        {
        }
        catch (Exception ex)
        {
        }
    }

    private void HandleClient(TcpClient client)
    {
        using (client)
        {
            try
            {
                using var stream = client.GetStream();
                using var reader = new StreamReader(stream, Encoding.UTF8, leaveOpen: true);

                // Only the request line is read; the remaining headers and any body are ignored.
                string requestLine = reader.ReadLine();
                if (string.IsNullOrEmpty(requestLine)) return;

                string[] tokens = requestLine.Split(' ');
                if (tokens.Length < 2) return;

                string method = tokens[0];
                string path = tokens[1];

                // Matched exactly, so a query string after the path sends the request to the file
                // branch instead.
                if (path == "/metryData/data")
                {
                    string gear = GameData.Gear.ToString();
                    // Gear is reinterpreted as signed: 255 becomes -1 and shows R, 0 shows N, and
                    // 1 to 127 show their number.
                    if ((sbyte)GameData.Gear < 0)
                    {
                        gear = "R";
                    }
                    if ((sbyte)GameData.Gear == 0)
                    {
                        gear = "N";
                    }

                    // Times are milliseconds; 83456 is formatted as 01'23''456.
                    string json = JsonSerializer.Serialize(new
                    {
                        Speed = GameData.Speed,
                        Rpm = GameData.EngineRPM,
                        MaxRpm = GameData.MaxRPM,
                        CurrentLaptime = TimeSpan.FromMilliseconds(GameData.LapTime).ToString(@"mm\'ss\'\'fff"),
                        Bestlaptime = TimeSpan.FromMilliseconds(GameData.BestTime).ToString(@"mm\'ss\'\'fff"),
                        Gear = gear,
                        Lastlaptime = TimeSpan.FromMilliseconds(GameData.LastTime).ToString(@"mm\'ss\'\'fff"),
                    });
                    byte[] body = Encoding.UTF8.GetBytes(json);
                    string headers = "HTTP/1.1 200 OK\r\n" +
                                     "Content-Type: application/json\r\n" +
                                     $"Content-Length: {Encoding.UTF8.GetByteCount(json)}\r\n" +
                                     "Connection: close\r\n\r\n";
                    byte[] headerBytes = Encoding.UTF8.GetBytes(headers);
                    stream.Write(headerBytes.Concat(body).ToArray());
                }
                else
                {
                    string basePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "www");
                    // The trailing separator keeps a sibling folder whose name merely starts with
                    // www from passing the prefix check below.
                    string baseRoot = Path.GetFullPath(basePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    string filePath = Path.Combine(basePath, path.TrimStart('/'));
                    // Resolving the full path collapses .. segments, so a request leading outside
                    // www fails the check and gets 404. A bare / resolves to the folder itself,
                    // which File.Exists rejects.
                    filePath = Path.GetFullPath(filePath);
                    if (filePath.StartsWith(baseRoot, StringComparison.OrdinalIgnoreCase) && File.Exists(filePath))
                    {
                        var fileBytes = File.ReadAllBytes(filePath);

                        string mimeType = GetMimeType(filePath);
                        string headers = "HTTP/1.1 200 OK\r\n" +
                                         $"Content-Type: {mimeType}\r\n" +
                                         $"Content-Length: {fileBytes.Length}\r\n" +
                                         "Connection: close\r\n\r\n";

                        byte[] headerBytes = Encoding.UTF8.GetBytes(headers);
                        stream.Write(headerBytes);
                        stream.Write(fileBytes, 0, fileBytes.Length);
                    }
                    else
                    {
                        string response = "HTTP/1.1 404 Not Found\r\n" +
                                          "Content-Type: text/plain\r\n\r\n" +
                                          "File Not Found";
                        stream.Write(Encoding.UTF8.GetBytes(response));
                    }
                }
            }
            catch (IOException ex)
            {
            }
            catch (Exception ex)
            {
            }
        }
    }

    /// <summary>
    /// Chooses the Content-Type from the lowercased extension, falling back to
    /// application/octet-stream.
    /// </summary>
    public static string GetMimeType(string filePath)
    {
        string ext = Path.GetExtension(filePath).ToLower();
        return ext switch
        {
            ".html" => "text/html",
            ".css" => "text/css",
            ".js" => "application/javascript",
            ".json" => "application/json",
            ".png" => "image/png",
            ".jpg" => "image/jpeg",
            _ => "application/octet-stream"
        };
    }
}
