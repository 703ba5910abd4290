/*
 * Connection states and the contract shared by connection classes, including the handshake
 * callback checked after a port opens.
 */
namespace PrileVik.Modules.Comm
{
    public enum ConnectionStatus
    {
        Stopped,
        Connecting,
        Connected,
        Stopping
    }
    /// <summary>
    /// Returns true when the newly opened link reaches the expected device.
    /// </summary>
    public delegate bool ConnectionRequest();

    public interface IConnection
    {
        ConnectionStatus Status { get; }
        event System.EventHandler<ConnectionStatus> StatusChanged;
        void Start();
        void Stop();
        ConnectionRequest ConnectRequest { get; set; }
        TResponse SendRequest<TResponse, TRequest>(TRequest request);
    }
}
