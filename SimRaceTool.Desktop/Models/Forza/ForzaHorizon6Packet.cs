using System.Runtime.InteropServices;

namespace SimRaceTool.Desktop.Models.Forza;

/// <summary>
/// The Forza Horizon "Dash" data-out packet, 324 bytes, little-endian: the sled fields, 12 bytes
/// Horizon adds, then the dash fields (the offsets Forza5DataReceiver reads). Only the fields
/// Forza6DataReceiver reads are declared.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 324)]
internal struct ForzaHorizon6Packet
{
    [FieldOffset(8)] public float EngineMaxRpm;
    [FieldOffset(16)] public float CurrentEngineRpm;
    /// <summary>Metres per second.</summary>
    [FieldOffset(256)] public float Speed;
    /// <summary>Seconds.</summary>
    [FieldOffset(300)] public float LastLap;
    [FieldOffset(304)] public float CurrentLap;
    [FieldOffset(312)] public ushort LapNumber;
    [FieldOffset(314)] public byte RacePosition;
    /// <summary>0 = reverse, then 1 to 10.</summary>
    [FieldOffset(319)] public byte Gear;
}
