/*
 * Bindable motor settings that travel as a hex string. Unpack turns the hex into bytes and reads
 * fields in a fixed order; Pack writes the same order and hex-encodes it. The layout is a command
 * byte, then single bytes except MaxAngle, a little-endian 16-bit value, for 16 bytes or 32 hex
 * characters. Setters go through SetProperty, so bound views hear of each changed field as Unpack
 * runs.
 */
using Prism.Mvvm;
using System.IO;

namespace SimRaceTool.Desktop.Models;

internal class MotorConfigData : BindableBase
{
    private int _HandProtect;
    private int _FeedbackReverse;
    private int _MaxAngle;
    private int _LimitForce;
    private int _FeedbackForce;
    private int _MaxTorque;
    private int _MachineDampingForce;
    private int _MachineSpringForce;
    private int _MaxRPM;
    private int _RotationInertia;
    private int _SineForce;
    private int _SpringForce;
    private int _DampingForce;
    private int _InertialForce;

    public int HandProtect
    {
        get => _HandProtect;
        set { SetProperty(ref _HandProtect, value); }
    }

    public int FeedbackReverse
    {
        get => _FeedbackReverse;
        set { SetProperty(ref _FeedbackReverse, value); }
    }

    public int MaxAngle
    {
        get => _MaxAngle;
        set { SetProperty(ref _MaxAngle, value); }
    }

    public int LimitForce
    {
        get => _LimitForce;
        set { SetProperty(ref _LimitForce, value); }
    }

    public int FeedbackForce
    {
        get => _FeedbackForce;
        set { SetProperty(ref _FeedbackForce, value); }
    }

    public int MaxTorque
    {
        get => _MaxTorque;
        set { SetProperty(ref _MaxTorque, value); }
    }

    public int MachineDampingForce
    {
        get => _MachineDampingForce;
        set { SetProperty(ref _MachineDampingForce, value); }
    }

    public int MachineSpringForce
    {
        get => _MachineSpringForce;
        set { SetProperty(ref _MachineSpringForce, value); }
    }

    public int MaxRPM
    {
        get => _MaxRPM;
        set { SetProperty(ref _MaxRPM, value); }
    }

    public int RotationInertia
    {
        get => _RotationInertia;
        set { SetProperty(ref _RotationInertia, value); }
    }

    public int SineForce
    {
        get => _SineForce;
        set { SetProperty(ref _SineForce, value); }
    }

    public int SpringForce
    {
        get => _SpringForce;
        set { SetProperty(ref _SpringForce, value); }
    }

    public int DampingForce
    {
        get => _DampingForce;
        set { SetProperty(ref _DampingForce, value); }
    }

    public int InertialForce
    {
        get => _InertialForce;
        set { SetProperty(ref _InertialForce, value); }
    }

    public void Unpack(string value)
    {
        // Each even index starts a hex pair, so "0A84" gives bytes 0x0A and 0x84. An odd-length
        // string throws here, outside the try, when the last Substring runs past the end; a
        // non-hex pair throws FormatException.
        using (var ms = new MemoryStream(Enumerable.Range(0, value.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(value.Substring(x, 2), 16)).ToArray()))
        using (var reader = new BinaryReader(ms))
        {
            // A string shorter than the layout ends in an EndOfStreamException that is swallowed
            // below, so fields read before the end hold new values and the rest keep their old
            // ones.
            try
            {
                //set command id to motor
                reader.ReadByte();

                HandProtect = reader.ReadByte();
                FeedbackReverse = reader.ReadByte();
                // MaxAngle is the only two-byte field, a signed little-endian short: bytes 0x84
                // 0x03 give 900.
                MaxAngle = reader.ReadInt16();
                LimitForce = reader.ReadByte();
                FeedbackForce = reader.ReadByte();
                MaxTorque = reader.ReadByte();
                MachineDampingForce = reader.ReadByte();
                MachineSpringForce = reader.ReadByte();
                MaxRPM = reader.ReadByte();
                RotationInertia = reader.ReadByte();
                SineForce = reader.ReadByte();
                SpringForce = reader.ReadByte();
                DampingForce = reader.ReadByte();
                InertialForce = reader.ReadByte();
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
                //save command id to motor
                writer.Write((byte)0);

                // Casting to byte keeps the low 8 bits, so 300 is written as 44; only values from
                // 0 to 255 round-trip.
                writer.Write((byte)HandProtect);
                writer.Write((byte)FeedbackReverse);
                // The short cast keeps the low 16 bits, written little-endian to match ReadInt16.
                writer.Write((short)MaxAngle);
                writer.Write((byte)LimitForce);
                writer.Write((byte)FeedbackForce);
                writer.Write((byte)MaxTorque);
                writer.Write((byte)MachineDampingForce);
                writer.Write((byte)MachineSpringForce);
                writer.Write((byte)MaxRPM);
                writer.Write((byte)RotationInertia);
                writer.Write((byte)SineForce);
                writer.Write((byte)SpringForce);
                writer.Write((byte)DampingForce);
                writer.Write((byte)InertialForce);
            }
            catch { }

            // BitConverter.ToString joins uppercase pairs with dashes, such as "00-01"; dropping
            // the dashes gives the form Unpack reads.
            return BitConverter.ToString(ms.ToArray()).Replace("-", "");
        }
    }
}
