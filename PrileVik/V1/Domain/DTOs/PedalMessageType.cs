/*
 * Command codes for pedal messages, numbered in order from Idle, which is 0. Reordering or
 * inserting members changes the numbers already sent to devices.
 */
namespace PrileVik.V1.Domain.DTOs
{
    public enum PedalMessageType
    {
        Idle = 0,
        SetThrottleCalibration,
        SetBrakeCalibration,
        SetClutchCalibration,
        SetThrottleConfig,
        SetBrakeConfig,
        SetClutchConfig,
        GetThrottleConfig,
        GetBrakeConfig,
        GetClutchConfig,
        StartCalibration,
        DisableThrottle,
        DisableBrake,
        DisableClutch,
        SaveEEPROM,
        LoadEEPROM,
        ClearEEPROM,
        GetFirmInfo,

        /// <summary>
        /// Added after GetFirmInfo, which is 17, so GetThrottleCalibration is 18 and
        /// GetHandBrakeCalibration ends at 24.
        /// </summary>
        GetThrottleCalibration,
        GetBrakeCalibration,
        GetClutchCalibration,

        SetHandBrakeCalibration,
        SetHandBrakeConfig,
        GetHandBrakeConfig,
        GetHandBrakeCalibration,

    };
}
