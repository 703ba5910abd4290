/*
 * Holds the status of the connected devices: which are present, their firmware versions and
 * product ids, temperature and light counts. Unpack fills it in one pass from a status report that
 * needs at least 38 bytes.
 */
using System;

namespace SimRaceTool.SDK
{
    public class DeviceState
    {
        public bool IsPedalsConnected { get; set; }
        public bool IsWheelConnected { get; set; }
        public bool IsShiftConnected { get; set; }
        public bool IsConsoleConnected { get; set; }
        public bool IsHandbrakeConnected { get; set; }

        public int RpmLightCount { get; set; }
        public int ButtonLightCount { get; set; }
        public int ButtonLightScheme { get; set; }

        public int Temperature { get; set; }

        public int PedalsProductId { get; set; }
        public int ShiftProductId{ get; set; }
        public int WheelProductId{ get; set; }
        public int HandbrakeProductId { get; set; }
        public int ConsoleProductId { get; set; }

        /// <summary>
        /// Each version stays 0.0 until Unpack replaces it.
        /// </summary>
        public Version AppVersion { get; set; } = new Version();
        public Version PedalsVersion { get; set; } = new Version();
        public Version ShiftVersion { get; set; } = new Version();
        public Version HandbrakeVersion { get; set; } = new Version();
        public Version WheelVersion { get; set; } = new Version();
        public Version ConsoleVersion { get; set; } = new Version();
    }

    internal static class DeviceStateExt
    {
        internal static DeviceState Unpack(this DeviceState state, byte[] data){
            // Most presence flags need a byte of exactly 1, but the wheel counts as connected for
            // any non-zero byte. A value of 2, for example, marks only the wheel as present.
            state.IsPedalsConnected = data[5] == 1;
            state.IsShiftConnected = data[11] == 1;
            state.IsHandbrakeConnected = data[17] == 1;
            state.IsConsoleConnected = data[27] == 1;
            state.IsWheelConnected = data[22] > 0;
            // The higher byte index is the major part. For example, byte 3 = 2 and byte 4 = 1
            // gives version 1.2.
            state.AppVersion = new Version(data[4], data[3]);
            state.PedalsVersion = new Version(data[10], data[9]);
            state.ShiftVersion = new Version(data[16], data[15]);
            state.HandbrakeVersion = new Version(data[21], data[20]);
            state.WheelVersion = new Version(data[26], data[25]);
            // Console version is at bytes 30-31, after the console product id at 28-29.
            state.ConsoleVersion = new Version(data[31], data[30]);

            // Each product id is two bytes in the machine's byte order. They sit between each
            // device's flag and its version bytes: pedals 7-8, shift 13-14, handbrake 18-19, wheel
            // 23-24 and console 28-29.
            state.PedalsProductId = BitConverter.ToUInt16(data, 7);
            state.ShiftProductId = BitConverter.ToUInt16(data, 13);
            state.HandbrakeProductId = BitConverter.ToUInt16(data, 18);
            state.WheelProductId = BitConverter.ToUInt16(data, 23);
            state.ConsoleProductId = BitConverter.ToUInt16(data, 28);

            // Temperature is the raw byte, so it ranges from 0 to 255.
            state.Temperature = data[32];

            state.RpmLightCount = data[35];
            state.ButtonLightCount = data[36];
            state.ButtonLightScheme = data[37];
            return state;
        }
    }
}
