namespace PrileVik.V1.Domain.Interfaces
{
    /*
     * Define um padrão de mensagem que o dispositivo deve enviar e receber
     */
    public interface IDeviceMessage
    {
        /// <summary>
        /// Message formatting that is specific to the device.
        /// </summary>
        byte[] Serialize<T>(T data);
        T Deserialize<T>(byte[] data);
    }
}
