/*
 * Request kinds; GetDeviceInfo, which is 1, drives the steering wheel handshake.
 */
namespace PrileVik.Modules.DeviceData
{
    public enum BrivotoRequestType : ushort
    {
        Unknown = 0,
        GetDeviceInfo
    }
}
