/*
 * Declares the SDK's enumerations: device connection state, chip and property selectors, internal
 * raw control-input codes, and the public InputButton set that those codes line up with.
 */
namespace SimRaceTool.SDK;

public enum DeviceConnectionState
{
    /// <summary>
    /// DISCONNECTED has value 0, so default(DeviceConnectionState) and any unset field of this type
    /// read as disconnected.
    /// </summary>
    DISCONNECTED,
    CONNECTED,
    DISCONNECTING
}

internal enum Chip
{
    MCU,
    WIRELESS,
    WHEEL,
    SHIFT,
    PEDALS,
    HANDBRAKE,
}

public enum DeviceProperty
{
    MOTOR_INPUT,
    MOTOR_STATE,
    MOTOR_DATA,
    PEDALS_DATA,
    BUTTON_LIGHTING,
    RPM_LIGHTING,
    RPM_THRESHOLD,
    PEDALS_INPUT,
    STICK_INPUT,
    HANDBRAKE_DATA,
}

internal enum ControlInput
{
    /// <summary>
    /// Codes run without gaps from 0x80 (A) to 0x9F (RP), in the same order as the first 32
    /// InputButton members, so a code minus 0x80 equals that member's value; for example 0x98
    /// BIAS_MINUS gives 24, which is BIAS_LEFT.
    /// </summary>
    A = 0x80,
    B = 0x81,
    X = 0x82,
    Y = 0x83,
    L1 = 0x84,
    R1 = 0x85,
    L2 = 0x86,
    R2 = 0x87,
    VIEW = 0x88,
    MENU = 0x89,
    L3 = 0x8A,
    R3 = 0x8B,
    HOME = 0x8C,
    SHARE = 0x8D,
    P = 0x8E,
    LO_HI = 0x8F,
    GEAR_1 = 0x90,
    GEAR_2 = 0x91,
    GEAR_3 = 0x92,
    GEAR_4 = 0x93,
    GEAR_5 = 0x94,
    GEAR_6 = 0x95,
    GEAR_7 = 0x96,
    GEAR_R = 0x97,
    BIAS_MINUS = 0x98,
    BIAS_PLUS = 0x99,
    CON_MINUS = 0x9A,
    CON_PLUS = 0x9B,
    BIAS = 0x9C,
    CON = 0x9D,
    LP = 0x9E,
    RP = 0x9F,
}

public enum InputButton
{
    /// <summary>
    /// Values are implicit from 0, so inserting or reordering members shifts every later value.
    /// </summary>
    A,
    B,
    X,
    Y,
    L1,
    R1,
    L2,
    R2,
    VIEW,
    MENU,
    L3,
    R3,
    HOME,
    SHARE,
    P,
    LOHI,
    GEAR_1,
    GEAR_2,
    GEAR_3,
    GEAR_4,
    GEAR_5,
    GEAR_6,
    GEAR_7,
    GEAR_R,
    BIAS_LEFT,
    BIAS_RIGHT,
    CON_LEFT,
    CON_RIGHT,
    BIAS_DOWN,
    CON_DOWN,
    LP,
    RP,
    GEAR_8,
    GEAR_UP,
    GEAR_DOWN,
    COMMON_1,
    COMMON_2,
    COMMON_3,
    COMMON_4,
    COMMON_5,
    COMMON_6,
    COMMON_7,
    COMMON_8,
    HANDBRAKE,
    LS_UP,
    LS_DOWN,
    LS_LEFT,
    LS_RIGHT,
    RS_UP,
    RS_DOWN,
    RS_LEFT,
    RS_RIGHT,
    /// <summary>
    /// Buttons from here on the desktop reads and no report fills: an absent button reads as released.
    /// </summary>
    GEAR_9,
    GEAR_N,
    GEAR_S1,
    GEAR_S2,
    HT_1,
    HT_2,
    HT_3,
    HT_4,
    HT_7,
    HT_8,
    HT_9,
    HT_10,
    HT_11,
    HT_12,
    HT_13,
    HT_14,
    DPAD_LEFT_TOP,
    DPAD_RIGHT_TOP,
    DPAD_RIGHT_BOTTOM,
    DPAD_LEFT_BOTTOM,
}
