/*
 * Three UDP connection kinds with implicit values Server 0, Local 1, Remote 2.
 */
namespace PrileVik.V1.Infra
{
    public enum GameConnectionUdpType
    {
        Server,
        Local,
        Remote
    }
}
