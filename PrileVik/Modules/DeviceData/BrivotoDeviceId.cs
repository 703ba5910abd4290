/*
 * Device model ids as 16-bit values; Srgt is 0x3000 and FormulaPro is 0x3008.
 */
namespace PrileVik.Modules.DeviceData
{
    public enum BrivotoDeviceId : ushort
    {
        Unknown = 0,
        Srgt = 0x3000,
        Formula,
        Sprint,
        Hub,
        Gt,
        Stock,
        Limited,
        Fgt,
        FormulaPro
    };
}
