/*
 * Runs DeviceManager's firmware checks and upgrades against a StubHttpServer that serves files
 * from a temporary folder. Check and Upgrade turn the callback-style jobs into waits with
 * timeouts. AssertFlashed rebuilds the exact report sequence the base must have logged. The
 * constructor reads the device state before each test, so the part versions are known when the
 * checks compare them.
 */
using SimRaceTool.SDK;
using Stubs;

namespace SimRaceTool.Tests;

/// <summary>
/// Update checks and upgrades against the loopback firmware stand-in (stubs/HttpServer), which
/// DeviceManager.FirmwareServer and FirmwareFileServer point at, and the simulated base's boot mode.
/// </summary>
[Collection("SimulatedBase")]
public class FirmwareUpdateTests : IDisposable
{
    private readonly string root = Directory.CreateTempSubdirectory().FullName;
    private readonly StubHttpServer server;
    private readonly DeviceManager manager;

    /// <summary>
    /// xUnit builds a fresh instance per test, so each test gets its own folder and server. The
    /// server addresses are static on DeviceManager, though, and the collection keeps these tests
    /// from running alongside others that set them.
    /// </summary>
    public FirmwareUpdateTests()
    {
        server = new StubHttpServer(root);
        DeviceManager.FirmwareServer = DeviceManager.FirmwareFileServer = server.BaseAddress.TrimEnd('/');
        manager = SimulatedBase.Connect();
        SimulatedBase.Await(DeviceProperty.MOTOR_STATE, manager.ReadDeviceState);
    }

    public void Dispose()
    {
        server.Dispose();
        Directory.Delete(root, true);
    }

    [Fact]
    public void CheckMotorUpdateComparesTheServersVersionsWithTheBase()
    {
        // With the base at 1.5, version 1.6 alone reports an update. Once version is 1.5, version2
        // at 1.4 gives none, but version2 at 1.5 gives one again. With the server gone, the check
        // still calls back, with false.
        Serve("36E6_400F/version", "1.6");
        Serve("36E6_400F/version2", "1.4");
        Assert.True(Check(manager.CheckMotorUpdate));

        Serve("36E6_400F/version", "1.5");
        Assert.False(Check(manager.CheckMotorUpdate));

        Serve("36E6_400F/version2", "1.5");
        Assert.True(Check(manager.CheckMotorUpdate));

        server.Dispose();
        Assert.False(Check(manager.CheckMotorUpdate));
    }

    [Fact]
    public void PartChecksCompareEachPartsVersionWithTheServer()
    {
        // The base reported the wheel at 1.3 and the pedals at 1.2, so only a strictly newer
        // served version counts.
        Serve("36E6_A109/version", "1.4");
        Assert.True(Check(manager.CheckWheelUpdate));

        Serve("update/SimRaceTool/PD_HM2_VER.bin", "1.2");
        Assert.False(Check(manager.CheckPedalsUpdate));
        Serve("update/SimRaceTool/PD_HM2_VER.bin", "1.3");
        Assert.True(Check(manager.CheckPedalsUpdate));

        // No version file is named for a handbrake.
        Assert.False(Check(manager.CheckHandbrakeUpdate));
    }

    [Fact]
    public void UpdateMotorFlashesTheServedImageInBootMode()
    {
        var image = Image(150);
        Serve("36E6_400F/version", "1.6");
        Serve("36E6_400F/firmware.bin", image);

        Assert.Equal((0, 100.0), Upgrade(manager.UpdateMotor));
        AssertFlashed(image, 0x81, 0x80, 0x83);
    }

    [Fact]
    public void UpdateWheelFlashesTheServedImageInBootMode()
    {
        var image = Image(120);
        Serve("36E6_A109/version", "1.4");
        Serve("36E6_A109/firmware.bin", image);

        Assert.Equal((0, 100.0), Upgrade(manager.UpdateWheel));
        AssertFlashed(image, 0xA1, 0xA0, 0xA3, 0x83);
    }

    [Fact]
    public void UpdatePedalsFlashesThePedalsImageWithTheWheelsCommands()
    {
        var image = Image(60);
        Serve("update/SimRaceTool/PD_HM2_APP.bin", image);

        Assert.Equal((0, 100.0), Upgrade(manager.UpdatePedals));
        AssertFlashed(image, 0xA1, 0xA0, 0xA3, 0x83);
    }

    [Fact]
    public void UpdatesFailBeforeBootModeWithoutAnImage()
    {
        Serve("36E6_400F/version", "1.6");
        Assert.Equal(1, Upgrade(manager.UpdateMotor).Result);

        // No image is named for a handbrake.
        Assert.Equal(1, Upgrade(manager.UpdateHandbrake).Result);

        server.Dispose();
        Assert.Equal(1, Upgrade(manager.UpdateMotor).Result);
        Assert.Equal(1, Upgrade(manager.UpdateWheel).Result);
        // Upgrade clears the log on entry, so this checks that the last run, the wheel upgrade,
        // never sent the boot-mode switch.
        Assert.DoesNotContain("01FE01", SimulatedBase.Log);
    }

    private void Serve(string path, object content)
    {
        var file = Path.Combine(root, path);
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        if (content is byte[] bytes)
            File.WriteAllBytes(file, bytes);
        else
            File.WriteAllText(file, (string)content);
    }

    /// <summary>
    /// Each byte is i*7+3 wrapped to a byte: 3, 10, 17 and so on. A chunk flashed at the wrong
    /// offset therefore fails the comparison.
    /// </summary>
    private static byte[] Image(int length) => Enumerable.Range(0, length).Select(i => (byte)(i * 7 + 3)).ToArray();

    private static bool Check(Action<Action<bool>> check)
    {
        var result = new TaskCompletionSource<bool>();
        // TrySetResult keeps a second callback from throwing. If no callback comes within 10 s,
        // the test fails with "no callback".
        check(r => result.TrySetResult(r));
        Assert.True(result.Task.Wait(TimeSpan.FromSeconds(10)), "no callback");
        return result.Task.Result;
    }

    /// <summary>
    /// Runs an upgrade and, as the desktop does on each USB change, calls FindDevices while the
    /// base leaves for its boot PID and comes back; returns the result and the last progress.
    /// </summary>
    private (int Result, double Progress) Upgrade(Action<Action<double>, Action<int>> update)
    {
        SimulatedBase.ClearLog();
        var progress = 0.0;
        var result = new TaskCompletionSource<int>();
        update(p => progress = p, r => result.TrySetResult(r));
        var until = DateTime.Now.AddSeconds(20);
        // Polls FindDevices every 20 ms so the manager sees the base leave for boot mode and
        // return. It stops once the job is complete and the base is back in normal mode, or after
        // 20 s, leaving the asserts below to say what is missing.
        while (!(result.Task.IsCompleted && manager.IsMotorConnected && !manager.IsBootMode) && DateTime.Now < until)
        {
            manager.FindDevices();
            Thread.Sleep(20);
        }
        Assert.True(result.Task.IsCompleted, "no complete");
        Assert.Equal(0x400F, manager.GetMotorProductId());
        return (result.Task.Result, progress);
    }

    /// <summary>
    /// The base received, from its switch to boot mode on: the erase, the image in 63-byte chunks of
    /// 56 bytes padded with 0xFF, and the completions.
    /// </summary>
    private static void AssertFlashed(byte[] image, byte erase, byte write, params byte[] completions)
    {
        var expected = new List<string> { "01FE01", $"01{erase:X2}00" };
        // For a 150-byte image, i runs 0, 1, 2, and the chunks hold bytes 0–55, 56–111 and
        // 112–149; the last is padded with 18 bytes of 0xFF. Each header is 01, the write command,
        // 0x38 (56), then the chunk index little-endian. Bytes 61 and 62 stay zero.
        for (var i = 0; i * 56 < image.Length; i++)
        {
            var chunk = new byte[63];
            Array.Fill(chunk, (byte)0xFF, 5, 56);
            image.AsSpan(i * 56, Math.Min(56, image.Length - i * 56)).CopyTo(chunk.AsSpan(5));
            (chunk[0], chunk[1], chunk[2], chunk[3], chunk[4]) = (0x01, write, 0x38, (byte)i, (byte)(i >> 8));
            expected.Add(Convert.ToHexString(chunk));
        }
        expected.AddRange(completions.Select(c => $"01{c:X2}00"));
        // Entries before the boot-mode switch are skipped. Only as many entries as expected are
        // compared, so any later traffic is ignored.
        Assert.Equal(expected, SimulatedBase.Log.SkipWhile(l => l != "01FE01").Take(expected.Count));
    }
}
