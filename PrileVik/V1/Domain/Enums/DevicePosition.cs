/*
 * Two overlapping numbering sets: Brake and FrontLeft are both 0.
 */
namespace PrileVik.V1.Domain.Enums
{
    public enum DevicePosition
    {
        Brake = 0,
        Accelerator,
        Seat,
        FrontLeft = 0,
        FrontRight,
        RearLeft,
        RearRight,
    }
}
