/*
 * States that a byte-by-byte frame decoder moves through.
 */
namespace PrileVik.Modules.Decoder
{
    public enum BrivotoDecoderState
    {
        WaitStart,
        WaitSize,
        Reading
    }
}
