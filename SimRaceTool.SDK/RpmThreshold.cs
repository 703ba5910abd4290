/*
 * RPM lamp settings: telemetry mode, count, a percentage list, and a threshold that starts at 95.
 */
using System.Collections.Generic;

namespace SimRaceTool.SDK
{
    public class RpmThreshold
    {
        public int TelemetryMode { get; set; }
        public int Count { get; set; }
        public List<int> PercentList { get; set; } = new List<int>();
        public int Threshold { get; set; } = 95;
    }
}
