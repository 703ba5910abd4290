/*
 * Status of the wheel base and its pedals, shifter, handbrake and wheel: connection, state and
 * product id for each, plus temperature, lamp counts and versions. MotorDevice refills it from
 * 0x81 0x02 replies, and ReadButtonLighting sends ButtonLightScheme from it.
 */
using System;

namespace SimRaceTool.SDK
{
    public class MotorState
    {
        public int PedalsState { get; set; }
        public int PedalsConnection { get; set; }
        public int PedalsPID { get; set; }

        public int ShiftConnection { get; set; }
        public int ShiftState { get; set; }
        public int ShiftPID { get; set; }

        public int HandbrakeConnection { get; set; }
        public int HandbrakePID { get; set; }

        public int WheelConnection { get; set; }
        public int WheelPID { get; set; }
        public int Temperature { get; set; }

        public int RpmLampCount { get; set; }
        public int ButtonLampCount { get; set; }

        /// <summary>
        /// new Version() is 0.0, so every version reads 0.0 until a state reply arrives.
        /// </summary>
        public Version FirmwareVersion { get; set; } = new Version();
        public Version PedalsVersion { get; set; } = new Version();
        public Version ShiftVersion { get; set; } = new Version();
        public Version HandbrakeVersion { get; set; } = new Version();
        public Version WheelVersion { get; set; } = new Version();
        public Version CH582Version { get; set; } = new Version();
        public int ButtonLightScheme { get; set; }
    }
}
