/*
 * Exercises each DeviceManager job against SimulatedBase. Reads assert the values the base starts
 * with. Writes are checked twice: by the bytes logged at the base, and by reading the values back
 * into an object cleared after the write. Live inputs are streamed from the base's three
 * interfaces. Await runs a job and waits for its DeviceProperty, Until polls a condition for up to
 * 5 s, and Sent picks the last logged report with a hex prefix.
 */
using System.Drawing;
using SimRaceTool.SDK;
using static SimRaceTool.Tests.SimulatedBase;

namespace SimRaceTool.Tests;

/// <summary>
/// Each SDK job through DeviceManager.Instance against the simulated base. A write is followed by a
/// read: the queue keeps their order, so the reply proves the write reached the base, and the values
/// read back come from the base, not from the caller's object (which the test clears first).
/// </summary>
[Collection("SimulatedBase")]
public class SdkDeviceJobsTests
{
    /// <summary>
    /// xUnit creates the class once per test, so every test starts with the base connected.
    /// </summary>
    private readonly DeviceManager manager = Connect();

    /// <summary>The last report the base received that starts with prefix (hex).</summary>
    private static byte[] Sent(string prefix) => Convert.FromHexString(Log.Last(l => l.StartsWith(prefix)));

    private static void Until(Func<bool> condition) => Assert.True(SpinWait.SpinUntil(condition, 5000));

    [Fact]
    public void ReadDeviceStateReportsAccessoriesVersionsAndLamps()
    {
        Await(DeviceProperty.MOTOR_STATE, manager.ReadDeviceState);

        var s = manager.GetMotorState()!;
        Assert.Equal(new Version(1, 5), s.FirmwareVersion);
        Assert.Equal((1, 0x1001, new Version(1, 2)), (s.PedalsConnection, s.PedalsPID, s.PedalsVersion));
        Assert.Equal((1, 1, 0x9003, new Version(1, 0)), (s.ShiftConnection, s.ShiftState, s.ShiftPID, s.ShiftVersion));
        Assert.Equal((1, 0xA701, new Version(1, 1)), (s.HandbrakeConnection, s.HandbrakePID, s.HandbrakeVersion));
        Assert.Equal((1, 0xA109, new Version(1, 3)), (s.WheelConnection, s.WheelPID, s.WheelVersion));
        Assert.Equal((35, new Version(1, 4), 10, 12), (s.Temperature, s.CH582Version, s.RpmLampCount, s.ButtonLampCount));
    }

    [Fact]
    public void WriteMotorDataIsKeptByTheBase()
    {
        Await(DeviceProperty.MOTOR_DATA, manager.ReadMotorData);
        var data = manager.GetMotorData()!;
        Assert.Equal((900, 80, 1), (data.MaxAngle, data.MaxTorque, data.HandFreeProtect));

        data.MaxAngle = 1080;
        data.ForceFeedbackGain = 70;
        data.HandFreeProtect = 0;
        manager.WriteMotorData(data);
        (data.MaxAngle, data.ForceFeedbackGain, data.HandFreeProtect) = (0, 0, 9);
        // The object was just cleared, with HandFreeProtect set to 9, so the values asserted below
        // can only have come from the base's reply.
        Await(DeviceProperty.MOTOR_DATA, manager.ReadMotorData);

        // These are bytes 4 to 6 of the write. 1080 is 0x0438, sent little-endian as 38 04,
        // followed by the gain 70 as 0x46. MaxTorque was not changed and reads back as 80.
        Assert.Equal("380446", Convert.ToHexString(Sent("0141E009"), 4, 3));
        Assert.Equal((1080, 70, 80, 0), (data.MaxAngle, data.ForceFeedbackGain, data.MaxTorque, data.HandFreeProtect));
    }

    [Fact]
    public void WritePedalsDataIsKeptByTheBase()
    {
        Await(DeviceProperty.PEDALS_DATA, manager.ReadPedalsData);
        var data = manager.GetPedalsData()!;
        Assert.Equal((new Point(99, 99), 50), (data.ClutchCurve[3], data.ClutchBitePoint));

        data.BrakeCurve[2] = new Point(30000, 12000);
        (data.ThrottleReverse, data.ClutchReverse, data.PaddlesClutchMode, data.ClutchBitePoint) = (1, 1, 2, 65);
        manager.WritePedalsData(data);
        data.BrakeCurve[2] = default;
        (data.ThrottleReverse, data.ClutchReverse, data.PaddlesClutchMode, data.ClutchBitePoint) = (0, 0, 0, 0);
        Await(DeviceProperty.PEDALS_DATA, manager.ReadPedalsData);

        // Bytes 28 to 31 hold BrakeCurve[2] as little-endian ushorts: 30000 = 0x7530 gives 30 75,
        // and 12000 = 0x2EE0 gives E0 2E.
        Assert.Equal("3075E02E", Convert.ToHexString(Sent("0141E004"), 28, 4));
        Assert.Equal(new Point(30000, 12000), data.BrakeCurve[2]);
        // BrakeReverse was never set and stays 0, while the other flags come back as written.
        Assert.Equal((1, 0, 1, 2, 65), (data.ThrottleReverse, data.BrakeReverse, data.ClutchReverse, data.PaddlesClutchMode, data.ClutchBitePoint));
    }

    [Fact]
    public void LightingIsWrittenAndReadBackPerZoneAndScheme()
    {
        Await(DeviceProperty.RPM_LIGHTING, manager.ReadRpmLighting);
        var rpm = manager.GetRpmLighting()!;
        var buttons = manager.GetButtonLighting()!;
        Assert.Equal((0, 10), (rpm.Type, rpm.Colors.Count));

        // The device state is read before the button lighting, here and again after the writes.
        // The buttons come back with 12 colours, as many as the state's ButtonLampCount.
        Await(DeviceProperty.MOTOR_STATE, manager.ReadDeviceState);
        Await(DeviceProperty.BUTTON_LIGHTING, manager.ReadButtonLighting);
        Assert.Equal((1, 12, 80), (buttons.Type, buttons.Colors.Count, buttons.Brightness));

        var red = Color.FromArgb(255, 0, 0);
        (buttons.Scheme, buttons.Brightness, buttons.Colors[11]) = (2, 40, red);
        rpm.Colors[0] = red;
        manager.WriteButtonLighting(buttons);
        manager.WriteRpmLighting(rpm);
        buttons.Colors.Clear();
        rpm.Colors.Clear();
        Await(DeviceProperty.MOTOR_STATE, manager.ReadDeviceState);
        // The scheme written through WriteButtonLighting shows up in the device state as
        // ButtonLightScheme.
        Assert.Equal(2, manager.GetMotorState()!.ButtonLightScheme);
        Await(DeviceProperty.BUTTON_LIGHTING, manager.ReadButtonLighting);
        Await(DeviceProperty.RPM_LIGHTING, manager.ReadRpmLighting);

        // The last button lighting read ends with the scheme, 02.
        Assert.Equal("0181E0050102", Log.Last(l => l.StartsWith("0181E00501")));
        Assert.Equal((2, 40, 12, red), (buttons.Scheme, buttons.Brightness, buttons.Colors.Count, buttons.Colors[11]));
        // The RPM zone keeps scheme 0, and its unwritten colours, such as white at index 1, come
        // from the base.
        Assert.Equal((0, 10, red, Color.FromArgb(255, 255, 255)), (rpm.Scheme, rpm.Colors.Count, rpm.Colors[0], rpm.Colors[1]));
    }

    [Fact]
    public void WriteRpmThresholdIsKeptByTheBase()
    {
        Await(DeviceProperty.RPM_THRESHOLD, manager.ReadRpmThreshold);
        var data = manager.GetRpmThreshold()!;
        Assert.Equal((10, 90, 0, 95), (data.Count, data.Threshold, data.TelemetryMode, data.PercentList[9]));

        (data.TelemetryMode, data.Threshold, data.PercentList[0]) = (1, 80, 40);
        manager.WriteRpmThreshold(data);
        (data.TelemetryMode, data.Threshold) = (0, 0);
        data.PercentList.Clear();
        Await(DeviceProperty.RPM_THRESHOLD, manager.ReadRpmThreshold);

        // Byte 5 is the count, 0x0A = 10, and byte 7 the first percentage, 40 = 0x28.
        Assert.Equal("0AA128", Convert.ToHexString(Sent("0141E006"), 5, 3));
        // PercentList[1], 55, was cleared along with the list and comes back from the base.
        Assert.Equal((1, 80, 10, 40, 55), (data.TelemetryMode, data.Threshold, data.Count, data.PercentList[0], data.PercentList[1]));
    }

    [Fact]
    public void WriteHandbrakeDataSendsModeThenCurveAndIsKept()
    {
        Await(DeviceProperty.HANDBRAKE_DATA, manager.ReadHandbrakeMode);
        Await(DeviceProperty.HANDBRAKE_DATA, manager.ReadHandbrakeData);
        var data = manager.GetHandbrakeData()!;
        Assert.Equal((0, 50, new Point(65535, 65535)), (data.Mode, data.Threshold, data.Curve[3]));

        // After this clear, Log[0] and Log[1] are the two writes.
        ClearLog();
        (data.Mode, data.Threshold, data.Invert, data.Curve[1]) = (1, 30, 1, new Point(20000, 10000));
        manager.WriteHandbrakeData(data);
        (data.Mode, data.Threshold, data.Invert, data.Curve[1]) = (0, 0, 0, default);
        Await(DeviceProperty.HANDBRAKE_DATA, manager.ReadHandbrakeMode);
        Await(DeviceProperty.HANDBRAKE_DATA, manager.ReadHandbrakeData);

        // The mode write comes first: 0141E00D00, then Mode 01 and Threshold 30 = 0x1E.
        Assert.StartsWith("0141E00D00011E", Log[0]);
        // The curve write follows, with points as little-endian ushort pairs. After four zero
        // bytes, 20000 = 0x4E20 appears as 20 4E.
        Assert.StartsWith("0141E00D0100000000204E", Log[1]);
        Assert.Equal((1, 30, 1), (data.Mode, data.Threshold, data.Invert));
        Assert.Equal((new Point(20000, 10000), new Point(65535, 65535)), (data.Curve[1], data.Curve[3]));
    }

    [Fact]
    public void LiveInputsFollowTheReportsTheBaseStreams()
    {
        var main = new byte[64];
        (main[0], main[1], main[2], main[17], main[18], main[20], main[28], main[29]) = (1, 0x21, 0x11, 3, 0x02, 0x80, 0x02, 0x02);
        // The main report is 01 21 11, with the D-pad (3) at byte 17, button bits at 18, 20, 28
        // and 29, and the paddles as ushorts at 9 (40000) and 11 (1234).
        BitConverter.GetBytes((ushort)40000).CopyTo(main, 9);
        BitConverter.GetBytes((ushort)1234).CopyTo(main, 11);
        var joystick = new byte[64];
        joystick[0] = 1;
        // The joystick report carries a signed angle at 1 (-900) and unsigned handbrake, throttle,
        // brake and clutch at 3, 5, 11 and 13.
        BitConverter.GetBytes((short)-900).CopyTo(joystick, 1);
        BitConverter.GetBytes((ushort)1000).CopyTo(joystick, 3);
        BitConverter.GetBytes((ushort)65535).CopyTo(joystick, 5);
        BitConverter.GetBytes((ushort)30000).CopyTo(joystick, 11);
        BitConverter.GetBytes((ushort)500).CopyTo(joystick, 13);
        var gamepad = new byte[64];
        (gamepad[0], gamepad[18], gamepad[20], gamepad[22], gamepad[24]) = (1, 10, 20, 200, 250);
        // Interfaces 0, 1 and 2 of the base carry the main, joystick and gamepad reports.
        hidsim_set_input(Base, 0, main, 64);
        hidsim_set_input(Base, 1, joystick, 64);
        hidsim_set_input(Base, 2, gamepad, 64);

        manager.StartOriginalInput();
        var input = manager.GetMotorInput()!;
        var pedals = manager.GetPedalsInput()!;
        var stick = manager.GetStickInput()!;
        // each waits on the field its Unpack sets last
        Until(() => input.Buttons.GetValueOrDefault(InputButton.COMMON_8) && pedals.Clutch == 500 && stick.Ry == 250);

        Assert.Equal((40000, 1234, 3), (input.LP, input.RP, input.Dpad));
        // Byte 18 = 0x02 sets B but not A, and byte 20 = 0x80 sets GEAR_R. GEAR_8 stays false
        // although byte 28 is set, because gear 8 is bit 0x01 there.
        Assert.Equal([false, true, true, true, false], new[] { InputButton.A, InputButton.B, InputButton.GEAR_R, InputButton.HANDBRAKE, InputButton.GEAR_8 }.Select(b => input.Buttons[b]));
        Assert.Equal((-900, 1000, 65535, 30000), (pedals.Angle, pedals.Handbrake, pedals.Throttle, pedals.Brake));
        // The gamepad's bytes 18, 20 and 22 give X, Y and Rx; byte 24, Ry, was waited on above.
        Assert.Equal((10, 20, 200), (stick.X, stick.Y, stick.Rx));
    }

    [Fact]
    public void CalibrationCommandsReachTheBase()
    {
        ClearLog();
        manager.CalibrateCenter();
        manager.CalibrateCenterComplete();
        manager.CalibratePaddles();
        manager.CalibratePaddlesComplete();
        manager.CalibratePedals();
        manager.CalibratePedalsComplete();
        manager.CalibrateShift();
        manager.CalibrateShiftComplete();
        Await(DeviceProperty.MOTOR_STATE, manager.ReadDeviceState);

        // Each start/complete call logs its own command, in call order. The final 018102 is the
        // device state request whose reply Await waits for, so all eight calibrations have reached
        // the base by then.
        Assert.Equal(["01FD01", "01FD02", "01FD03", "01FD04", "01FD16", "01FD17", "01520201", "01520281", "018102"], Log);
    }

    [Fact]
    public void WriteGameDataSendsTheTelemetryReport()
    {
        ClearLog();
        manager.WriteGameData(new GameData
        {
            MaxRPM = 8000, EngineRPM = 4000, Speed = 120, Gear = 3, Position = 1, Lap = 2,
            LapTime = 61234f, LastTime = 60000.5f, BestTime = 59000.25f,
        });

        // 8000 = 0x1F40 logs as 40 1F, 4000 as A0 0F and speed 120 as 78 00, then gear, position
        // and lap as single bytes. The three times are little-endian floats at bytes 16, 20 and
        // 24, where 61234f is 0x476F3200. The 64-byte report is checked right after the call, with
        // no wait.
        Assert.Equal("012101401FA00F78000301020000000000326F4780606A4740786647" + new string('0', 72), Log.Single());
    }
}
