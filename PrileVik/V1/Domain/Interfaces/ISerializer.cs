/*
 * Deserialize-only counterpart of the byte serializer.
 */
namespace PrileVik.V1.Domain.Interfaces
{
    public interface ISerializer
    {
        T Deserialize<T>(byte[] data);
    }
}
