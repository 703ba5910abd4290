using SimRaceTool.SDK;

// The desktop's device filters (MainWindow.xaml.cs): each application PID, and the boot-mode PID
// the base re-enumerates under for a firmware upgrade.
var filters = new List<DeviceFilter>();
foreach (var (vid, pid, bootPid) in new[] { (0x36E6, 0x400F, 0x400E), (0x36E6, 0x400D, 0x400C), (0x36E6, 0x4003, 0x4002), (0x0EB7, 0x0020, 0x0720) })
{
    filters.Add(new DeviceFilter { VID = vid, PID = pid });
    filters.Add(new DeviceFilter { VID = vid, PID = bootPid, IsBootMode = true });
}

var manager = DeviceManager.Instance;
var connected = new TaskCompletionSource();
var state = new TaskCompletionSource();
var motorData = new TaskCompletionSource();
manager.DeviceConnectionChanged += s => { if (s == DeviceConnectionState.CONNECTED) connected.TrySetResult(); };
manager.DevicePropertyChanged += p =>
{
    if (p == DeviceProperty.MOTOR_STATE) state.TrySetResult();
    if (p == DeviceProperty.MOTOR_DATA) motorData.TrySetResult();
};

manager.SetDeviceFilter(filters);
manager.FindDevices();
await connected.Task.WaitAsync(TimeSpan.FromSeconds(5));
Console.WriteLine($"Connected {manager.GetMotorVendorId():X4}:{manager.GetMotorProductId():X4}, firmware {manager.GetMotorVersion()}");

manager.ReadDeviceState();
await state.Task.WaitAsync(TimeSpan.FromSeconds(5));
var motorState = manager.GetMotorState()!;
Console.WriteLine($"Wheel {motorState.WheelPID:X4} {motorState.WheelVersion}, pedals {motorState.PedalsPID:X4} {motorState.PedalsVersion}, {motorState.Temperature} °C");

manager.ReadMotorData();
await motorData.Task.WaitAsync(TimeSpan.FromSeconds(5));
var data = manager.GetMotorData()!;
Console.WriteLine($"Max angle {data.MaxAngle}°");

data.MaxAngle = 1080;
manager.WriteMotorData(data);
motorData = new TaskCompletionSource();
manager.ReadMotorData();
await motorData.Task.WaitAsync(TimeSpan.FromSeconds(5));
Console.WriteLine($"Max angle read back {manager.GetMotorData()!.MaxAngle}°");

// Given the address of the firmware stand-in (stubs/HttpServer), checks for a motor update there
// and runs it.
if (args.Length > 0)
{
    DeviceManager.FirmwareServer = DeviceManager.FirmwareFileServer = args[0];
    var check = new TaskCompletionSource<bool>();
    manager.CheckMotorUpdate(r => check.TrySetResult(r));
    Console.WriteLine($"Motor update available: {await check.Task.WaitAsync(TimeSpan.FromSeconds(10))}");

    var done = new TaskCompletionSource<int>();
    manager.UpdateMotor(p => Console.Write($"\rUpgrading {p:F0}%"), r => done.TrySetResult(r));
    // The base leaves and comes back under its boot PID; the desktop calls FindDevices on each USB
    // change.
    while (!(done.Task.IsCompleted && manager.IsMotorConnected && !manager.IsBootMode))
    {
        manager.FindDevices();
        await Task.Delay(20);
    }
    Console.WriteLine($"\nUpgrade result {done.Task.Result} (0 ok)");
}
