/*
 * Two shaker types; ChA is 0 and default, ChB is 1.
 */
namespace PrileVik.V1.Infra
{
    public enum ShakerType
    {
        ChA,
        ChB
    }
}
