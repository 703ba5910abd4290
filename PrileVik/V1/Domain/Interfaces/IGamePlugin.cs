/*
 * Contract for one game plugin: settings, game info, the data it decodes and its features.
 */
using PrileVik.V1.Domain.DTOs;
namespace PrileVik.V1.Domain.Interfaces
{
    public delegate void GameDataChanged(IGameData data);

    public interface IGamePlugin : System.IDisposable
    {
        PluginConfigDTO Config { get; set; }

        /// <summary>
        /// Set-only callback that the plugin invokes with fresh data.
        /// </summary>
        GameDataChanged DataChanged { set; }

        IUdpProxy UdpProxy { get; set; }

        IGameInfo Info { get; }

        IGameData Data { get; }

        IGameFeatures Features { get; }

        IGamePluginPatch Patch { get; }
        void GameStarted();
        void GameStopped();
        void ProcessData();
        PluginConfigDTO GetDefaultConfig();
    }
}
