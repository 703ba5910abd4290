namespace SimRaceTool.SDK
{
    /// <summary>
    /// Filled from Joystick reports rather than the main device. Values stay at 0 until the first
    /// report.
    /// </summary>
    public class PedalsInput
    {
        public int Angle { get; set; }
        public int Throttle { get; set; }
        public int Brake { get; set; }
        public int Clutch { get; set; }
        public int Handbrake { get; set; }
        public int HandbrakeButton { get; set; }
    }
}
