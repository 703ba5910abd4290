/*
 * Game link that must be started before data is read, fetched or written as structs.
 */
namespace PrileVik.V1.Domain.Interfaces
{
    public interface IGameConnection
    {
        bool Connected { get; }
        void Start();
        void Stop();

        T ReadData<T>() where T : struct;

        T GetData<T>() where T : struct;

        void WriteData<T>(T data) where T : struct;
    }
}
