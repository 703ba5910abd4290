/*
 * Decodes incoming reports into input, state and settings objects, and encodes settings objects
 * back into 64-byte reports. Each Unpack fills the object it is given in place from fixed byte
 * offsets. The settings packers copy rawData into a new 64-byte array, set byte 3 to a fixed value
 * and overwrite their field bytes, so untouched bytes keep what rawData held. The handbrake packer
 * instead starts from zeros and uses byte 4 to choose between two layouts, which its Unpack reads
 * the same way. Multi-byte values use BitConverter in the machine's byte order.
 */
using System;

namespace SimRaceTool.SDK
{
    internal static class DevicePropertyEx
    {
        /// <summary>
        /// LP and RP are unsigned 16-bit values at bytes 9 and 11, and Dpad is the raw byte 17. The
        /// buttons come from the bits of bytes 18–22 and 27–29.
        /// </summary>
        public static void Unpack(this MotorInput input, byte[] data)
        {
            input.LP = BitConverter.ToUInt16(data, 9);
            input.RP = BitConverter.ToUInt16(data, 11);
            input.Dpad = data[17];
            for (int i = 0; i < 5; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    // Bit j of byte 18+i maps to ButtonSequence[i*8+j]. For example, bit 3 of byte
                    // 19 is entry 11. Bits past the end of ButtonSequence are skipped, so at most
                    // 40 entries are set here.
                    int bitIndex = i * 8 + j;
                    if (bitIndex < MotorInput.ButtonSequence.Length)
                    {
                        InputButton btn = MotorInput.ButtonSequence[bitIndex];
                        input.Buttons[btn] = (data[i + 18] & (1 << j)) != 0;
                    }
                }
            }
            // These fixed bits are assigned after the loop, so they win if any of these buttons
            // also appears in ButtonSequence. Byte 27 gives two gear bits (0x8 and 0x10), byte 28
            // gives all eight bits, and byte 29 gives its two lowest bits.
            input.Buttons[InputButton.GEAR_DOWN] = (data[27] & 0x8) != 0;
            input.Buttons[InputButton.GEAR_UP] = (data[27] & 0x10) != 0;
            input.Buttons[InputButton.GEAR_8] = (data[28] & 0x1) != 0;
            input.Buttons[InputButton.HANDBRAKE] = (data[28] & 0x2) != 0;
            input.Buttons[InputButton.COMMON_1] = (data[28] & 0x4) != 0;
            input.Buttons[InputButton.COMMON_2] = (data[28] & 0x8) != 0;
            input.Buttons[InputButton.COMMON_3] = (data[28] & 0x10) != 0;
            input.Buttons[InputButton.COMMON_4] = (data[28] & 0x20) != 0;
            input.Buttons[InputButton.COMMON_5] = (data[28] & 0x40) != 0;
            input.Buttons[InputButton.COMMON_6] = (data[28] & 0x80) != 0;
            input.Buttons[InputButton.COMMON_7] = (data[29] & 0x1) != 0;
            input.Buttons[InputButton.COMMON_8] = (data[29] & 0x2) != 0;
        }

        /// <summary>
        /// Each axis is a single byte read from an even offset (18, 20, 22, 24). The odd bytes
        /// between them are not read.
        /// </summary>
        internal static void Unpack(this StickInput input, byte[] data)
        {
            input.X = data[18];
            input.Y = data[20];
            input.Rx = data[22];
            input.Ry = data[24];
        }

        /// <summary>
        /// Angle is signed and the other values are unsigned 16-bit. Bytes 7–10 are not read.
        /// </summary>
        internal static void Unpack(this PedalsInput input, byte[] data)
        {
            input.Angle = BitConverter.ToInt16(data, 1);
            input.Handbrake = BitConverter.ToUInt16(data, 3);
            input.Throttle = BitConverter.ToUInt16(data, 5);
            input.Brake = BitConverter.ToUInt16(data, 11);
            input.Clutch = BitConverter.ToUInt16(data, 13);
        }

        /// <summary>
        /// Product ids are unsigned 16-bit values, and all other fields are single bytes. Bytes
        /// 27–31 are not read here.
        /// </summary>
        internal static void Unpack(this MotorState state, byte[] data)
        {
            // The higher byte is the major part and the lower byte the minor part. For example,
            // byte 3 = 5 and byte 4 = 2 give version 2.5.
            state.FirmwareVersion = new Version(data[4], data[3]);
            state.PedalsConnection = data[5];
            state.PedalsState = data[6];
            state.PedalsPID = BitConverter.ToUInt16(data, 7);
            state.PedalsVersion = new Version(data[10], data[9]);
            state.ShiftConnection = data[11];
            state.ShiftState = data[12];
            state.ShiftPID = BitConverter.ToUInt16(data, 13);
            state.ShiftVersion = new Version(data[16], data[15]);
            state.HandbrakeConnection = data[17];
            state.HandbrakePID = BitConverter.ToUInt16(data, 18);
            state.HandbrakeVersion = new Version(data[21], data[20]);
            state.WheelConnection = data[22];
            state.WheelPID = BitConverter.ToUInt16(data, 23);
            state.WheelVersion = new Version(data[26], data[25]);
            state.Temperature = data[32];
            state.CH582Version = new Version(data[34], data[33]);
            state.RpmLampCount = data[35];
            state.ButtonLampCount = data[36];
            state.ButtonLightScheme = data[37];
        }

        public static void Unpack(this MotorData motor, byte[] data)
        {
            motor.MaxAngle = BitConverter.ToUInt16(data, 4);
            motor.ForceFeedbackGain = data[6];
            motor.GameSpringGain = data[7];
            motor.GameDamperGain = data[8];
            motor.GameSineGain = data[9];
            motor.GameConstantGain = data[10];
            motor.MaxTorque = data[11];
            motor.MaxRPM = data[12];
            motor.MachineSpringGain = data[13];
            motor.MachineDamperGain = data[14];
            motor.LoadSense = data[15];
            motor.InertiaGain = data[16];
            motor.ForceFeedbackReverse = data[17];
            motor.LockForceGain = data[18];
            motor.HandFreeProtect = data[19];
        }

        /// <summary>
        /// Uses the same offsets as the MotorParameters packer: byte 3 is set to 9, MaxAngle goes
        /// in bytes 4–5, and one byte per gain fills bytes 6–19. Each cast keeps only the low bits.
        /// </summary>
        public static byte[] Pack(this MotorData motor, byte[]? rawData)
        {
            byte[] datas = new byte[64];
            if (rawData != null)
            {
                Array.Copy(rawData, datas, Math.Min(rawData.Length, datas.Length));
            }
            datas[3] = 9;
            BitConverter.GetBytes((short)motor.MaxAngle).CopyTo(datas, 4);
            datas[6] = (byte)motor.ForceFeedbackGain;
            datas[7] = (byte)motor.GameSpringGain;
            datas[8] = (byte)motor.GameDamperGain;
            datas[9] = (byte)motor.GameSineGain;
            datas[10] = (byte)motor.GameConstantGain;
            datas[11] = (byte)motor.MaxTorque;
            datas[12] = (byte)motor.MaxRPM;
            datas[13] = (byte)motor.MachineSpringGain;
            datas[14] = (byte)motor.MachineDamperGain;
            datas[15] = (byte)motor.LoadSense;
            datas[16] = (byte)motor.InertiaGain;
            datas[17] = (byte)motor.ForceFeedbackReverse;
            datas[18] = (byte)motor.LockForceGain;
            datas[19] = (byte)motor.HandFreeProtect;
            return datas;
        }

        /// <summary>
        /// Uses the same point layout as the PedalsCurve reader: four bytes per point, with the
        /// regions starting at bytes 4, 20 and 36, and the flags at bytes 52–56.
        /// </summary>
        public static void Unpack(this PedalsData pedals, byte[] data)
        {
            for (int i = 0; i < pedals.ThrottleCurve.Length; i++)
            {
                pedals.ThrottleCurve[i] = new System.Drawing.Point { X = BitConverter.ToInt16(data, 4 + 4 * i), Y = BitConverter.ToInt16(data, 6 + 4 * i) };
            }
            for (int i = 0; i < pedals.BrakeCurve.Length; i++)
            {
                pedals.BrakeCurve[i] = new System.Drawing.Point { X = BitConverter.ToInt16(data, 20 + 4 * i), Y = BitConverter.ToInt16(data, 22 + 4 * i) };
            }
            for (int i = 0; i < pedals.ClutchCurve.Length; i++)
            {
                pedals.ClutchCurve[i] = new System.Drawing.Point { X = BitConverter.ToInt16(data, 36 + 4 * i), Y = BitConverter.ToInt16(data, 38 + 4 * i) };
            }
            pedals.PaddlesClutchMode = data[52];
            pedals.ClutchBitePoint = data[53];
            pedals.ThrottleReverse = data[54];
            pedals.BrakeReverse = data[55];
            pedals.ClutchReverse = data[56];
        }

        public static byte[] Pack(this PedalsData pedals, byte[]? rawData)
        {
            byte[] datas = new byte[64];
            if (rawData != null)
            {
                Array.Copy(rawData, datas, Math.Min(rawData.Length, datas.Length));
            }
            datas[3] = 4;
            for (int i = 0; i < pedals.ThrottleCurve.Length; i++)
            {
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

        /// <summary>
        /// PacketNum and Count are clamped to 16, so the colours read stay within bytes 10–57.
        /// Colors is cleared before it is refilled.
        /// </summary>
        public static void Unpack(this LightingData lighting, byte[] data)
        {
            lighting.Type = data[4];
            lighting.Scheme = data[5];
            lighting.PacketNum = Math.Min((byte)16, data[6]);
            lighting.Count = Math.Min((byte)16, data[8]);
            lighting.Brightness = data[9];
            lighting.Colors.Clear();
            for (int i = 0; i < lighting.Count; i++)
            {
                byte r = data[10 + i * 3], g = data[11 + i * 3], b = data[12 + i * 3];
                lighting.Colors.Add(System.Drawing.Color.FromArgb(r, g, b));
            }
        }

        public static byte[] Pack(this LightingData lighting, byte[]? rawData)
        {
            byte[] datas = new byte[64];
            if (rawData != null)
            {
                Array.Copy(rawData, datas, Math.Min(rawData.Length, datas.Length));
            }
            datas[3] = 5;
            datas[4] = (byte)lighting.Type;
            datas[5] = (byte)lighting.Scheme;
            datas[6] = (byte)lighting.PacketNum;
            // Byte 7 is always 1 here, whatever rawData held there.
            datas[7] = 1;
            datas[8] = (byte)Math.Min(16, lighting.Colors.Count);
            datas[9] = (byte)lighting.Brightness;
            for (int i = 0; i < datas[8]; i++)
            {
                var color = lighting.Colors[i];
                datas[10 + i * 3] = color.R;
                datas[11 + i * 3] = color.G;
                datas[12 + i * 3] = color.B;
            }
            return datas;
        }

        /// <summary>
        /// Bit 0 of byte 6 is TelemetryMode and bits 1–7 are Threshold. The list length comes from
        /// byte 5 unclamped, so data needs 7+Count bytes.
        /// </summary>
        public static void Unpack(this RpmThreshold threshold, byte[] data)
        {
            threshold.Count = data[5];
            threshold.TelemetryMode = data[6] & 1;
            threshold.Threshold = data[6] >> 1;
            threshold.PercentList.Clear();
            for (int i = 0; i < threshold.Count; i++)
            {
                threshold.PercentList.Add(data[7 + i]);
            }
        }

        public static byte[] Pack(this RpmThreshold threshold, byte[]? rawData)
        {
            byte[] datas = new byte[64];
            if (rawData != null)
            {
                Array.Copy(rawData, datas, Math.Min(rawData.Length, datas.Length));
            }
            datas[3] = 6;
            datas[5] = (byte)threshold.PercentList.Count;
            // Example: Threshold 10 with mode 0 packs to 20. A Threshold above 127 loses its top
            // bit in the byte cast.
            datas[6] = (byte)(threshold.Threshold << 1 | threshold.TelemetryMode);
            for (int i = 0; i < threshold.PercentList.Count; i++)
            {
                datas[7 + i] = (byte)threshold.PercentList[i];
            }
            return datas;
        }

        /// <summary>
        /// Byte 4 chooses the layout. If it is 0, Mode and Threshold are read from bytes 5 and 6.
        /// Otherwise curve point i is read from bytes 5+4i and 7+4i as unsigned 16-bit values, and
        /// Invert from byte 21. With four points the curve fills bytes 5–20.
        /// </summary>
        public static void Unpack(this HandbrakeData handbrake, byte[] data)
        {
            if (data[4] == 0)
            {
                handbrake.Mode = data[5];
                handbrake.Threshold = data[6];
            }
            else
            {
                for (int i = 0; i < handbrake.Curve.Length; i++)
                {
                    handbrake.Curve[i] = new System.Drawing.Point
                    {
                        X = BitConverter.ToUInt16(data, 5 + 4 * i),
                        Y = BitConverter.ToUInt16(data, 7 + 4 * i)
                    };
                }
                handbrake.Invert = data[21];
            }
        }

        /// <summary>
        /// Unlike the other packers, this one takes no rawData, so every byte it does not write
        /// stays zero, including byte 3. The type goes in byte 4 and selects the same two layouts
        /// that Unpack reads. Curve X and Y keep their low 16 bits.
        /// </summary>
        public static byte[] Pack(this HandbrakeData handbrake, int type)
        {
            byte[] datas = new byte[64];
            datas[4] = (byte)type;
            if (type == 0)
            {
                datas[5] = (byte)handbrake.Mode;
                datas[6] = (byte)handbrake.Threshold;
            }
            else
            {
                for (int i = 0; i < handbrake.Curve.Length; i++)
                {
                    BitConverter.GetBytes((short)handbrake.Curve[i].X).CopyTo(datas, 5 + 4 * i);
                    BitConverter.GetBytes((short)handbrake.Curve[i].Y).CopyTo(datas, 7 + 4 * i);
                }
                datas[21] = (byte)handbrake.Invert;
            }
            return datas;
        }
    }
}
