/*
 * Four shaker channels; Frequency 0, Gain 1, ChA 2, ChB 3.
 */
namespace PrileVik.V1.Infra
{
    public enum ShakerChannel
    {
        Frequency,
        Gain,
        ChA,
        ChB
    }
}
