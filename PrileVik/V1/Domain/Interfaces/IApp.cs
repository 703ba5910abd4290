/*
 * Top-level application contract: Load and Init move it through AppState, and it exposes devices,
 * effects and the game plugin manager. Save and Reset act on its settings.
 */
namespace PrileVik.V1.Domain.Interfaces
{
    public enum AppState
    {
        NotLoaded = 0,
        Loaded = 1,
        Initialized = 2,
        Error = 3
    }

    public interface IApp
    {
        AppState State { get; }
        IDevice[] Devices { get; }
        IEffect[] Effects { get; }
        IDevice[] EffectsDevices { get; }
        IDevice Device { get; }
        IGamePluginManager Gpm { get; }
        void Init();
        void Load();
        void Save();
        void Reset();
        void RemoveDevice(IDevice device);
    }
}
