using System;

namespace SimRaceTool.SDK
{
    /// <summary>
    /// 游戏数据模型类 Game Data
    /// </summary>
    public class GameData
    {
        /// <summary>
        /// 引擎最大转速 RPM | 8000 | -32768~32767 | Max rotational speed RPM
        /// </summary>
        public short MaxRPM { get; set; }

        /// <summary>
        /// 引擎当前转速 RPM | 0~8000 | -32768~32767 | Current rotational speed RPM
        /// </summary>
        public short EngineRPM { get; set; }

        /// <summary>
        /// 车速 Km | 0~600 | 0~65535 | Speed Km
        /// </summary>
        public short Speed { get; set; }

        /// <summary>
        /// 当前档位 Gear | 0:N 1:1 2:2 | 0~255 | 0:neutral 1:Gear1 2:Gear2
        /// </summary>
        public byte Gear { get; set; }

        /// <summary>
        /// 当前排位 Current ranking | 1~99 | 0~255 | 1~99
        /// </summary>
        public byte Position { get; set; }

        /// <summary>
        /// 当前圈数 Current circle number | 1~255 | 0~255 | 1~255
        /// </summary>
        public byte Lap { get; set; }

        /// <summary>
        /// 当前单圈时间 Current single lap time | 00:00:00~59:99:99 | 0~6000000 | 0~60:00:00
        /// </summary>
        public int LapTime { get; set; }

        /// <summary>
        /// 上一圈时间 One lap time | 00:00:00~59:99:99 | 0~6000000 | 0~60:00:00
        /// </summary>
        public int LastTime { get; set; }

        /// <summary>
        /// 最佳圈时间 Best lap time | 00:00:00~59:99:99 | 0~6000000 | 0~60:00:00
        /// </summary>
        public int BestTime { get; set; }
    }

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
