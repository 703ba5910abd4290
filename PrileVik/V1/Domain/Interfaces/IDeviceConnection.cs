using System;

namespace PrileVik.V1.Domain.Interfaces
{

    /// <summary>
    /// Handshake run after the connection opens; true accepts the device.
    /// </summary>
    public delegate bool ConnectionRequest();
    /*
     * Interface base para a comunicacao com um dispositivo.
     */
    public interface IDeviceConnection<DeviceData> : IDisposable
    {
        /// <summary>
        /// Estado da conexão com o dispositivo
        /// </summary>
        CommunicationStatus Status { get; }

        /// <summary>
        /// Nome do dispositivo
        /// </summary>
        string DeviceName { get; set; }

        /// <summary>
        /// Porta de comunicação do dispositivo
        /// </summary>
        string Port { get; set; }

        /// <summary>
        /// GUID de comunicação do dispositivo
        /// </summary>
        string Guid { get; set; }

        /// <summary>
        /// Chamado quando o conteúdo recebido do dispositivo é alterado
        /// </summary>
        event EventHandler<DeviceData> DataChanged;

        /// <summary>
        /// Chamado quando o estado da conexão é alterado
        /// </summary>
        event EventHandler<CommunicationStatus> StatusChanged;

        /// <summary>
        /// Inicia a conexão com o dispositivo 
        /// </summary>
        void Start();

        /// <summary>
        /// Para a conexão com o dispositivo 
        /// </summary>
        void Stop();
        /// <summary>
        /// Escreve no dispositivo
        /// </summary>
        /// <param name="values"></param>
        void Write(int[] values);
        /// <summary>
        /// Escreve no canal específico do dispositivo
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="value"></param>
        void Write(int channel, int value);

        /// <summary>
        /// A mensagem enviada é do tipo IDeviceMessage
        /// O connectionPort seleciona o canal de comunicação que ira usar para enviar a mensagem
        /// </summary>
        /// <param name="data"></param>
        void SendMessage(IDeviceMessage data);

        /// <summary>
        /// Envia uma requisição e retorna a resposta
        /// </summary>
        /// <typeparam name="T">Tipo da resposta</typeparam>
        /// <param name="request"></param>
        /// <returns></returns>
        T SendRequest<T>(IDeviceMessage request);

        /// <summary>
        /// Checks the device right after the port opens.
        /// </summary>
        ConnectionRequest ConnectRequest { get; set; }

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
        /// <param name="config">A configuração</param>
        void SetConfig<T>(T config);
    }
}
