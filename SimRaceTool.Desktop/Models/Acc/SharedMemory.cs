using System.Runtime.InteropServices;

namespace SimRaceTool.Desktop.Models.Acc;

// The pages Assetto Corsa and Assetto Corsa Competizione publish in shared memory (Local\acpmf_*,
// packed to 4 bytes, strings as UTF-16). Both games share these offsets; only the fields
// CorsaDataReceiver reads are declared.

internal enum AC_STATUS
{
    AC_OFF = 0,
    AC_REPLAY = 1,
    AC_LIVE = 2,
    AC_PAUSE = 3,
}

/// <summary>Local\acpmf_static: set once per session.</summary>
[StructLayout(LayoutKind.Explicit)]
internal struct StaticInfo
{
    // After two 15-character versions, two ints, five 33-character names and the sector count,
    // maximum torque and power.
    [FieldOffset(412)] public int MaxRpm;
}

/// <summary>Local\acpmf_physics: updated every physics step.</summary>
[StructLayout(LayoutKind.Explicit)]
internal struct Physics
{
    /// <summary>0 = reverse, 1 = neutral, 2 = first gear.</summary>
    [FieldOffset(16)] public int Gear;
    [FieldOffset(20)] public int Rpms;
    [FieldOffset(28)] public float SpeedKmh;
}

/// <summary>Local\acpmf_graphics: the session and timing page.</summary>
[StructLayout(LayoutKind.Explicit)]
internal struct Graphics
{
    [FieldOffset(4)] public AC_STATUS Status;
    // After four 15-character time strings.
    [FieldOffset(132)] public int CompletedLaps;
    [FieldOffset(136)] public int Position;
    /// <summary>Milliseconds.</summary>
    [FieldOffset(140)] public int iCurrentTime;
    [FieldOffset(144)] public int iLastTime;
}
