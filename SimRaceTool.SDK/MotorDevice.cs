/*
 * Drives one wheel base over HID through background loops that share one cancellation source: one
 * reads device reports, two read the optional controllers, and one drains a queue of outgoing
 * commands. Replies are dispatched on their leading bytes into shared setting objects, most raw
 * replies are kept so later writes can patch them, and DevicePropertyChanged names what changed.
 * Queued commands and direct writes share one lock. In boot mode only the device reader runs, so
 * only the direct-write firmware methods reach the device, and they wait for a reply through a
 * shared completion source.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using HidApiWarpper;

namespace SimRaceTool.SDK
{
    /// <summary>
    /// One wheel base. Device carries commands, settings and replies; Joystick supplies pedal
    /// input and Gamepad supplies stick input. Either controller may be null, and its reader
    /// then exits at once.
    /// </summary>
    internal class MotorDevice
    {
        private readonly HidDevice Device;
        private readonly HidDevice Joystick;
        private readonly HidDevice Gamepad;

        public int VendorId { get => Device.VendorId; }
        public int ProductId { get => Device.ProductId; }
        public Version Version { get; set; }
        public bool IsBootMode { get; private set; }

        /// <summary>
        /// Raised from the read loops right after the named object has been updated, so a handler
        /// can read it at once.
        /// </summary>
        public event Action<DeviceProperty> DevicePropertyChanged;

        /// <summary>
        /// Release cancels and disposes this source and nothing creates a new one, so a released
        /// device stays stopped.
        /// </summary>
        private readonly CancellationTokenSource CTS = new CancellationTokenSource();

        public MotorInput Input { get; } = new MotorInput();
        public PedalsInput PedalsInput { get; } = new PedalsInput();
        public StickInput StickInput { get; } = new StickInput();
        public MotorState MotorState { get; } = new MotorState();
        public MotorData MotorData { get; } = new MotorData();
        public PedalsData PedalsData { get; set; } = new PedalsData();
        public RpmThreshold RpmThresholds { get; set; } = new RpmThreshold();
        public LightingData ButtonLighting { get; set; } = new LightingData();
        public LightingData RpmLighting { get; set; } = new LightingData();
        public HandbrakeData HandbrakeData { get; set; } = new HandbrakeData();

        /// <summary>
        /// Unbounded, so TryWrite never makes a caller wait; in boot mode the Write loop is not
        /// started and queued commands are never sent.
        /// </summary>
        private readonly Channel<byte[]> Queue = Channel.CreateUnbounded<byte[]>();
        /// <summary>
        /// Makes the queue loop and WriteSync callers take turns, so only one Device.Write runs at
        /// a time.
        /// </summary>
        private readonly object _writeLock = new object();
        /// <summary>
        /// Set only while WriteErase or WriteFirmware waits; ReadDevice completes it on any report
        /// whose byte 0 is 0x01, not only on a matching reply.
        /// </summary>
        private TaskCompletionSource TCS;
        /// <summary>
        /// Last full reply per property, used as the base that Pack patches on write; a property
        /// with no reply yet passes null to Pack. Handbrake and input replies are not stored.
        /// </summary>
        private readonly Dictionary<DeviceProperty, byte[]> RawDataMap = new Dictionary<DeviceProperty, byte[]>();

        public MotorDevice(HidDevice device, HidDevice joystick, HidDevice gamepad, bool isBootMode)
        {
            Device = device;
            Joystick = joystick;
            Gamepad = gamepad;
            IsBootMode = isBootMode;
            // The high byte of ReleaseNumber is the major version and the low byte the minor; for
            // example, 0x0203 gives 2.3.
            Version = new Version(device.ReleaseNumber >> 8, (byte)(device.ReleaseNumber));
            _ = ReadDevice();
            if (!isBootMode)
            {
                _ = ReadJoystick();
                _ = ReadGamepad();
                _ = Write();
            }
        }

        /// <summary>
        /// A read already in progress is not interrupted; its loop ends when the read returns and
        /// the loop checks the source again.
        /// </summary>
        public void Release()
        {
            CTS.Cancel();
            CTS.Dispose();
        }

        /// <summary>
        /// Each pass reads into a fresh 64-byte buffer, so an array kept in RawDataMap is never
        /// changed by a later read. The return value of ReadTimeout is ignored; only byte 0 decides
        /// whether the buffer is handled.
        /// </summary>
        private async Task ReadDevice()
        {
            while (!CTS.IsCancellationRequested)
            {
                byte[] buf = await Task.Run(() =>
                {
                    byte[] data = new byte[64];
                    _ = Device.ReadTimeout(data, 5000);
                    return data;
                }, CTS.Token);

                if (buf[0] == 0x01)
                {
                    // This runs before and regardless of the dispatch below.
                    TCS?.TrySetResult();

                    // Byte 1 picks the family: 0x21 with byte 2 0x11 is live wheel input, and 0x81
                    // is a read reply whose byte 2 is 0x02 for state or 0xE0 for a setting named
                    // by byte 3.
                    switch (buf[1])
                    {
                        case 0x21:
                            if (buf[2] == 0x11)
                            {
                                Input.Unpack(buf);
                                DevicePropertyChanged?.Invoke(DeviceProperty.MOTOR_INPUT);
                            }
                            break;
                        case 0x81:
                            switch (buf[2])
                            {
                                case 0x02:
                                    MotorState.Unpack(buf);
                                    DevicePropertyChanged?.Invoke(DeviceProperty.MOTOR_STATE);
                                    break;
                                case 0xE0:
                                    switch (buf[3])
                                    {
                                        case 0x04:
                                            PedalsData.Unpack(buf);
                                            RawDataMap[DeviceProperty.PEDALS_DATA] = buf;
                                            DevicePropertyChanged?.Invoke(DeviceProperty.PEDALS_DATA);
                                            break;
                                        case 0x05:
                                            // Byte 4 picks the lamp group, 0x00 for RPM and 0x01
                                            // for buttons; other values are ignored.
                                            if (buf[4] == 0x00)
                                            {
                                                RawDataMap[DeviceProperty.RPM_LIGHTING] = buf;
                                                RpmLighting.Unpack(buf);
                                                DevicePropertyChanged?.Invoke(DeviceProperty.RPM_LIGHTING);
                                            }
                                            if (buf[4] == 0x01)
                                            {
                                                RawDataMap[DeviceProperty.BUTTON_LIGHTING] = buf;
                                                ButtonLighting.Unpack(buf);
                                                DevicePropertyChanged?.Invoke(DeviceProperty.BUTTON_LIGHTING);
                                            }
                                            break;
                                        case 0x06:
                                            RawDataMap[DeviceProperty.RPM_THRESHOLD] = buf;
                                            RpmThresholds.Unpack(buf);
                                            DevicePropertyChanged?.Invoke(DeviceProperty.RPM_THRESHOLD);
                                            break;
                                        case 0x09:
                                            RawDataMap[DeviceProperty.MOTOR_DATA] = buf;
                                            MotorData.Unpack(buf);
                                            DevicePropertyChanged?.Invoke(DeviceProperty.MOTOR_DATA);
                                            break;
                                        case 0x0D:
                                            // Not kept in RawDataMap; WriteHandbrakeData builds
                                            // its packets from the object alone.
                                            HandbrakeData.Unpack(buf);
                                            DevicePropertyChanged?.Invoke(DeviceProperty.HANDBRAKE_DATA);
                                            break;
                                    }
                                    break;
                            }
                            break;
                    }
                }
            }
        }
        private async Task ReadJoystick()
        {
            while (!CTS.IsCancellationRequested && Joystick != null)
            {
                byte[] buf = await Task.Run(() =>
                {
                    byte[] data = new byte[64];
                    _ = Joystick.ReadTimeout(data, 5000);
                    return data;
                }, CTS.Token);

                if (buf[0] == 0x01)
                {
                    PedalsInput.Unpack(buf);
                    DevicePropertyChanged?.Invoke(DeviceProperty.PEDALS_INPUT);
                }
            }
        }
        private async Task ReadGamepad()
        {
            while (!CTS.IsCancellationRequested && Gamepad != null)
            {
                byte[] buf = await Task.Run(() =>
                {
                    byte[] data = new byte[64];
                    _ = Gamepad.ReadTimeout(data, 5000);
                    return data;
                }, CTS.Token);

                if (buf[0] == 0x01)
                {
                    StickInput.Unpack(buf);
                    DevicePropertyChanged?.Invoke(DeviceProperty.STICK_INPUT);
                }
            }
        }

        /// <summary>
        /// ReadAllAsync throws when the source is cancelled, and the outer catch ends the loop.
        /// </summary>
        private async Task Write()
        {
            try
            {
                await foreach (byte[] buf in Queue.Reader.ReadAllAsync(CTS.Token))
                {
                    lock (_writeLock)
                    {
                        try
                        {
                            _ = Device.Write(buf);
                        }
                        catch (Exception)
                        {
                            // Only this command is lost; the loop goes on with the next one.
                        }
                    }
                    // Taken outside the lock, so WriteSync callers can write between queued
                    // commands.
                    await Task.Delay(1, CTS.Token);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Only queues the command and returns at once; the array itself is queued, so the caller
        /// must not change it afterward.
        /// </summary>
        private void WriteAsync(byte[] cmd)
        {
            _ = Queue.Writer.TryWrite(cmd);
        }
        /// <summary>
        /// Writes on the caller's thread; an exception from Device.Write is swallowed, so the
        /// caller gets no sign of failure.
        /// </summary>
        public void WriteSync(byte[] cmd)
        {
            lock (_writeLock)
            {
                try
                {
                    _ = Device.Write(cmd);
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Each Read method only queues a 0x81 request; the answer comes later through ReadDevice
        /// and DevicePropertyChanged.
        /// </summary>
        public void ReadDeviceState()
        {
            WriteAsync([0x01, 0x81, 0x02]);
        }
        public void ReadPedalsData()
        {
            WriteAsync([0x01, 0x81, 0xE0, 0x04]);
        }
        /// <summary>
        /// Sends the current ButtonLightScheme, which is 0 until a state reply has arrived.
        /// </summary>
        public void ReadButtonLighting()
        {
            WriteAsync([0x01, 0x81, 0xE0, 0x05, 0x01, (byte)MotorState.ButtonLightScheme]);
        }
        public void ReadRpmLighting()
        {
            WriteAsync([0x01, 0x81, 0xE0, 0x05, 0x00, 0x00]);
        }
        public void ReadRpmThreshold()
        {
            WriteAsync([0x01, 0x81, 0xE0, 0x06]);
        }
        public void ReadMotorData()
        {
            WriteAsync([0x01, 0x81, 0xE0, 0x09]);
        }
        /// <summary>
        /// Byte 4 is 0x00 here and 0x01 in ReadHandbrakeData; ReadDevice handles both replies on
        /// byte 3 alone.
        /// </summary>
        public void ReadHandbrakeMode()
        {
            WriteAsync([0x01, 0x81, 0xE0, 0x0D, 0x00]);
        }
        public void ReadHandbrakeData()
        {
            WriteAsync([0x01, 0x81, 0xE0, 0x0D, 0x01]);
        }

        /// <summary>
        /// Writes reuse the read layout with byte 1 set to 0x41 instead of 0x81. Pack fills the
        /// payload over the stored reply, then bytes 0–2 are forced, replacing whatever Pack left
        /// there; byte 3 stays as Pack returns it.
        /// </summary>
        public void WriteMotorData(MotorData data)
        {
            _ = RawDataMap.TryGetValue(DeviceProperty.MOTOR_DATA, out byte[] dataSource);
            byte[] rawData = data.Pack(dataSource);
            rawData[0] = 0x01;
            rawData[1] = 0x41;
            rawData[2] = 0xE0;
            WriteAsync(rawData);
        }
        public void WritePedalsData(PedalsData data)
        {
            _ = RawDataMap.TryGetValue(DeviceProperty.PEDALS_DATA, out byte[] dataSource);
            byte[] rawData = data.Pack(dataSource);
            rawData[0] = 0x01;
            rawData[1] = 0x41;
            rawData[2] = 0xE0;
            WriteAsync(rawData);
        }
        public void WriteButtonLighting(LightingData data)
        {
            _ = RawDataMap.TryGetValue(DeviceProperty.BUTTON_LIGHTING, out byte[] dataSource);
            byte[] rawData = data.Pack(dataSource);
            rawData[0] = 0x01;
            rawData[1] = 0x41;
            rawData[2] = 0xE0;
            WriteAsync(rawData);
        }
        public void WriteRpmLighting(LightingData data)
        {
            _ = RawDataMap.TryGetValue(DeviceProperty.RPM_LIGHTING, out byte[] dataSource);
            byte[] rawData = data.Pack(dataSource);
            rawData[0] = 0x01;
            rawData[1] = 0x41;
            rawData[2] = 0xE0;
            WriteAsync(rawData);
        }
        public void WriteRpmThreshold(RpmThreshold data)
        {
            _ = RawDataMap.TryGetValue(DeviceProperty.RPM_THRESHOLD, out byte[] dataSource);
            byte[] rawData = data.Pack(dataSource);
            rawData[0] = 0x01;
            rawData[1] = 0x41;
            rawData[2] = 0xE0;
            WriteAsync(rawData);
        }
        /// <summary>
        /// Queues Pack(0) and then Pack(1), so they go out in that order. Unlike the other writes,
        /// byte 3 is also forced to 0x0D.
        /// </summary>
        public void WriteHandbrakeData(HandbrakeData data)
        {
            byte[] rawData = data.Pack(0);
            rawData[0] = 0x01;
            rawData[1] = 0x41;
            rawData[2] = 0xE0;
            rawData[3] = 0x0D;
            WriteAsync(rawData);
            rawData = data.Pack(1);
            rawData[0] = 0x01;
            rawData[1] = 0x41;
            rawData[2] = 0xE0;
            rawData[3] = 0x0D;
            WriteAsync(rawData);
        }

        /// <summary>
        /// Builds a 64-byte report with header 0x01 0x21 0x01 and fields at fixed offsets in
        /// machine byte order. The offsets leave two bytes each for MaxRPM, EngineRPM and Speed at
        /// 3, 5 and 7, and one byte each for gear, position and lap at 9–11. Bytes 12–15 stay zero,
        /// and the times take four bytes each at 16, 20 and 24. WriteSync sends it at once, ahead
        /// of queued commands.
        /// </summary>
        public void WriteGameData(GameData data)
        {
            byte[] buffer = new byte[64];

            buffer[0] = 0x01;
            buffer[1] = 0x21;
            buffer[2] = 0x01;

            BitConverter.GetBytes(data.MaxRPM).CopyTo(buffer, 3);
            BitConverter.GetBytes(data.EngineRPM).CopyTo(buffer, 5);
            BitConverter.GetBytes(data.Speed).CopyTo(buffer, 7);
            buffer[9] = data.Gear;
            buffer[10] = data.Position;
            buffer[11] = data.Lap;
            BitConverter.GetBytes(data.LapTime).CopyTo(buffer, 16);
            BitConverter.GetBytes(data.LastTime).CopyTo(buffer, 20);
            BitConverter.GetBytes(data.BestTime).CopyTo(buffer, 24);

            WriteSync(buffer);
        }

        /// <summary>
        /// Calibration comes in start/complete pairs under 0xFD: center 0x01/0x02, paddles
        /// 0x03/0x04 and pedals 0x16/0x17. The shifter pair uses 0x52 0x02 with 0x01 and 0x81. All
        /// are queued, so nothing is sent in boot mode.
        /// </summary>
        public void CalibrateCenter()
        {
            WriteAsync([0x01, 0xFD, 0x01]);
        }
        public void CalibrateCenterComplete()
        {
            WriteAsync([0x01, 0xFD, 0x02]);
        }
        public void CalibratePaddles()
        {
            WriteAsync([0x01, 0xFD, 0x03]);
        }
        public void CalibratePaddlesComplete()
        {
            WriteAsync([0x01, 0xFD, 0x04]);
        }
        public void CalibratePedals()
        {
            WriteAsync([0x01, 0xFD, 0x16]);
        }
        public void CalibratePedalsComplete()
        {
            WriteAsync([0x01, 0xFD, 0x17]);
        }
        public void CalibrateShift()
        {
            WriteAsync([0x01, 0x52, 0x02, 0x01]);
        }
        public void CalibrateShiftComplete()
        {
            WriteAsync([0x01, 0x52, 0x02, 0x81]);
        }
        public void StartOriginalInput()
        {
            WriteAsync([0x01, 0xFD, 0x0B]);
        }

        /// <summary>
        /// Queued like the others, so it reaches the device only when the device is not already in
        /// boot mode.
        /// </summary>
        public void SwitchBootMode()
        {
            WriteAsync([0x01, 0xFE, 0x01]);
        }

        /// <summary>
        /// Waits up to 5000 ms for any 0x01 report and then clears TCS. A timeout is not reported,
        /// so the caller cannot tell it from a reply. Only one erase or firmware write may run at a
        /// time, since both use the single TCS field.
        /// </summary>
        public async Task WriteErase(byte cmd)
        {
            TCS = new TaskCompletionSource();
            WriteSync([0x01, cmd, 0x00]);
            _ = await Task.WhenAny(Task.Delay(5000), TCS.Task);
            _ = TCS.TrySetCanceled();
            TCS = null;
        }

        /// <summary>
        /// Builds a 63-byte packet with 0x01, cmd and 0x38, then the block index at 3 and the
        /// payload from 5, which leaves room for 58 payload bytes; a longer payload makes
        /// Array.Copy throw. Only the low 16 bits of the index are sent, so 70000 goes out as 4464.
        /// Waits up to 500 ms for a reply.
        /// </summary>
        public async Task WriteFirmware(byte cmd, int index, byte[] payload)
        {
            TCS = new TaskCompletionSource();
            byte[] buffer = new byte[63];
            buffer[0] = 0x01;
            buffer[1] = cmd;
            buffer[2] = 0x38;
            BitConverter.GetBytes((short)index).CopyTo(buffer, 3);
            Array.Copy(payload, 0, buffer, 5, payload.Length);
            WriteSync(buffer);
            _ = await Task.WhenAny(Task.Delay(500), TCS.Task);
            _ = TCS.TrySetCanceled();
            TCS = null;
        }

        /// <summary>
        /// Sends the same bytes as WriteErase but does not wait for a reply.
        /// </summary>
        public void WriteFirmwareComplete(byte cmd)
        {
            WriteSync([0x01, cmd, 0x00]);
        }
    }
}
