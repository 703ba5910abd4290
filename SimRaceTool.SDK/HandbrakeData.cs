/*
 * Handbrake settings; MotorDevice fills them from replies and writes them back as two commands.
 */
using System.Drawing;

namespace SimRaceTool.SDK
{
    public class HandbrakeData
    {
        public int Mode { get; set; }
        public int Threshold { get; set; }
        public int Invert { get; set; }
        public Point[] Curve { get; set; } = new Point[4];
    }
}
