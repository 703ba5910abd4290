/*
 * Pedal settings: reverse flags, clutch mode, bite point and a four-point curve per pedal. They
 * are filled from 0x04 replies and written back by WritePedalsData.
 */
using System.Drawing;

namespace SimRaceTool.SDK
{
    public class PedalsData
    {
        public int ThrottleReverse { get; set; }
        public int BrakeReverse { get; set; }
        public int ClutchReverse { get; set; }
        public int PaddlesClutchMode { get; set; }
        public int ClutchBitePoint { get; set; }
        public Point[] ThrottleCurve { get; set; } = new Point[4];
        public Point[] BrakeCurve { get; set; } = new Point[4];
        public Point[] ClutchCurve { get; set; } = new Point[4];
    }
}
