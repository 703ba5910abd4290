using SimRaceTool.Desktop.Device;
using SimRaceTool.Desktop.Properties;
using SimRaceTool.Desktop.ViewModels;
using SimRaceTool.SDK;
using static SimRaceTool.Tests.SimulatedBase;

namespace SimRaceTool.Tests;

/// <summary>
/// The device screens' view models as their pages start them, against the simulated base. Those
/// that build WPF brushes, colours or points (wheel, pedals, handbrake) are followed through the
/// code instead (README).
/// </summary>
[Collection("SimulatedBase")]
public class DeviceScreensTests
{
    private readonly DeviceManager manager = Connect();

    /// <summary>A main-interface input report (01 21 11) with the given bytes set.</summary>
    private void MainInput(params (int At, byte Value)[] bytes)
    {
        var report = new byte[64];
        report[0] = 0x01; report[1] = 0x21; report[2] = 0x11;
        foreach (var (at, value) in bytes) report[at] = value;
        hidsim_set_input(Base, 0, report, report.Length);
        manager.StartOriginalInput();
    }

    private static void Until(Func<bool> condition) => Assert.True(SpinWait.SpinUntil(condition, 5000));

    /// <summary>
    /// HomeViewModel's games list needs WPF's resource stream, which is missing here; its async
    /// void loader throws that on the context it started on, which this one drops.
    /// </summary>
    private sealed class WithoutWpf : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object? state)
        {
            try { d(state); } catch (FileNotFoundException) { }
        }
    }

    [Fact]
    public void MainViewModelReadsTheSettingsAfterAConnectAndPollsEverySecond()
    {
        var main = new MainViewModel(); // as MainWindow.xaml creates it
        try
        {
            hidsim_set_plugged(Base, 0);
            Await(DeviceConnectionState.DISCONNECTED, manager.FindDevices);
            ClearLog();
            hidsim_set_plugged(Base, 1);
            Await(DeviceConnectionState.CONNECTED, manager.FindDevices);

            Until(() => Log.Count(l => l == "018102") >= 2);
            foreach (var read in new[] { "01FD0B", "0181E009", "0181E004", "0181E00501", "0181E0050000", "0181E006", "0181E00D00", "0181E00D01" })
            {
                Assert.Contains(Log, l => l.StartsWith(read));
            }
            Assert.True(Log.Count(l => l == "01FD0B") >= 2); // raw input is asked for again each second
        }
        finally
        {
            main.StateTimer.Stop();
            manager.DeviceConnectionChanged -= (Action<DeviceConnectionState>)Delegate.CreateDelegate(typeof(Action<DeviceConnectionState>), main, "DeviceConnectionChanged");
            manager.DevicePropertyChanged -= (Action<DeviceProperty>)Delegate.CreateDelegate(typeof(Action<DeviceProperty>), main, "DevicePropertyChanged");
            Thread.Sleep(100);
        }
    }

    [Fact]
    public void HomeShowsTheConnectedPartsAndTheirInputs()
    {
        HomeViewModel home;
        var context = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext(new WithoutWpf());
        try { home = new HomeViewModel(); }
        finally { SynchronizationContext.SetSynchronizationContext(context); }

        // The stand-alone USB shifter (button 10 is R) and handbrake, searched as MainWindow.FindDevices does.
        hidsim_set_input(Shifter, 0, [0x01, 0x00, 0x04, 0, 0, 0, 0], 7);
        hidsim_set_input(Handbrake, 0, [0x01, 0, 0x00, 0x80, 0, 0, 0], 7);
        hidsim_set_plugged(Shifter, 1);
        hidsim_set_plugged(Handbrake, 1);
        ShiftDevice.Instance.SearchDevice();
        HandbrakeDevice.Instance.SearchDevice();
        Assert.True(home.IsShiftConnected && home.IsHandbrakeConnected);
        Until(() => home.Gears[7] && home.Handbrake == 50);
        hidsim_set_plugged(Shifter, 0);
        hidsim_set_plugged(Handbrake, 0);
        ShiftDevice.Instance.SearchDevice();
        HandbrakeDevice.Instance.SearchDevice();
        Assert.False(home.IsShiftConnected || home.IsHandbrakeConnected);

        home.OnStart();
        try
        {
            Await(DeviceProperty.MOTOR_STATE, manager.ReadDeviceState);
            Assert.True(home.IsWheelConnected && home.IsPedalsConnected && home.IsShiftConnected && home.IsHandbrakeConnected);
            // Wheel 0xA109's labels.
            Assert.Equal([Resources.left_paddle, Resources.right_paddle, "S1", "S2"], home.ButtonTexts.Skip(12));

            // The base's handbrake in analog mode (HandbrakePage's Mode), half pulled; full throttle.
            var handbrake = manager.GetHandbrakeData()!;
            handbrake.Mode = 1;
            manager.WriteHandbrakeData(handbrake);
            var joystick = new byte[64];
            joystick[0] = 0x01; joystick[2] = 0x01; joystick[4] = 0x80; joystick[5] = joystick[6] = 0xFF;
            hidsim_set_input(Base, 1, joystick, joystick.Length);
            // Left paddle full, D-pad 2 (up-right), A and R.
            MainInput((9, 0xFF), (10, 0xFF), (17, 2), (18, 0b1), (20, 0x80));
            Until(() => home.Gear == 9 && home.Throttle == 100 && home.Handbrake == 50);
            Assert.Equal((256, 100, true), (home.AngleValue, home.LP, home.Buttons[0].IsPressed));
            Assert.Equal([true, true, false, false], home.DpadButtons.ToArray()); // a copy: the input thread rewrites it

            MainInput((28, 0b1)); // gear 8
            Until(() => home.Gear == 8);
        }
        finally
        {
            home.OnStop();
        }
    }

    [Fact]
    public void MotorPageReadsAndWritesAngleAndForces()
    {
        var motor = new MotorViewModel(); // as MotorPage creates it, shared by its basic and force pages
        motor.OnStart();
        try
        {
            Await(DeviceProperty.MOTOR_DATA, manager.ReadMotorData);
            var angle = manager.GetMotorData()!.MaxAngle;
            Assert.Equal(angle, motor.MaxAngle);

            motor.MaxAngle = angle + 90;
            motor.SineForce = 33;
            ClearLog();
            motor.SaveMotorData(); // a finished drag on either page
            motor.MaxAngle = motor.SineForce = 0;
            Await(DeviceProperty.MOTOR_DATA, manager.ReadMotorData);
            Assert.Equal((angle + 90, 33), (motor.MaxAngle, motor.SineForce));
            Assert.StartsWith("0141E009" + Convert.ToHexString(BitConverter.GetBytes((ushort)(angle + 90))), Log[0]);

            // CalibrateCenterDialog's start and complete buttons.
            motor.CalibrateCenter();
            motor.CalibrateCenterComplete();
            Until(() => Log.Contains("01FD01") && Log.Contains("01FD02"));
        }
        finally
        {
            motor.OnStop();
        }
    }

    [Fact]
    public void PaddleCalibrationShowsTheRawPaddles()
    {
        var calibrate = new CalibratePaddlesViewModel(); // CalibratePaddlesDialog's DataContext
        Await(DeviceProperty.PEDALS_DATA, manager.ReadPedalsData);
        calibrate.OnStart();
        try
        {
            Assert.Equal(manager.GetPedalsData()!.PaddlesClutchMode, calibrate.PaddlesMode);
            MainInput((9, 0x34), (10, 0x12), (11, 0xFF), (12, 0xFF));
            Until(() => calibrate.LP == 0x1234 && calibrate.RP == 0xFFFF);
        }
        finally
        {
            calibrate.OnStop();
        }
    }
}
