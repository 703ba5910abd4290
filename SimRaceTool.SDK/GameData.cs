/*
 * Plain settable properties for one race telemetry snapshot: maximum and current engine RPM,
 * speed, gear, position, lap, and current, last and best lap times.
 */
using System.Text.Json;

namespace SimRaceTool.SDK
{
    public class GameData
    {
        public short MaxRPM { get; set; }
        public short EngineRPM { get; set; }
        public short Speed { get; set; }
        public byte Gear { get; set; }
        public byte Position { get; set; }
        public byte Lap { get; set; }
        public float LapTime { get; set; }
        public float LastTime { get; set; }
        public float BestTime { get; set; }
    }
}
