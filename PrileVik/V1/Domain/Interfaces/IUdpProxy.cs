/*
 * Declares a contract with settable enabled flag, address and port, start/stop calls, and sending
 * IGameData.
 */
namespace PrileVik.V1.Domain.Interfaces
{
    public interface IUdpProxy
    {
        bool Enabled { get; set; }
        string Address { get; set; }
        int Port { get; set; }

        void Start();
        void Stop();
        
        void Send(IGameData data);
    }
}
