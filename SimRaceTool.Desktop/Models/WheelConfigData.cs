/*
 * Wheel settings with variable-length lighting arrays, converted to and from a hex string. The
 * layout is a command byte, paddle mode, clutch bite point, the two brightness bytes and the RPM
 * lighting mode. Then comes a count and that many RGB triples for the button lights, then a count,
 * that many RGB triples and that many threshold bytes for the RPM lights. With 2 button lights and
 * 3 RPM lights that is 6 + 1 + 6 + 1 + 9 + 3 = 26 bytes.
 */
using System.IO;
using System.Windows.Media;

namespace SimRaceTool.Desktop.Models;

internal class WheelConfigData
{
    /// <summary>
    /// Both brightness values default to 100 and travel as a single byte.
    /// </summary>
    public int ButtonLightingBrightness { get; set; } = 100;
    public Color[] ButtonLightingColors { get; set; } = Array.Empty<Color>();

    public int RpmLightingBrightness { get; set; } = 100;
    public int RpmLightingCount { get; set; }
    public Color[] RpmLightingColors { get; set; } = Array.Empty<Color>();
    public int RpmLightingMode { get; set; }
    public int[] RpmLightingThresholds { get; set; } = Array.Empty<int>();

    public int PaddlesMode { get; set; }

    public int ClutchBitePoint { get; set; }

    public int ButtonLightingCount { get; set; }

    public void Unpack(string value)
    {
        // Each even index starts a hex pair; an odd-length string or a non-hex pair throws here,
        // outside the try.
        using (var ms = new MemoryStream(Enumerable.Range(0, value.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(value.Substring(x, 2), 16)).ToArray()))
        using (var reader = new BinaryReader(ms))
        {
            // Truncated input ends in a swallowed EndOfStreamException. Arrays are allocated
            // before their loops, so unread colors stay default(Color) with every channel zero,
            // and unread thresholds stay 0.
            try
            {
                //set command id to wheel
                reader.ReadByte();

                PaddlesMode = reader.ReadByte();
                ClutchBitePoint = reader.ReadByte();

                ButtonLightingBrightness = reader.ReadByte();
                RpmLightingBrightness = reader.ReadByte();
                RpmLightingMode = reader.ReadByte();

                ButtonLightingCount = reader.ReadByte();
                ButtonLightingColors = new Color[ButtonLightingCount];
                for (int i = 0; i < ButtonLightingCount; i++)
                {
                    var r = reader.ReadByte();
                    var g = reader.ReadByte();
                    var b = reader.ReadByte();
                    // FromRgb sets alpha to 255, so every color that is read is opaque.
                    ButtonLightingColors[i] = Color.FromRgb(r, g, b);
                }

                RpmLightingCount = reader.ReadByte();
                RpmLightingColors = new Color[RpmLightingCount];
                RpmLightingThresholds = new int[RpmLightingCount];
                for (int i = 0; i < RpmLightingCount; i++)
                {
                    var r = reader.ReadByte();
                    var g = reader.ReadByte();
                    var b = reader.ReadByte();
                    RpmLightingColors[i] = Color.FromRgb(r, g, b);
                }

                // Thresholds come after all RPM colors rather than paired with each: with 3
                // lights, 9 color bytes come first, then 3 threshold bytes.
                for (int i = 0; i < RpmLightingCount; i++)
                {
                    RpmLightingThresholds[i] = reader.ReadByte();
                }
            }
            catch { }
        }
    }

    public string Pack()
    {
        using (var ms = new MemoryStream())
        using (var writer = new BinaryWriter(ms))
        {
            try
            {
                //save command id to wheel
                writer.Write((byte)0);

                writer.Write((byte)PaddlesMode);
                writer.Write((byte)ClutchBitePoint);

                writer.Write((byte)ButtonLightingBrightness);
                writer.Write((byte)RpmLightingBrightness);
                writer.Write((byte)RpmLightingMode);

                writer.Write((byte)ButtonLightingCount);
                // The count property, not the array length, drives this loop: missing colors are
                // padded with black and extra ones are left out, so the number of triples always
                // matches the count.
                for (int i = 0; i < ButtonLightingCount; i++)
                {
                    if (i < ButtonLightingColors.Length)
                    {
                        var color = ButtonLightingColors[i];
                        writer.Write(color.R);
                        writer.Write(color.G);
                        writer.Write(color.B);
                    }
                    else
                    {
                        writer.Write((byte)0);
                        writer.Write((byte)0);
                        writer.Write((byte)0);
                    }
                }

                writer.Write((byte)RpmLightingCount);
                for (int i = 0; i < RpmLightingCount; i++)
                {
                    if (i < RpmLightingColors.Length)
                    {
                        var color = RpmLightingColors[i];
                        writer.Write(color.R);
                        writer.Write(color.G);
                        writer.Write(color.B);
                    }
                    else
                    {
                        writer.Write((byte)0);
                        writer.Write((byte)0);
                        writer.Write((byte)0);
                    }
                }

                for (int i = 0; i < RpmLightingCount; i++)
                {
                    if (i < RpmLightingThresholds.Length)
                    {
                        // Thresholds above 255 keep only their low 8 bits.
                        writer.Write((byte)RpmLightingThresholds[i]);
                    }
                    else
                    {
                        writer.Write((byte)0);
                    }
                }
            }
            catch { }

            // Dashes are stripped so that Unpack can parse the result.
            return BitConverter.ToString(ms.ToArray()).Replace("-", "");
        }
    }
}
