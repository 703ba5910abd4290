/*
 * Three pedal response curves and three reverse flags, converted to and from a hex string. Unpack
 * and Pack share one layout: a command byte; four points per curve, in clutch, brake, throttle
 * order, each as X then Y unsigned 16-bit little-endian values; then the clutch, brake and
 * throttle reverse flags as single bytes. That totals 1 + 48 + 3 = 52 bytes, or 104 hex
 * characters.
 */
using Prism.Mvvm;
using System.IO;
using System.Windows;

namespace SimRaceTool.Desktop.Models;

internal class PedalsConfigData : BindableBase
{
    /// <summary>
    /// Default points lie on the diagonal with X equal to Y, spaced 13107 apart, all within the
    /// unsigned 16-bit range that Pack writes.
    /// </summary>
    public ResponseCurve ClutchCurve { get; set; } = new ResponseCurve(
            new Point(13107, 13107),
            new Point(26214, 26214),
            new Point(39321, 39321),
            new Point(52428, 52428)
            );

    public ResponseCurve BrakeCurve { get; set; } = new ResponseCurve(
            new Point(13107, 13107),
            new Point(26214, 26214),
            new Point(39321, 39321),
            new Point(52428, 52428)
            );

    public ResponseCurve ThrottleCurve { get; set; } = new ResponseCurve(
            new Point(13107, 13107),
            new Point(26214, 26214),
            new Point(39321, 39321),
            new Point(52428, 52428)
            );

    private int _ClutchReverse;
    private int _BrakeReverse;
    private int _ThrottleReverse;

    public int ClutchReverse
    {
        get => _ClutchReverse;
        set { SetProperty(ref _ClutchReverse, value); }
    }

    public int BrakeReverse
    {
        get => _BrakeReverse;
        set { SetProperty(ref _BrakeReverse, value); }
    }

    public int ThrottleReverse
    {
        get => _ThrottleReverse;
        set { SetProperty(ref _ThrottleReverse, value); }
    }

    public void Unpack(string value)
    {
        // Each even index starts a hex pair; an odd-length string or a non-hex pair throws here,
        // before the try is reached.
        using (var ms = new MemoryStream(Enumerable.Range(0, value.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(value.Substring(x, 2), 16)).ToArray()))
        using (var reader = new BinaryReader(ms))
        {
            // Input shorter than 52 bytes ends in a swallowed EndOfStreamException, leaving later
            // points and flags unchanged.
            try
            {
                //set command id to pedals
                reader.ReadByte();

                // Arguments are evaluated left to right, so the first ushort is X and the second
                // Y. Points are set on the existing curve objects, so bindings to each curve stay
                // attached and are notified.
                ClutchCurve.Point1 = new Point(reader.ReadUInt16(), reader.ReadUInt16());
                ClutchCurve.Point2 = new Point(reader.ReadUInt16(), reader.ReadUInt16());
                ClutchCurve.Point3 = new Point(reader.ReadUInt16(), reader.ReadUInt16());
                ClutchCurve.Point4 = new Point(reader.ReadUInt16(), reader.ReadUInt16());

                BrakeCurve.Point1 = new Point(reader.ReadUInt16(), reader.ReadUInt16());
                BrakeCurve.Point2 = new Point(reader.ReadUInt16(), reader.ReadUInt16());
                BrakeCurve.Point3 = new Point(reader.ReadUInt16(), reader.ReadUInt16());
                BrakeCurve.Point4 = new Point(reader.ReadUInt16(), reader.ReadUInt16());

                ThrottleCurve.Point1 = new Point(reader.ReadUInt16(), reader.ReadUInt16());
                ThrottleCurve.Point2 = new Point(reader.ReadUInt16(), reader.ReadUInt16());
                ThrottleCurve.Point3 = new Point(reader.ReadUInt16(), reader.ReadUInt16());
                ThrottleCurve.Point4 = new Point(reader.ReadUInt16(), reader.ReadUInt16());

                // Flags are whole bytes, so any value from 0 to 255 survives a round trip.
                ClutchReverse = reader.ReadByte();
                BrakeReverse = reader.ReadByte();
                ThrottleReverse = reader.ReadByte();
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
                //save command id to pedals
                writer.Write((byte)0);

                // The ushort cast drops the fraction, so 13107.9 is written as 13107; only whole
                // values from 0 to 65535 round-trip.
                writer.Write((ushort)ClutchCurve.Point1.X);
                writer.Write((ushort)ClutchCurve.Point1.Y);
                writer.Write((ushort)ClutchCurve.Point2.X);
                writer.Write((ushort)ClutchCurve.Point2.Y);
                writer.Write((ushort)ClutchCurve.Point3.X);
                writer.Write((ushort)ClutchCurve.Point3.Y);
                writer.Write((ushort)ClutchCurve.Point4.X);
                writer.Write((ushort)ClutchCurve.Point4.Y);

                writer.Write((ushort)BrakeCurve.Point1.X);
                writer.Write((ushort)BrakeCurve.Point1.Y);
                writer.Write((ushort)BrakeCurve.Point2.X);
                writer.Write((ushort)BrakeCurve.Point2.Y);
                writer.Write((ushort)BrakeCurve.Point3.X);
                writer.Write((ushort)BrakeCurve.Point3.Y);
                writer.Write((ushort)BrakeCurve.Point4.X);
                writer.Write((ushort)BrakeCurve.Point4.Y);

                writer.Write((ushort)ThrottleCurve.Point1.X);
                writer.Write((ushort)ThrottleCurve.Point1.Y);
                writer.Write((ushort)ThrottleCurve.Point2.X);
                writer.Write((ushort)ThrottleCurve.Point2.Y);
                writer.Write((ushort)ThrottleCurve.Point3.X);
                writer.Write((ushort)ThrottleCurve.Point3.Y);
                writer.Write((ushort)ThrottleCurve.Point4.X);
                writer.Write((ushort)ThrottleCurve.Point4.Y);

                // Casting to byte keeps the low 8 bits of each flag.
                writer.Write((byte)ClutchReverse);
                writer.Write((byte)BrakeReverse);
                writer.Write((byte)ThrottleReverse);
            }
            catch { }

            // Dashes from BitConverter.ToString are removed so the result matches the form Unpack
            // parses.
            return BitConverter.ToString(ms.ToArray()).Replace("-", "");
        }
    }
}
