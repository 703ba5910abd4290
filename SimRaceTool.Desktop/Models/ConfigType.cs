namespace SimRaceTool.Desktop.Models
{
    /// <summary>
    /// The kind of a saved config (ConfigModel.Type).
    /// </summary>
    internal enum ConfigType
    {
        Combo = 0,
        MotorConfig = 1,
        WheelConfig = 2,
        PedalsConfig = 3,
    }
}
