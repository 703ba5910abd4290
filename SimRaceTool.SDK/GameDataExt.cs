/*
 * Serializes a GameData into a 64-byte report at fixed offsets in BitConverter byte order; bytes
 * 0–2 and 12–15 are not written here and stay zero.
 */
using System;

namespace SimRaceTool.SDK
{
    /// <summary>
    /// 游戏数据模型类扩展方法 Game Data class extension method
    /// </summary>
    internal static class GameDataExt
    {
        internal static byte[] Pack(this GameData game)
        {
            byte[] data = new byte[64];
            BitConverter.GetBytes(game.MaxRPM).CopyTo(data, 3);
            BitConverter.GetBytes(game.EngineRPM).CopyTo(data, 5);
            BitConverter.GetBytes(game.Speed).CopyTo(data, 7);
            data[9] = game.Gear;
            data[10] = game.Position;
            data[11] = game.Lap;
            BitConverter.GetBytes(game.LapTime).CopyTo(data, 16);
            BitConverter.GetBytes(game.LastTime).CopyTo(data, 20);
            BitConverter.GetBytes(game.BestTime).CopyTo(data, 24);
            return data;
        }
    }
}
