/*
 * Per-pedal status bits and top-adjust modes; flags combine, so 3 means disabled with a max-limit
 * top.
 */
using System;

namespace PrileVik.V1.Domain.DTOs
{
    [Flags]
    public enum PedalMessageStatusFlags
    {
        Disabled = 1 << 0,
        TopAdjustIsMaxLimit = 1 << 1,
        InterpolationEnabled = 1 << 2,
    }

    public enum PedalTopAdjustType
    {
        Deadzone = 0,
        MaxLimit,
    }
}
