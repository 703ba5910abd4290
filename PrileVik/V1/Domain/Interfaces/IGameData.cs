/*
 * Values a game plugin fills from live game data, read by effects.
 */
using System;

namespace PrileVik.V1.Domain.Interfaces
{
    /*
     * Propriedades que devem ser preenchidas apartir dos dados do jogo.
     * */
    public interface IGameData
    {
        double Roll { get; }

        double Pitch { get; }

        double Heave { get; }

        double Yaw { get; }

        double Sway { get; }

        double Surge { get; }

        int Gear { get; }

        int AbsStatus { get; }

        double Rpm { get; }
        double MaxRpm { get; }

        /// <summary>
        /// Array values hold one entry per corner, matching the four-slot arrays in GameDataSample.
        /// </summary>
        int[] RoadRumble { get; }
        int TractionControlStatus { get; }
        float[] SuspensionVelocity { get; }
        float[] SuspensionPosition { get; }
        int[] RoadImpacts { get; }
        bool RaceInProgress { get; }

        /// <summary>
        /// Unlike the rest, these two are writable, so consumers can mark the data stale or record
        /// when it last arrived.
        /// </summary>
        bool ReceivingData { get; set; }

        float Brake { get; }
        DateTime LastDataTime { get; set; }
    }
}
