/*
 * Lamp settings used for both RPM and button lamps; MotorDevice keeps one instance of each and
 * refills it from replies.
 */
using System.Collections.Generic;
using System.Drawing;

namespace SimRaceTool.SDK
{
    public class LightingData
    {
        public int Type { get; set; }
        public int Scheme { get; set; }
        public int PacketNum { get; set; }
        public int Count { get; set; }
        public List<Color> Colors { get; set; } = new List<Color>();
        public int Brightness { get; set; }
    }
}
