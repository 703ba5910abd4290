/*
 * Converts settings objects to and from 64-byte reports. Each Unpack reads fields from fixed byte
 * offsets into the object it is given and returns that same object. Each Pack builds a new 64-byte
 * array that starts as a copy of rawData, sets byte 3 to a fixed value and then overwrites the
 * field bytes. Passing the last report read back in as rawData therefore keeps the bytes the
 * object has no field for. Every Pack writes its fields at the offsets its Unpack reads, and
 * multi-byte values go through BitConverter in the machine's byte order.
 */
using System;
using System.Drawing;
using SimRaceTool.SDK.Interface;

namespace SimRaceTool.SDK
{
    internal static class DeviceProfileExt
    {
        /// <summary>
        /// MaxAngle takes two bytes (4 and 5, unsigned) and each other field takes one byte from 6
        /// to 19, so data needs at least 20 bytes. Bytes 0–3 are not read.
        /// </summary>
        internal static MotorParameters Unpack(this MotorParameters parameters, byte[] data)
        {
            parameters.MaxAngle = BitConverter.ToUInt16(data, 4);
            parameters.ForceFeedbackGain = data[6];
            parameters.GameSpringGain = data[7];
            parameters.GameDamperGain = data[8];
            parameters.GameSineGain = data[9];
            parameters.GameConstantGain = data[10];
            parameters.MaxTorque = data[11];
            parameters.MaxRPM = data[12];
            parameters.MachineSpringGain = data[13];
            parameters.MachineDamperGain = data[14];
            parameters.LoadSense = data[15];
            parameters.InertiaGain = data[16];
            parameters.ForceFeedbackReverse = data[17];
            parameters.LockForceGain = data[18];
            parameters.HandFreeProtect = data[19];
            return parameters;
        }

        /// <summary>
        /// A null rawData starts the report as all zeros. A longer rawData is cut to 64 bytes, and
        /// a shorter one leaves the rest zero.
        /// </summary>
        internal static byte[] Pack(this MotorParameters parameters, byte[] rawData)
        {
            byte[] datas = new byte[64];
            if (rawData != null)
            {
                Array.Copy(rawData, datas, Math.Min(rawData.Length, datas.Length));
            }
            datas[3] = 9;
            // The short cast keeps the low 16 bits, so any MaxAngle from 0 to 65535 reads back
            // unchanged through ToUInt16. For example, 900 (0x0384) becomes bytes 0x84, 0x03 on a
            // little-endian machine.
            BitConverter.GetBytes((short)parameters.MaxAngle).CopyTo(datas, 4);
            // Each byte cast keeps only the low 8 bits, so a gain of 300 is stored and read back
            // as 44.
            datas[6] = (byte)parameters.ForceFeedbackGain;
            datas[7] = (byte)parameters.GameSpringGain;
            datas[8] = (byte)parameters.GameDamperGain;
            datas[9] = (byte)parameters.GameSineGain;
            datas[10] = (byte)parameters.GameConstantGain;
            datas[11] = (byte)parameters.MaxTorque;
            datas[12] = (byte)parameters.MaxRPM;
            datas[13] = (byte)parameters.MachineSpringGain;
            datas[14] = (byte)parameters.MachineDamperGain;
            datas[15] = (byte)parameters.LoadSense;
            datas[16] = (byte)parameters.InertiaGain;
            datas[17] = (byte)parameters.ForceFeedbackReverse;
            datas[18] = (byte)parameters.LockForceGain;
            datas[19] = (byte)parameters.HandFreeProtect;
            return datas;
        }

        /// <summary>
        /// PacketNum and Count are clamped to 16, and byte 7 is not read. Colour i takes bytes
        /// 10+3i to 12+3i, so with 16 colours the last one ends at byte 57. Colors is cleared
        /// first, so its contents are replaced rather than appended to.
        /// </summary>
        internal static WheelLightings Unpack(this WheelLightings lightings, byte[] data)
        {
            lightings.Type = data[4];
            lightings.Scheme = data[5];
            lightings.PacketNum = Math.Min((byte)16, data[6]);
            lightings.Count = Math.Min((byte)16, data[8]);
            lightings.Brightness = data[9];
            lightings.Colors.Clear();
            for (int i = 0; i < lightings.Count; i++)
            {
                byte r = data[10 + i * 3], g = data[11 + i * 3], b = data[12 + i * 3];
                lightings.Colors.Add(Color.FromArgb(r, g, b));
            }
            return lightings;
        }

        /// <summary>
        /// Colours are clamped to 16 here, as Unpack reads back at most 16, so they stay inside the
        /// 64-byte report.
        /// </summary>
        internal static byte[] Pack(this WheelLightings lightings, byte[] rawData, byte group)
        {
            byte[] datas = new byte[64];
            if (rawData != null)
            {
                Array.Copy(rawData, datas, Math.Min(rawData.Length, datas.Length));
            }
            datas[3] = 5;
            datas[4] = (byte)lightings.Type;
            datas[5] = (byte)lightings.Scheme;
            datas[6] = (byte)lightings.PacketNum;
            // Byte 7 takes the group, whatever rawData held.
            datas[7] = group;
            datas[8] = (byte)Math.Min(16, lightings.Colors.Count);
            datas[9] = (byte)lightings.Brightness;
            // The loop runs to the clamped count in byte 8, so a list of 20 colours writes only
            // the first 16 and drops the rest.
            for (int i = 0; i < datas[8]; i++)
            {
                var color = lightings.Colors[i];
                datas[10 + i * 3] = color.R;
                datas[11 + i * 3] = color.G;
                datas[12 + i * 3] = color.B;
            }
            return datas;
        }

        /// <summary>
        /// Byte 6 holds two values: bit 0 is TelemetryMode and bits 1–7 are Threshold. Count is not
        /// clamped, so data must hold at least 7+Count bytes.
        /// </summary>
        internal static RpmSettings Unpack(this RpmSettings settings, byte[] data)
        {
            settings.Count = data[5];
            settings.TelemetryMode = (byte)(data[6] & 1);
            settings.Threshold = (byte)(data[6] >> 1);
            settings.PercentList.Clear();
            for (int i = 0; i < settings.Count; i++)
            {
                settings.PercentList.Add(data[7 + i]);
            }
            return settings;
        }

        internal static byte[] Pack(this RpmSettings settings, byte[] rawData)
        {
            byte[] datas = new byte[64];
            if (rawData != null)
            {
                Array.Copy(rawData, datas, Math.Min(rawData.Length, datas.Length));
            }
            datas[3] = 6;
            datas[5] = (byte)settings.PercentList.Count;
            // Example: Threshold 40 with TelemetryMode 1 gives 81, and Unpack splits 81 back into
            // 40 and 1. Only Threshold values from 0 to 127 survive the byte cast. A TelemetryMode
            // other than 0 or 1 sets bits that Unpack reads as part of Threshold.
            datas[6] = (byte)(settings.Threshold << 1 | settings.TelemetryMode);
            // Entry i goes to byte 7+i, so 57 entries fill up to byte 63, the last byte of the
            // report.
            for (int i = 0; i < settings.PercentList.Count; i++)
            {
                datas[7 + i] = (byte)settings.PercentList[i];
            }
            return datas;
        }

        /// <summary>
        /// Each point takes four bytes: a signed 16-bit X, then Y. Throttle, brake and clutch start
        /// at bytes 4, 20 and 36. With four points per curve they fill bytes 4–51 exactly, before
        /// the flag bytes 52–56.
        /// </summary>
        internal static PedalsCurve Unpack(this PedalsCurve pedals, byte[] data)
        {
            for (int i = 0; i < pedals.ThrottleCurve.Length; i++)
            {
                pedals.ThrottleCurve[i] = new Point { X = BitConverter.ToInt16(data, 4 + 4 * i), Y = BitConverter.ToInt16(data, 6 + 4 * i) };
            }
            for (int i = 0; i < pedals.BrakeCurve.Length; i++)
            {
                pedals.BrakeCurve[i] = new Point { X = BitConverter.ToInt16(data, 20 + 4 * i), Y = BitConverter.ToInt16(data, 22 + 4 * i) };
            }
            for (int i = 0; i < pedals.ClutchCurve.Length; i++)
            {
                pedals.ClutchCurve[i] = new Point { X = BitConverter.ToInt16(data, 36 + 4 * i), Y = BitConverter.ToInt16(data, 38 + 4 * i) };
            }
            pedals.PaddlesClutchMode = data[52];
            pedals.ClutchBitePoint = data[53];
            pedals.ThrottleReverse = data[54];
            pedals.BrakeReverse = data[55];
            pedals.ClutchReverse = data[56];
            return pedals;
        }

        internal static byte[] Pack(this PedalsCurve pedals, byte[] rawData)
        {
            byte[] datas = new byte[64];
            if (rawData != null)
            {
                Array.Copy(rawData, datas, Math.Min(rawData.Length, datas.Length));
            }
            datas[3] = 4;
            for (int i = 0; i < pedals.ThrottleCurve.Length; i++)
            {
                // The short casts keep the low 16 bits, so X or Y values outside -32768 to 32767
                // wrap around.
                BitConverter.GetBytes((short)pedals.ThrottleCurve[i].X).CopyTo(datas, 4 + 4 * i);
                BitConverter.GetBytes((short)pedals.ThrottleCurve[i].Y).CopyTo(datas, 6 + 4 * i);
            }
            for (int i = 0; i < pedals.BrakeCurve.Length; i++)
            {
                BitConverter.GetBytes((short)pedals.BrakeCurve[i].X).CopyTo(datas, 20 + 4 * i);
                BitConverter.GetBytes((short)pedals.BrakeCurve[i].Y).CopyTo(datas, 22 + 4 * i);
            }
            for (int i = 0; i < pedals.ClutchCurve.Length; i++)
            {
                BitConverter.GetBytes((short)pedals.ClutchCurve[i].X).CopyTo(datas, 36 + 4 * i);
                BitConverter.GetBytes((short)pedals.ClutchCurve[i].Y).CopyTo(datas, 38 + 4 * i);
            }
            datas[52] = (byte)pedals.PaddlesClutchMode;
            datas[53] = (byte)pedals.ClutchBitePoint;
            datas[54] = (byte)pedals.ThrottleReverse;
            datas[55] = (byte)pedals.BrakeReverse;
            datas[56] = (byte)pedals.ClutchReverse;
            return datas;
        }
    }
}
