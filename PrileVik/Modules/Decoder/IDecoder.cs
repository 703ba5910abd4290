/*
 * Framing for serial data: Decode takes one byte and reports a complete packet.
 */
namespace PrileVik.Modules.Decoder
{
    public interface IDecoder
    {
        bool Decode(byte input, out byte[] output);
        byte[] Encode(byte[] data);
    }
}
