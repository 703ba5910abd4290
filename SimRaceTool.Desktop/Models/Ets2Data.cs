using System.Runtime.InteropServices;

namespace SimRaceTool.Desktop.Models;

/// <summary>
/// The start of the block ets2-telemetry.dll (an outside plug-in the game loads) keeps in
/// Local\SimTelemetryETS2: time, paused and three revision numbers, two flags, then the truck's
/// dynamics and drivetrain. Only the fields Ets2DataReceiver reads are declared.
/// </summary>
[StructLayout(LayoutKind.Explicit)]
internal struct Ets2Data
{
    /// <summary>Metres per second.</summary>
    [FieldOffset(24)] public float speed;
    /// <summary>Negative in reverse, 0 in neutral.</summary>
    [FieldOffset(64)] public int gear;
    [FieldOffset(80)] public float engineRpm;
    [FieldOffset(84)] public float engineRpmMax;
}
