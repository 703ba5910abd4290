/*
 * Firmware update progress: negative values are failures, -1 is Idle, and 0 to 2 are the normal
 * steps.
 */
namespace PrileVik.Modules.FirmwareUpdate
{
    public enum FirmwareUpdateState
    {
        DeviceNotConnected = -9,
        ServiceNotFound = -8,
        InterfaceInitFail = -7,
        InterfaceNotFound = -6,
        FileNotFound = -5,
        FileParseError = -4,
        EraseError = -3,
        Error = -2,
        Idle = -1,
        Initialized = 0,
        Started = 1,
        Completed = 2,
    }
}
