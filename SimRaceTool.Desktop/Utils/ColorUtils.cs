/*
 * Converts colors between RGB bytes and HSV. In both directions hue is in degrees from 0 up to
 * 360, and saturation and value run from 0 to 1. A tuple from RGBToHSV can therefore be passed
 * straight back into HSVToRGB, which is how the view models let a user edit a lamp color as HSV
 * and store it as RGB.
 */
using System;
using System.Linq;

namespace SimRaceTool.Desktop.Utils
{
    internal static class ColorUtils
    {
        public static System.Windows.Media.Color HSVToRGB(double h, double s, double v)
        {
            // c is the chroma, region is the 60-degree sextant the hue falls in, and x is the
            // middle channel. For example, h=120, s=1, v=1 gives c=1, region=2 and x=0, so the
            // 2..3 branch yields pure green (0,255,0).
            var c = v * s;
            var region = h / 60;
            var x = c * (1 - Math.Abs(region % 2 - 1));
            double r2 = 0, g2 = 0, b2 = 0;
            if (0 <= region && region < 1)
            {
                r2 = c;
                g2 = x;
                b2 = 0;
            }
            else if (1 <= region && region < 2)
            {
                r2 = x;
                g2 = c;
                b2 = 0;
            }
            else if (2 <= region && region < 3)
            {
                r2 = 0;
                g2 = c;
                b2 = x;
            }
            else if (3 <= region && region < 4)
            {
                r2 = 0;
                g2 = x;
                b2 = c;
            }
            else if (4 <= region && region < 5)
            {
                r2 = x;
                g2 = 0;
                b2 = c;
            }
            else if (5 <= region && region < 6)
            {
                r2 = c;
                g2 = 0;
                b2 = x;
            }
            // m raises every channel to the value level. A hue outside [0, 360) matches no branch
            // and gives the gray v−c. The byte casts truncate, so a channel of 0.5 becomes 127.
            var m = v - c;
            return System.Windows.Media.Color.FromRgb((byte)((r2 + m) * 255), (byte)((g2 + m) * 255), (byte)((b2 + m) * 255));
        }

        public static (double H, double S, double V) RGBToHSV(System.Windows.Media.Color color)
        {
            return RGBToHSV(color.R, color.G, color.B);
        }

        public static (double H, double S, double V) RGBToHSV(byte r, byte g, byte b)
        {
            double R = r / 255.0;
            double G = g / 255.0;
            double B = b / 255.0;

            double max = Math.Max(R, Math.Max(G, B));
            double min = Math.Min(R, Math.Min(G, B));
            double delta = max - min;

            double h = 0;
            // Black (max 0) gets saturation 0, which avoids dividing by zero.
            double s = max == 0 ? 0 : delta / max;
            double v = max;

            if (delta != 0)
            {
                // Hue is taken from whichever channel is largest, and for gray (delta 0) it stays
                // 0. C#'s % keeps the sign, so (255,0,128) gives about −30, and the wrap below
                // turns that into about 330.
                if (max == R)
                    h = 60 * (((G - B) / delta) % 6);
                else if (max == G)
                    h = 60 * (((B - R) / delta) + 2);
                else if (max == B)
                    h = 60 * (((R - G) / delta) + 4);
            }

            if (h < 0)
                h += 360;

            return (h, s, v);
        }
    }
}
