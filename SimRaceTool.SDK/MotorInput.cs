/*
 * Latest wheel input from the main device: paddles, D-pad, four axes and a button map. MotorDevice
 * refills its single instance from reports whose bytes 1 and 2 are 0x21 and 0x11, then raises
 * MOTOR_INPUT.
 */
using System.Collections.Generic;

namespace SimRaceTool.SDK
{
    public class MotorInput
    {
        public int LP { get; set; }
        public int RP { get; set; }
        public int Dpad { get; set; }
        public int Axis1 { get; set; }
        public int Axis2 { get; set; }
        public int Axis3 { get; set; }
        public int Axis4 { get; set; }
        /// <summary>
        /// Starts empty, so reading a button through the indexer before an entry is stored throws
        /// KeyNotFoundException; TryGetValue avoids this.
        /// </summary>
        public Dictionary<InputButton, bool> Buttons { get; } = [];

        /// <summary>
        /// Fixed order of 40 buttons shared by every instance; readonly keeps the array reference
        /// but not its entries from being reassigned.
        /// </summary>
        public static readonly InputButton[] ButtonSequence = [
            InputButton.A,
            InputButton.B,
            InputButton.X,
            InputButton.Y,
            InputButton.L1,
            InputButton.R1,
            InputButton.L2,
            InputButton.R2,
            InputButton.VIEW,
            InputButton.MENU,
            InputButton.L3,
            InputButton.R3,
            InputButton.HOME,
            InputButton.SHARE,
            InputButton.P,
            InputButton.LOHI,
            InputButton.GEAR_1,
            InputButton.GEAR_2,
            InputButton.GEAR_3,
            InputButton.GEAR_4,
            InputButton.GEAR_5,
            InputButton.GEAR_6,
            InputButton.GEAR_7,
            InputButton.GEAR_R,
            InputButton.BIAS_LEFT,
            InputButton.BIAS_RIGHT,
            InputButton.CON_LEFT,
            InputButton.CON_RIGHT,
            InputButton.BIAS_DOWN,
            InputButton.CON_DOWN,
            InputButton.LP,
            InputButton.RP,
            InputButton.LS_UP,
            InputButton.LS_DOWN,
            InputButton.LS_LEFT,
            InputButton.LS_RIGHT,
            InputButton.RS_UP,
            InputButton.RS_DOWN,
            InputButton.RS_LEFT,
            InputButton.RS_RIGHT,
        ];
    }
}
