/*
 * Three axes with implicit values X 0, Y 1, Z 2.
 */
namespace PrileVik.V1.Infra
{
    public enum DeviceAxis
    {
        X,
        Y,
        Z
    }
}
