namespace SimRaceTool.SDK
{
    /// <summary>
    /// Each axis starts at 128, the midpoint of 0–255, until the first Gamepad report arrives.
    /// </summary>
    public class StickInput
    {
        public int X { get; set; } = 128;
        public int Y { get; set; } = 128;
        public int Rx { get; set; } = 128;
        public int Ry { get; set; } = 128;
    }
}
