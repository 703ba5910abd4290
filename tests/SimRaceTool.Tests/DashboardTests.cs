using System.Net.Sockets;
using System.Reflection;
using System.Text.Json.Nodes;
using SimRaceTool.Desktop.Models;
using SimRaceTool.Desktop.Utils;
using SimRaceTool.Desktop.ViewModels;
using static SimRaceTool.Tests.SimulatedBase;

namespace SimRaceTool.Tests;

/// <summary>
/// The dashboard as DashboardPage drives it: a game chosen by AppID, the server started, the
/// receiver started; the test plays the game, sending its telemetry to 127.0.0.1:20777, and reads
/// what reached the base and what the phone dashboard answers.
/// </summary>
[Collection("SimulatedBase")]
public class DashboardTests
{
    /// <summary>A packet of size bytes, each field little-endian at its offset.</summary>
    private static byte[] Packet(int size, params (int At, object Value)[] fields)
    {
        var packet = new byte[size];
        foreach (var (at, value) in fields)
        {
            byte[] bytes = value switch
            {
                float f => BitConverter.GetBytes(f),
                uint u => BitConverter.GetBytes(u),
                ushort u => BitConverter.GetBytes(u),
                sbyte s => [(byte)s],
                byte b => [b],
                _ => throw new ArgumentException(value.GetType().Name),
            };
            bytes.CopyTo(packet, at);
        }
        return packet;
    }

    // Horizon's 324-byte dash format: rev limit, revs, speed 25 m/s, last and current lap in
    // seconds, lap, position, gear 0 (reverse).
    private static readonly byte[] Horizon = Packet(324, (8, 8000f), (16, 4000f), (256, 25f), (300, 60.25f),
        (304, 61.5f), (312, (ushort)2), (314, (byte)4), (319, (byte)0));

    // F1 23, player's car at index 1 (headers of 29 bytes).
    private static byte[] F1(byte id, int size, params (int At, object Value)[] fields) =>
        Packet(size, [(0, (ushort)2023), (6, id), (27, (byte)1), .. fields]);

    public static TheoryData<string, byte[][], (short, short, short, byte, byte, byte, float, float, float)> Games => new()
    {
        // DiRT Rally 2.0: floats, times in seconds, gear 3, position at 156.
        { "690790", [Packet(264, (4, 61.5f), (28, 25f), (132, 3f), (144, 2f), (148, 4000f), (156, 4f), (248, 60.25f), (252, 8000f))],
            (8000, 4000, 90, 3, 4, 2, 61500, 60250, 0) },
        // EA SPORTS WRC: the same offsets, fewer fields.
        { "1953520", [Packet(264, (4, 61.5f), (28, 25f), (132, 3f), (148, 4000f), (252, 8000f))],
            (8000, 4000, 90, 3, 0, 0, 61500, 0, 0) },
        { "1551360", [Horizon], (8000, 4000, 90, 255, 4, 2, 61500, 60250, 0) },
        { "2483190", [Horizon], (8000, 4000, 90, 255, 4, 2, 61500, 60250, 0) },
        // Forza Motorsport: the dash format without Horizon's 12 bytes, with the best lap.
        { "2440510", [Packet(331, (8, 8000f), (16, 4000f), (244, 25f), (284, 59.75f), (288, 60.25f), (292, 61.5f),
            (300, (ushort)2), (302, (byte)4), (307, (byte)0))], (8000, 4000, 90, 255, 4, 2, 61500, 60250, 59750) },
        // F1 23: car telemetry (km/h, gear -1), car status, lap data (ms), the player's session
        // history (best lap is lap 2).
        { "2108330", [
            F1(6, 1352, (89, (ushort)90), (104, (sbyte)-1), (105, (ushort)4000)),
            F1(7, 1239, (101, (ushort)8000)),
            F1(2, 1131, (79, 60250u), (83, 61500u), (109, (byte)4), (110, (byte)2)),
            F1(11, 1460, (29, (byte)1), (32, (byte)2), (50, 59750u))],
            (8000, 4000, 90, 255, 4, 2, 61500, 60250, 59750) },
    };

    /// <summary>
    /// Starts the dashboard for appId, sends the packets, and returns the last report the base got;
    /// the first skipped packets reach no report.
    /// </summary>
    private static async Task<byte[]> Play(DashboardViewModel vm, string appId, byte[][] packets, int skipped = 0)
    {
        Connect();
        vm.SelectedGame = new GameInfo { AppID = appId };
        await vm.StartReceiver();
        ClearLog();
        using var game = new UdpClient();
        foreach (var packet in packets)
        {
            await game.SendAsync(packet, "127.0.0.1", 20777);
        }
        Assert.True(SpinWait.SpinUntil(() => Log.Count(l => l.StartsWith("012101")) == packets.Length - skipped, 5000), string.Join(",", Log));
        return Convert.FromHexString(Log.Last());
    }

    [Theory]
    [MemberData(nameof(Games))]
    public async Task EachUdpGameReachesTheBase(string appId, byte[][] packets, (short, short, short, byte, byte, byte, float, float, float) expected, int skipped = 0)
    {
        var vm = new DashboardViewModel();
        try
        {
            var r = await Play(vm, appId, packets, skipped);
            Assert.Equal(expected, (BitConverter.ToInt16(r, 3), BitConverter.ToInt16(r, 5), BitConverter.ToInt16(r, 7), r[9], r[10], r[11],
                BitConverter.ToSingle(r, 16), BitConverter.ToSingle(r, 20), BitConverter.ToSingle(r, 24)));
        }
        finally
        {
            vm.StopReceiver();
        }
    }

    // A datagram too short for the game's layout (here Forza's 232-byte sled format) is skipped,
    // and the receiver goes on with the next one.
    [Theory]
    [MemberData(nameof(Games))]
    public Task AShortDatagramIsSkipped(string appId, byte[][] packets, (short, short, short, byte, byte, byte, float, float, float) expected)
        => EachUdpGameReachesTheBase(appId, [new byte[232], .. packets], expected, skipped: 1);

    [Fact]
    public async Task ThePhoneDashboardShowsTheGameData()
    {
        var vm = new DashboardViewModel();
        vm.StartServer();
        try
        {
            await Play(vm, "1551360", [Horizon]);
            using var http = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:8080") };

            var data = JsonNode.Parse(await http.GetStringAsync("/metryData/data"))!;
            Assert.Equal("{\"Speed\":90,\"Rpm\":4000,\"MaxRpm\":8000,\"CurrentLaptime\":\"01'01''500\",\"Bestlaptime\":\"00'00''000\",\"Gear\":\"R\",\"Lastlaptime\":\"01'00''250\"}",
                data.ToJsonString(new() { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));

            // The QR code's address: this machine's first IPv4 address, the port and the style.
            vm.SelectedStyle = vm.Styles[4];
            var page = await http.GetAsync(vm.GetDashboardUrl());
            Assert.Equal("text/html", page.Content.Headers.ContentType?.MediaType);
            Assert.Contains("dashboard.js", await page.Content.ReadAsStringAsync());
            Assert.Contains("/metryData/data", await http.GetStringAsync("/dashboard.js"));
            Assert.Equal(System.Net.HttpStatusCode.NotFound, (await http.GetAsync("/index_pc_6.html")).StatusCode);
        }
        finally
        {
            vm.StopReceiver();
            vm.StopServer();
        }
    }
}

/// <summary>
/// The games list reads HKCU\SOFTWARE\Valve\Steam\SteamPath (Windows only) and hands it to
/// GetLibraryFolders, which this calls directly with a Steam folder of its own.
/// </summary>
public class SteamGameDetectorTests
{
    [Fact]
    public void LibraryFoldersAreTheNumberedEntriesThatExist()
    {
        var steam = Directory.CreateTempSubdirectory().FullName;
        var library = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(steam, "steamapps"));
        // Today's form ("path" inside a block), the older one (the path as the value), a
        // non-numbered key and a library that is gone.
        File.WriteAllText(Path.Combine(steam, "steamapps", "libraryfolders.vdf"), $$"""
            "libraryfolders"
            {
                "contentstatsid"    "{{library}}"
                "0" { "path" "{{steam}}" "apps" { "690790" "123" } }
                "1" "{{library}}"
                "2" { "path" "{{library}}/gone" }
            }
            """);

        var folders = typeof(SteamGameDetector).GetMethod("GetLibraryFolders", BindingFlags.NonPublic | BindingFlags.Static)!
            .Invoke(null, [steam]);

        Assert.Equal([steam, library], (List<string>)folders!);
    }
}
