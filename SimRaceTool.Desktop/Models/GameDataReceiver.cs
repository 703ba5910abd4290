/*
 * Base for telemetry receivers, which fill the one shared Data object and pass it to DataReceived.
 */
using SimRaceTool.SDK;

namespace SimRaceTool.Desktop.Models;

internal abstract class GameDataReceiver
{
    protected readonly GameData Data = new GameData();
    protected bool running = false;
    public Action<GameData>? DataReceived = null;

    public abstract void Start();
    public abstract void Stop();
}
