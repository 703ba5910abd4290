using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using SimRaceTool.SDK;

namespace SimRaceTool.Tests;

/// <summary>
/// The hardware side of stubs/hidapi, which runs inside the test process, and the connect steps the
/// desktop takes (MainWindow.xaml.cs): every test that talks to the base goes through here.
/// </summary>
internal static class SimulatedBase
{
    public const int Base = 0, Shifter = 1, Handbrake = 2;
    public static readonly string LogPath = Path.GetTempFileName();

    [DllImport("libc")]
    private static extern int setenv(string name, string value, int overwrite);

    [DllImport("hidapi")]
    public static extern void hidsim_set_input(int device, int iface, byte[] data, int length);

    [DllImport("hidapi")]
    public static extern void hidsim_set_plugged(int device, int plugged);

    static SimulatedBase()
    {
        setenv("HIDAPI_STUB_LOG", LogPath, 1);
        // The base's three blocking read loops take pool threads; on two cores the queue writer
        // would wait seconds for one (notes: SDK threads and timing).
        ThreadPool.SetMinThreads(16, 16);
    }

    /// <summary>
    /// The app's data folder (database, UpdateTemp) and Settings.Save's user.config go to a temporary
    /// folder for the whole test run, so no test writes into the user's own.
    /// </summary>
    [ModuleInitializer]
    internal static void TemporaryUserFolders()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
    }

    /// <summary>Reports the base received since the log was last cleared, as upper-case hex.</summary>
    public static string[] Log => File.ReadAllLines(LogPath);

    public static void ClearLog() => File.WriteAllText(LogPath, "");

    public static readonly List<DeviceFilter> Filters =
    [
        new DeviceFilter { VID = 14054, PID = 16399 },
        new DeviceFilter { VID = 14054, PID = 16398, IsBootMode = true },
    ];

    /// <summary>Connects the base through DeviceManager, as the desktop does, unless it is.</summary>
    public static DeviceManager Connect()
    {
        var manager = DeviceManager.Instance;
        if (!manager.IsMotorConnected)
        {
            manager.SetDeviceFilter(Filters);
            Await(DeviceConnectionState.CONNECTED, manager.FindDevices);
        }
        return manager;
    }

    /// <summary>Runs action and waits for the connection state it brings.</summary>
    public static void Await(DeviceConnectionState state, Action action) =>
        Await(state, action, h => DeviceManager.Instance.DeviceConnectionChanged += h,
            h => DeviceManager.Instance.DeviceConnectionChanged -= h);

    /// <summary>Runs action and waits for the property it makes the base report.</summary>
    public static void Await(DeviceProperty property, Action action) =>
        Await(property, action, h => DeviceManager.Instance.DevicePropertyChanged += h,
            h => DeviceManager.Instance.DevicePropertyChanged -= h);

    private static void Await<T>(T expected, Action action, Action<Action<T>> subscribe, Action<Action<T>> unsubscribe)
    {
        var done = new TaskCompletionSource();
        void Handler(T value)
        {
            if (EqualityComparer<T>.Default.Equals(value, expected)) done.TrySetResult();
        }
        subscribe(Handler);
        try
        {
            action();
            Assert.True(done.Task.Wait(TimeSpan.FromSeconds(5)), $"no {expected}");
        }
        finally
        {
            unsubscribe(Handler);
        }
    }
}

/// <summary>One simulated base and one DeviceManager per process: its tests run one at a time.</summary>
[CollectionDefinition("SimulatedBase", DisableParallelization = true)]
public class SimulatedBaseCollection;
