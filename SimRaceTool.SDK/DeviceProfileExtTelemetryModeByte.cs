/*
 * Converts device settings objects to and from 64-byte reports at fixed byte offsets. Each Pack
 * starts from a copy of an earlier report, or from zeros when none is given, and stamps a per-kind
 * value at index 3. It then writes its fields, so any byte it does not set keeps the earlier
 * report's value. Each Unpack writes the same offsets back into the object it was called on and
 * returns that object. A Pack whose output is later read by the matching Unpack gives the same
 * values, within the limits noted on each method.
 */
using System;
using System.Drawing;
using SimRaceTool.SDK.Interface;

namespace SimRaceTool.SDK
{
    internal static class DeviceProfileExt
    {
        /// <summary>
        /// Needs at least 20 bytes. MaxAngle is the two bytes at 4-5 in the machine's byte order,
        /// and each later field is a single byte at 6-19.
        /// </summary>
        internal static MotorParameters Unpack(this MotorParameters parameters, byte[] data){
            parameters.MaxAngle = BitConverter.ToUInt16(data,4);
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

        internal static byte[] Pack(this MotorParameters parameters, byte[] rawData){
            var data = new byte[64];
            if(rawData != null){
                // A longer rawData is cut to its first 64 bytes, and a shorter one is padded with
                // zeros.
                Array.Copy(rawData, data, Math.Min(rawData.Length, data.Length));
            }

            data[3] = 9;
            // The cast to short keeps the same two bytes as an unsigned value in the default
            // unchecked context. For example, 40000 is stored as 0x40 0x9C and reads back as 40000
            // through ToUInt16.
            BitConverter.GetBytes((short)parameters.MaxAngle).CopyTo(data, 4);
            // Each byte cast keeps only the low 8 bits, so a gain of 300 would be sent as 44.
            data[6] = (byte)parameters.ForceFeedbackGain;
            data[7] = (byte)parameters.GameSpringGain;
            data[8] = (byte)parameters.GameDamperGain;
            data[9] = (byte)parameters.GameSineGain;
            data[10] = (byte)parameters.GameConstantGain;
            data[11] = (byte)parameters.MaxTorque;
            data[12] = (byte)parameters.MaxRPM;
            data[13] = (byte)parameters.MachineSpringGain;
            data[14] = (byte)parameters.MachineDamperGain;
            data[15] = (byte)parameters.LoadSense;
            data[16] = (byte)parameters.InertiaGain;
            data[17] = (byte)parameters.ForceFeedbackReverse;
            data[18] = (byte)parameters.LockForceGain;
            data[19] = (byte)parameters.HandFreeProtect;
            return data;
        }

        /// <summary>
        /// Colors are cleared first, so unpacking twice into the same object replaces them.
        /// </summary>
        internal static WheelLightings Unpack(this WheelLightings lightings, byte[] data){
            // Byte 7, the group that Pack writes, is not read here.
            lightings.Type = data[4];
            lightings.Scheme = data[5];
            lightings.PacketNum = Math.Min(16, (int)data[6]);
            // Capping Count at 16 keeps the colour reads within bytes 10-57. For example, a count
            // byte of 20 reads only 16 colours.
            lightings.Count = Math.Min(16, (int)data[8]);
            lightings.Brightness = data[9];
            lightings.Colors.Clear();
            for (var i = 0; i < lightings.Count; i++)
            {
                // Each colour takes three bytes in R, G, B order, so colour i starts at 10 + 3i.
                // Colour 2, for example, is at bytes 16-18.
                var r = data[10 + i * 3];
                var g = data[11 + i * 3];
                var b = data[12 + i * 3];
                // FromArgb with three values gives opaque colours. No alpha is stored in the
                // report.
                lightings.Colors.Add(Color.FromArgb(r, g, b));
            }

            return lightings;
        }

        internal static byte[] Pack(this WheelLightings lightings, byte[] rawData, byte group){
            var data = new byte[64];
            if(rawData != null){
                Array.Copy(rawData, data, Math.Min(rawData.Length, data.Length));
            }

            // Byte 7 takes the group.
            data[3] = 5;
            data[4] = (byte)lightings.Type;
            data[5] = (byte)lightings.Scheme;
            // PacketNum is written as the object holds it. Only Unpack limits it to 16.
            data[6] = (byte)lightings.PacketNum;
            data[7] = group;
            // The count is capped at 16 as it is when unpacking, so the colors stay inside the
            // 64-byte buffer.
            data[8] = (byte)Math.Min(16, lightings.Colors.Count);
            data[9] = (byte)lightings.Brightness;

            // The bound is the capped count already stored in data[8], so any colours past the
            // sixteenth are dropped. Only R, G and B are written.
            for (var i = 0; i < data[8]; i++)
            {
                var color = lightings.Colors[i];
                data[10 + i * 3] = color.R;
                data[11 + i * 3] = color.G;
                data[12 + i * 3] = color.B;
            }

            return data;
        }

        internal static RpmSettings Unpack(this RpmSettings settings, byte[] data){
            // Count comes straight from byte 5. PercentList is cleared first and refilled from
            // byte 7 onward, so a count of 0 leaves it empty. Byte 4 is not read.
            settings.Count = data[5];
            settings.TelemetryMode = data[6];
            settings.PercentList.Clear();
            for (var i = 0; i < settings.Count; i++)
            {
                settings.PercentList.Add(data[7 + i]);
            }
            return settings;
        }

        internal static byte[] Pack(this RpmSettings settings, byte[] rawData){
            var data = new byte[64];
            if(rawData != null){
                Array.Copy(rawData, data, Math.Min(rawData.Length, data.Length));
            }

            data[3] = 6;
            // The count byte is the list length. Each percent is truncated to its low 8 bits, and
            // byte 4 keeps whatever rawData held.
            data[5] = (byte)settings.PercentList.Count;
            data[6] = (byte)settings.TelemetryMode;
            for (var i = 0; i < settings.PercentList.Count; i++)
            {
                data[7 + i] = (byte)settings.PercentList[i];
            }
            return data;
        }

        /// <summary>
        /// The number of points read for each curve follows that curve array's length, so the
        /// arrays must already be sized. Each point is two 16-bit values, X then Y, taking 4 bytes.
        /// </summary>
        internal static PedalsCurve Unpack(this PedalsCurve pedals, byte[] data){
            for (var i = 0; i < pedals.ThrottleCurve.Length; i++)
            {
                pedals.ThrottleCurve[i] = new Point
                {
                    X = BitConverter.ToInt16(data, 0x04 + 4 * i),
                    Y = BitConverter.ToInt16(data, 0x06 + 4 * i)
                };
            }

            // Brake points start at 0x14, 16 bytes after throttle, which leaves room for four
            // throttle points. For example, brake point 2 has X at 0x1C and Y at 0x1E.
            for (var i = 0; i < pedals.BrakeCurve.Length; i++)
            {
                pedals.BrakeCurve[i] = new Point
                {
                    X = BitConverter.ToInt16(data, 0x14 + 4 * i),
                    Y = BitConverter.ToInt16(data, 0x16 + 4 * i)
                };
            }

            for (var i = 0; i < pedals.ClutchCurve.Length; i++)
            {
                pedals.ClutchCurve[i] = new Point
                {
                    X = BitConverter.ToInt16(data, 0x24 + 4 * i),
                    Y = BitConverter.ToInt16(data, 0x26 + 4 * i)
                };
            }

            // The five single-byte settings follow the three curve regions at 0x34-0x38.
            pedals.PaddlesClutchMode = data[0x34];
            pedals.ClutchBitePoint = data[0x35];
            pedals.ThrottleReverse = data[0x36];
            pedals.BrakeReverse = data[0x37];
            pedals.ClutchReverse = data[0x38];
            return pedals;
        }

        internal static byte[] Pack(this PedalsCurve pedals, byte[] rawData){
            var data = new byte[64];
            if(rawData != null){
                Array.Copy(rawData, data, Math.Min(rawData.Length, data.Length));
            }
            data[3] = 4;
            // The decimal offsets 4, 20 and 36 equal the 0x04, 0x14 and 0x24 that Unpack reads.
            // Coordinates are cast to short.
            for (var i = 0; i < pedals.ThrottleCurve.Length; i++)
            {
                BitConverter.GetBytes((short)pedals.ThrottleCurve[i].X).CopyTo(data, 4 + 4 * i);
                BitConverter.GetBytes((short)pedals.ThrottleCurve[i].Y).CopyTo(data, 6 + 4 * i);
            }

            for (var i = 0; i < pedals.BrakeCurve.Length; i++)
            {
                BitConverter.GetBytes((short)pedals.BrakeCurve[i].X).CopyTo(data, 20 + 4 * i);
                BitConverter.GetBytes((short)pedals.BrakeCurve[i].Y).CopyTo(data, 22 + 4 * i);
            }

            for (var i = 0; i < pedals.ClutchCurve.Length; i++)
            {
                BitConverter.GetBytes((short)pedals.ClutchCurve[i].X).CopyTo(data, 36 + 4 * i);
                BitConverter.GetBytes((short)pedals.ClutchCurve[i].Y).CopyTo(data, 38 + 4 * i);
            }

            // Bytes 52-56 are the same 0x34-0x38 that Unpack reads.
            data[52] = (byte)pedals.PaddlesClutchMode;
            data[53] = (byte)pedals.ClutchBitePoint;
            data[54] = (byte)pedals.ThrottleReverse;
            data[55] = (byte)pedals.BrakeReverse;
            data[56] = (byte)pedals.ClutchReverse;
            return data;
        }

    }
}
