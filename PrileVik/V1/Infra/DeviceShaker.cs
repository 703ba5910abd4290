/*
 * Drives a shaker through an audio connection, choosing which of two channels gets full level.
 * Constructors build default info and config, and the config-based ones pass through SetConfig.
 * SetConfig copies connection settings, resolves the port from the connection GUID via
 * DeviceConnectionAudio's device dictionary, then writes the channel mix. Writes are forwarded to
 * the connection, and lastData limits AxisValueChanged to values that changed. Connect and
 * Disconnect re-resolve the port before starting or stopping the connection.
 */
using PrileVik.V1.Domain.DTOs;
using PrileVik.V1.Domain.Interfaces;
using System;
using System.Collections.Generic;

namespace PrileVik.V1.Infra
{
    public class DeviceShaker : IDevice, IDisposable
    {
        private readonly IDeviceConnection<object> connection;
        private DeviceInfoDTO deviceInfo;
        /// <summary>
        /// Last value seen per channel; with four slots, channel indices above 3 throw
        /// IndexOutOfRangeException in Write.
        /// </summary>
        private readonly int[] lastData;
        public CommunicationStatus Status  => connection.Status;
        private static string TAG = "DeviceShaker";
        private DeviceShakerConfigDTO Config { get; set; }
        /// <summary>
        /// Rebuilt from Config on every read, so Config and Config.Connection must be set;
        /// assigning Info is not supported.
        /// </summary>
        public DeviceInfoDTO Info { 
            get {
                deviceInfo.DeviceName = Config.Name;
                deviceInfo.HardwareType = Config.Connection.Name;
                deviceInfo.Port = Config.Connection.Id.ToString();
                return deviceInfo; 
            } 
            set 
            {
                throw new NotSupportedException();
            } 
        }

        public event EventHandler<CommunicationStatus> StatusChanged;
        public event EventHandler<ButtonDataDTO> ButtonStateChanged;
        public event EventHandler<AxisDataDTO> AxisValueChanged;

        /// <summary>
        /// Unlike the other constructors, this one neither subscribes to status changes nor goes
        /// through SetConfig; it writes the channel mix directly and leaves Config empty.
        /// </summary>
        public DeviceShaker(IDeviceConnection<object> connection, ShakerType type)
        {
            this.connection = connection;
         
            // ChA puts level 100 on channel A and 0 on B, ChB the reverse; any other type writes
            // nothing.
            if (type == ShakerType.ChA)
            {
                connection.Write((int)ShakerChannel.ChA, 100);
                connection.Write((int)ShakerChannel.ChB, 0);
            }

            if (type == ShakerType.ChB)
            {
                connection.Write((int)ShakerChannel.ChA, 0);
                connection.Write((int)ShakerChannel.ChB, 100);
            }

            deviceInfo = new DeviceInfoDTO();

            Config = new DeviceShakerConfigDTO();

            lastData = new int[4];       
        }

        public DeviceShaker(IDeviceConnection<object> connection, DeviceShakerConfigDTO config)
        {
            deviceInfo = new DeviceInfoDTO();

            Config = new DeviceShakerConfigDTO();

            lastData = new int[4];

            this.connection = connection;

            this.connection.StatusChanged += Connection_StatusChanged;

            SetConfig(config);
        }

        /// <summary>
        /// Builds its own DeviceConnectionAudio and a config copied from connectionConfig, then
        /// follows the same path as the config constructor.
        /// </summary>
        public DeviceShaker(AudioConnectionConfigDTO connectionConfig, ShakerType shakerType)
        {
            DeviceConnectionAudio connection = new DeviceConnectionAudio()
            {
                Port = connectionConfig.Id.ToString(),
                DeviceName = connectionConfig.Name,
                Guid = connectionConfig.Guid,
            };

            DeviceShakerConfigDTO config = new DeviceShakerConfigDTO()
            {
                Type = shakerType,
                Name = connectionConfig.Name,
                Connection = new AudioConnectionConfigDTO()
                {
                    Gain = connectionConfig.Gain,
                    Guid = connectionConfig.Guid,
                    Id = connectionConfig.Id,
                    Name = connectionConfig.Name
                }
            };

            deviceInfo = new DeviceInfoDTO();

            Config = new DeviceShakerConfigDTO();

            lastData = new int[4];

            this.connection = connection;

            this.connection.StatusChanged += Connection_StatusChanged;

            SetConfig(config);
        }

        private void Connection_StatusChanged(object sender, CommunicationStatus e)
        {
            // Status is forwarded only while a config is held.
            if (Config != null)
                StatusChanged?.Invoke(this, e);
        }


        public void Connect()
        {
            PrileVik.Config.Log.Info(TAG, $"Conectando o dispositivo '{Config?.Name}'");
            // A null Port means the GUID was not found at the last lookup, so the audio device
            // list is re-enumerated before starting.
            if (connection.Port == null)
            {
                UpdatePort(true);
            }
            connection.Start();
            // Reports the connection's status right away, without waiting for the connection to
            // change it.
            StatusChanged?.Invoke(this, Status);
        }

        public void Disconnect()
        {            
            PrileVik.Config.Log.Info(TAG, $"Desconectando o dispositivo '{Config?.Name}'");
            UpdatePort();
            connection.Stop();
            StatusChanged?.Invoke(this, Status);
        }

        public void SendMessage(IDeviceMessage message)
        {
            throw new NotSupportedException();
        }

        public T SendRequest<T>(IDeviceMessage request)
        {
            throw new NotSupportedException();
        }

        public void Write(int[] values)
        {
            connection.Write(values);

            // With no listener, lastData is left unchanged, so values written meanwhile are
            // reported once someone subscribes and the next write differs from the stored ones.
            if (AxisValueChanged != null)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    var value = values[i];
                    if (lastData[i] != value)
                    {
                        lastData[i] = value;
                        AxisDataDTO axisValue = new AxisDataDTO() { Id = i, Value = value };
                        AxisValueChanged.Invoke(this, axisValue);
                    }
                }
            }
        }

        public void Write(int channel, int value)
        {
            connection.Write(channel, value);
            // Unlike the array overload, lastData is updated here whether or not anyone listens.
            if (lastData[channel] != value)
            {
                lastData[channel] = value;
                AxisValueChanged?.Invoke(this, new AxisDataDTO() { Id = channel, Value = value });
            }
        }

       
        public void Dispose()
        {
            connection.Dispose();
        }

        public T GetConfig<T>()
        {
            return (T)Convert.ChangeType(Config, typeof(T));
        }

        public void SetConfig<T>(T config)
        {
            // Order matters: the connection config, name and GUID are set before UpdatePort looks
            // the port up by that GUID, and the channel mix is written last.
            Config = config as DeviceShakerConfigDTO;
            if (config == null)
            {               
                return;
            }
            connection.SetConfig(Config.Connection);
            connection.DeviceName = Config.Connection.Name;
            connection.Guid = Config.Connection.Guid;
            UpdatePort();

            if (Config.Type == ShakerType.ChA)
            {
                connection.Write((int)ShakerChannel.ChA, 100);
                connection.Write((int)ShakerChannel.ChB, 0);
            }

            if (Config.Type == ShakerType.ChB)
            {
                connection.Write((int)ShakerChannel.ChA, 0);
                connection.Write((int)ShakerChannel.ChB, 100);
            }

        }

        /// <summary>
        /// Clears Port and sets it to the Id of the audio device whose GUID matches, e.g. an entry
        /// with Id 2 gives "2"; a missing or unknown GUID leaves Port null, which Connect takes as
        /// a cue to refresh.
        /// </summary>
        private void UpdatePort(bool refresh = false)
        {
            Dictionary<string, AudioConnectionConfigDTO> connectionsDic = DeviceConnectionAudio.GetConnectionsDic(refresh);
            connection.Port = null;
            if (Config?.Connection?.Guid != null)
            {
                if (connectionsDic.ContainsKey(Config?.Connection?.Guid))
                {
                    int port = connectionsDic[Config.Connection.Guid].Id;
                    connection.Port = port.ToString();
                }
            }

        }
    }
}
