using PrileVik.V1.Domain.DTOs;

namespace PrileVik.V1.Domain.Interfaces
{
    /// <summary>
    /// Reports which game values a plugin actually provides.
    /// </summary>
    public interface IGameFeatures
    {
        bool Roll { get; }
        bool Pitch { get; }
        bool Heave { get; }
        bool Yaw { get; }
        bool Sway { get; }
        bool Surge { get; }
        bool Gear { get; }
        bool AbsStatus { get; }
        bool RoadRumble { get; }
        bool Rpm { get; }
        bool RpmMax { get; }
        bool TractionControlStatus { get; }
        bool SuspensionVelocity { get; }
        bool SuspensionPosition { get; }
        bool Brake { get; }
        bool RaceInProgress { get; }
        /// <summary>
        /// Looks up the same availability by EffectVariableType; there is no separate flag here for
        /// RoadImpacts or for ReceivingData.
        /// </summary>
        bool IsAvailable(EffectVariableType variableType);
    }
}
