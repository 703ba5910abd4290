/*
 * Decodes a status report into a DeviceState, reading fixed offsets from byte 3 to byte 37. It
 * writes every property and returns the same object it was given.
 */
using System;

namespace SimRaceTool.SDK
{
    internal static class DeviceStateExt
    {
        internal static DeviceState Unpack(this DeviceState state, byte[] data)
        {
            // Pedals, shift, handbrake and console count as connected only when their byte is
            // exactly 1, while the wheel counts as connected for any nonzero value.
            state.IsPedalsConnected = data[5] == 1;
            state.IsShiftConnected = data[11] == 1;
            state.IsHandbrakeConnected = data[17] == 1;
            state.IsConsoleConnected = data[27] == 1;
            state.IsWheelConnected = data[22] > 0;

            // PedalsState comes from byte 5, the same byte as the pedals flag, so it is 1 whenever
            // IsPedalsConnected is true.
            state.PedalsState = data[5];
            // Major is the higher byte and minor the lower. For example, bytes 3 = 0 and 4 = 1
            // give 1.0.
            state.AppVersion = new Version(data[4], data[3]);
            state.PedalsVersion = new Version(data[10], data[9]);
            state.ShiftVersion = new Version(data[16], data[15]);
            state.HandbrakeVersion = new Version(data[21], data[20]);
            state.WheelVersion = new Version(data[26], data[25]);
            state.ConsoleVersion = new Version(data[31], data[30]);
            // Product ids are unsigned 16-bit values that sit just after each connection byte.
            state.PedalsProductId = BitConverter.ToUInt16(data, 7);
            state.ShiftProductId = BitConverter.ToUInt16(data, 13);
            state.HandbrakeProductId = BitConverter.ToUInt16(data, 18);
            state.WheelProductId = BitConverter.ToUInt16(data, 23);
            state.ConsoleProductId = BitConverter.ToUInt16(data, 28);
            state.Temperature = data[32];
            state.RpmLightCount = data[35];
            state.ButtonLightCount = data[36];
            state.ButtonLightScheme = data[37];
            return state;
        }
    }
}
