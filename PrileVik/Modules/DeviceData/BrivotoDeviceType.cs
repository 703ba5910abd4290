/*
 * Device and hardware kinds as 16-bit values; DeviceSteeringWheel accepts only SteeringWheel,
 * which is 1.
 */
namespace PrileVik.Modules.DeviceData
{
    public enum BrivotoDeviceType : ushort
    {
        Unknown = 0,
        SteeringWheel,
        Pedal
    }

    public enum BrivotoHardwareType : ushort
    {
        Unknown = 0,
        ArduinoMicro, // 1
        STM32 // 2
    }
}
