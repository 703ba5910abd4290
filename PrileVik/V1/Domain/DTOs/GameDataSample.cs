/*
 * Fixed binary layout of one game telemetry sample, for exchange through unmanaged memory or
 * shared buffers. Fields sit in declaration order with at most 4-byte alignment. Every array is
 * marshaled inline as exactly four elements, so its size stays constant. EffectVariableType names
 * the values an effect can take from a sample. It has no entries for MaxRpm, ReceivingData or
 * LastDataTime.
 */
using System.Runtime.InteropServices;

namespace PrileVik.V1.Domain.DTOs
{
    /// <summary>
    /// Pack = 4 keeps each double at a 4-byte boundary, so changing the field order or the packing
    /// changes the byte layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct GameDataSample
    {
        public double Roll;

        public double Pitch;

        public double Heave;

        public double Yaw;

        public double Sway;

        public double Surge;

        public int Gear;

        public int AbsStatus;

        /// <summary>
        /// Inline arrays need exactly four elements when marshaled; the four slots follow the order
        /// used by the game plugins.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public int[] RoadRumble;

        public double Rpm;

        public double MaxRpm;

        public int TractionControlStatus;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] SuspensionVelocity;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] SuspensionPosition;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public int[] RoadImpacts;

        /// <summary>
        /// A bool marshals by default as a 4-byte value in this layout.
        /// </summary>
        public bool RaceInProgress;

        public bool ReceivingData;

        public float Brake;

        public System.DateTime LastDataTime;
    }

    public enum EffectVariableType
    {
        Unknown = 0,
        Roll,
        Pitch,
        Heave,
        Yaw,
        Sway,
        Surge,
        Gear,
        Abs,
        Rpm,
        RoadRumble,
        TractionControlStatus,
        SuspensionVelocity,
        SuspensionPosition,
        RoadImpacts,
        Brake,
        RaceInProgress
    }
}
