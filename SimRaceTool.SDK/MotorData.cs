/*
 * Motor and force-feedback settings held as integers. MotorDevice refills the one instance it owns
 * when a 0x81 0xE0 0x09 reply arrives, and WriteMotorData packs a given instance over the last
 * stored reply before queuing it.
 */
namespace SimRaceTool.SDK
{
    public class MotorData
    {
        public int MaxAngle { get; set; }
        public int ForceFeedbackGain { get; set; }
        public int GameSpringGain { get; set; }
        public int GameDamperGain { get; set; }
        public int GameSineGain { get; set; }
        public int GameConstantGain { get; set; }
        public int MaxTorque { get; set; }
        public int MaxRPM { get; set; }
        public int MachineSpringGain { get; set; }
        public int MachineDamperGain { get; set; }
        public int LoadSense { get; set; }
        public int InertiaGain { get; set; }
        public int ForceFeedbackReverse { get; set; }
        public int LockForceGain { get; set; }
        public int HandFreeProtect { get; set; }
    }
}
