namespace PrileVik.V1.Domain.DTOs
{
    /// <summary>
    /// Bit flags that can be combined, for example Seat|Brake = 3.
    /// </summary>
    [System.Flags]
    public enum EffectDevicesFlag
    {
        None = 0,
        /// <summary>
        /// Habilita o efeito no motor do efeito de banco
        /// </summary>
        Seat = 1,
        /// <summary>
        /// Habilita o efeito no atuador do efeito de pedal de freio
        /// </summary>
        Brake = 2,
        /// <summary>
        /// Habilita o efeito no atuador do efeito de pedal de acelerador
        /// </summary>
        Accelerator = 4,
        RearLeft = 8,
        FrontLeft = 16,
        FrontRight = 32,
        RearRight = 64,
        /// <summary>
        /// Deixa o efeito tocar no RearLeft e RearRight (sistema stereo), Se RearLeft e RearRight forem falso.
        /// (Controla direito o som do banco apenas)
        /// </summary>
        RepeatSeat = 128,
    }

    /// <summary>
    /// Each value is the device count minus one.
    /// </summary>
    public enum EffectDevicesFlagType
    {
        OneDevice = 0,
        TwoDevices = 1,
        ThreeDevices = 2,
        FourDevicess = 3
    }

    public enum EffectDeviceLayout
    {
        One = 0, // Sound Center
        TwoFrontRear, // SoundLeft+SoundRight | SoundRepeatLeft+SoundRepeatRight
        TwoLeftRight, // SoundLeft+SoundRepeatLeft | SoundRight+SoundRepeatRight
        Four,
    }

    /// <summary>
    /// Several names share a number because each layout counts its own positions from 0.
    /// </summary>
    public enum EffectDeviceIndex
    {
        Center = 0,
        Front = 0,
        Rear = 1,
        Left = 0,
        Right = 1,
        FrontLeft = 0,
        FrontRight = 1,
        RearLeft = 2,
        RearRight = 3
    }
}
