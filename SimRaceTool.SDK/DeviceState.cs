/*
 * Holds a snapshot of connected add-on devices: a connection flag, a product id and a version for
 * each one, plus a few raw status counts and the temperature. It is filled from a status report by
 * the DeviceStateExt reader.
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

        public int PedalsState { get; set; }
        public int RpmLightCount { get; set; }
        public int ButtonLightCount { get; set; }
        public int ButtonLightScheme { get; set; }
        public int Temperature { get; set; }

        public int PedalsProductId { get; set; }
        public int ShiftProductId { get; set; }
        public int WheelProductId { get; set; }
        public int HandbrakeProductId { get; set; }
        public int ConsoleProductId { get; set; }

        /// <summary>
        /// Each version starts as 0.0 and is replaced with a new Version object on every Unpack.
        /// </summary>
        public Version AppVersion { get; set; } = new Version();
        public Version PedalsVersion { get; set; } = new Version();
        public Version ShiftVersion { get; set; } = new Version();
        public Version HandbrakeVersion { get; set; } = new Version();
        public Version WheelVersion { get; set; } = new Version();
        public Version ConsoleVersion { get; set; } = new Version();
    }
}
