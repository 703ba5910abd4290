/*
 * Loads game plugins from a directory and runs the active one.
 */
using PrileVik.V1.Domain.DTOs;
using PrileVik.V1.Domain.Errors;
using System;

namespace PrileVik.V1.Domain.Interfaces
{
    /// <summary>
    /// Stopped until Start; WaitingConnection until the game sends data; Error comes with an
    /// ErrorCode.
    /// </summary>
    public enum GamePluginStatus
    {
        Stopped = 0,
        WaitingConnection = 1,
        Connected = 2,
        Error = 3,
    }

    public interface IGamePluginManager
    {
        event EventHandler<GamePluginStatus> StatusChanged;
        event EventHandler<IGameData> DataChanged;
        event EventHandler UpdateDevice;
        GamePluginStatus Status { get; }

        ErrorCode Error { get; }

        IGamePlugin Plugin { get; }

        IGamePlugin[] Plugins { get; }
        string[] Names { get; }

        /// <summary>
        /// Names of plugins that failed to load, kept apart from the ones that loaded.
        /// </summary>
        string[] PluginsWithError { get; }

        PluginConfigDTO[] Configs { get; set; }
        void LoadPlugins(string directory);
        IGamePlugin GetPlugin(string name);

        void Start();
        void Stop();
        void Restore();
    }
}
