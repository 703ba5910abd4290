/*
 * Converts objects to bytes and back for the serial request path.
 */
namespace PrileVik.Modules.Serializer
{
    public interface ISerializer
    {
        byte[] Serialize<T>(T obj);
        T Deserialize<T>(byte[] data);
    }
}
