namespace PrileVik.V1.Domain.DTOs
{
    /// <summary>
    /// Bit flags: Disabled=1, TopAdjustType=2, Interpolation=4.
    /// </summary>
    [System.Flags]
    public enum AxisCurveConfigFlags
    {
        // Respectively 1 2 4 8 16 32 64 128 ...
        Disabled = 1 << 0,
        /// <summary>
        /// When set, the top adjust is treated as MaxLimit. Otherwise it is DeadZone.
        /// </summary>
        TopAdjustType = 1 << 1,
        Interpolation = 1 << 2,
    }

    public enum AxisTopAdjustType
    {
        DeadZone = 0,
        MaxLimit, // Used to define as limit of the maximum output of the pedal
    }

    /// <summary>
    /// Explicit values, where 0 means not set.
    /// </summary>
    public enum EffectProcessType
    {
        Unknown = 0,
        Pulse = 1,
        Proportional = 2,
        Curve = 3,
        Filter = 4
    }

    public enum EffectPulseEventType
    {
        Minimum = 0,
        Maximum = 1,
        Variable = 2
    }
}
