using PrileVik.V1.Domain.DTOs;
using System;

namespace PrileVik.V1.Domain.Interfaces
{
    /// <summary>
    /// Unplugged is a different state from a plain Disconnected.
    /// </summary>
    public enum CommunicationStatus
    {
        Disconnected = 0,
        Connected,
        Unplugged
    }

    /*
     * Interface base para dispositivo, todos os métodos e propriedades que acessam um dispositivo
     * real estão aqui
     */
    public interface IDevice : IDisposable
    {
        /// <summary>
        /// Estado da conexão com o dispositivo
        /// </summary>
        CommunicationStatus Status { get; }

        /// <summary>
        /// Informações do dispositivo
        /// </summary>
        DeviceInfoDTO Info { get; set; }

        /// <summary>
        /// Chamado quando o estado da conexão é alterado
        /// </summary>
        event EventHandler<CommunicationStatus> StatusChanged;

        /// <summary>
        /// Chamado quando o estado de algum dos botões do dispositivo é alterado
        /// </summary>
        event EventHandler<ButtonDataDTO> ButtonStateChanged;

        /// <summary>
        /// Chamado quando o valor de algum dos eixos do dispositivo é alterado
        /// </summary>
        event EventHandler<AxisDataDTO> AxisValueChanged;

        /// <summary>
        /// Inicia a conexão com o dispositivo 
        /// </summary>
        void Connect();

        /// <summary>
        /// Para a conexão com o dispositivo 
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Escreve valores no dispositivo
        /// </summary>
        /// <param name="values"></param>
        void Write(int[] values);
        /// <summary>
        /// Escreve valor em um canal específico do dispositivo
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="value"></param>
        void Write(int channel, int value);

        /// <summary>
        /// A mensagem enviada é do tipo IDeviceMessage
        /// O connectionPort seleciona o canal de comunicação que ira usar para enviar a mensagem
        /// </summary>
        /// <param name="message"></param>
        void SendMessage(IDeviceMessage message);

        /// <summary>
        /// Envia uma requisição e retorna a resposta
        /// </summary>
        /// <typeparam name="T">Tipo da resposta</typeparam>
        /// <param name="request"></param>
        /// <returns></returns>
        T SendRequest<T>(IDeviceMessage request);

        /// <summary>
        /// Busca as configurações do dispositivo
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        T GetConfig<T>();

        /// <summary>
        /// Atualiza as configurações do dispositivo
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="config"></param>
        void SetConfig<T>(T config);
    }
}
