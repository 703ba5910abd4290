using System;

namespace SimRaceTool.SDK
{
    /// <summary>
    /// 输入数据模型类 Input Data
    /// </summary>
    public class InputData
    {
        /// <summary>
        /// 摇杆X | -32768~32767 Joystick X
        /// </summary>
        public int X { get; set; }

        /// <summary>
        /// 摇杆Y | -32768~32767 Joystick Y
        /// </summary>
        public int Y { get; set; }

        /// <summary>
        /// 油门Axis | 0~65535 | Axis of Accelerator
        /// </summary>
        public int Throttle { get; set; }

        /// <summary>
        /// 刹车Axis | 0~65535 | Axis of Brake
        /// </summary>
        public int Brake { get; set; }

        /// <summary>
        /// 离合Axis | 0~65535 | Axile of Clutch
        /// </summary>
        public int Clutch { get; set; }


        /// <summary>
        /// LP Axis | 0~65535 | LP Axis
        /// </summary>
        public int LP { get; set; }

        /// <summary>
        /// RP Axis | 0~65535 | RP Axis
        /// </summary>
        public int RP { get; set; }

        /// <summary>
        /// 方向键 Dpad | Global: (255) | Up: (0) | UpRight: (45) | Right: (90) | DownRight: (135) | Down: (180) | DownLeft: (225) | Left: (270) | UpLeft: (315)
        /// </summary>
        public int Dpad { get; set; }

        /// <summary>
        /// 按钮 B0~B31 | Button B0~B31
        /// </summary>
        public bool[] Buttons { get; set; } = new bool[32];
    }

    /// <summary>
    /// 输入数据模型类扩展方法 Input Data class extension method
    /// </summary>
    internal static class InputDataExt
    {
        internal static InputData Unpack(this InputData input, byte[] data)
        {
            input.X = BitConverter.ToInt16(data, 1);
            input.Y = BitConverter.ToInt16(data, 3);
            input.Throttle = BitConverter.ToUInt16(data, 5);
            input.LP = BitConverter.ToUInt16(data, 7);
            input.RP = BitConverter.ToUInt16(data, 9);
            input.Brake = BitConverter.ToUInt16(data, 11);
            input.Clutch = BitConverter.ToUInt16(data, 13);
            input.Dpad = data[15];

            for (int i = 16, index = 0; i < 32 / 8 + 16; i++)
            {
                for (int a = 0; a < 8; a++, index++)
                {
                    if (index >= input.Buttons.Length) break;
                    input.Buttons[index] = ((data[i] & (1 << a)) != 0);
                }
            }
            return input;
        }
    }
}
