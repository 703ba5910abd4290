/*
 * Drives audio output devices as two-channel sine-wave shakers and tracks which output devices are
 * present. Each instance owns a sine generator fed through a panner. Write stores frequency, gain
 * and per-channel levels, and UpdateProviders turns them into pan and volume, while Start opens a
 * WaveOutEvent player on the device whose index is held in Port. Static state is shared by all
 * instances: the first constructor hooks a shared timer whose ticks rescan the devices, keep a
 * snapshot of their names, refresh the status of every registered instance and raise the static
 * ConnectionChanged and ConnectionModified events. Static helpers map between Guids, ports and
 * names and build shaker devices for the scanned connections.
 */
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using PrileVik.V1.Domain.DTOs;
using PrileVik.V1.Domain.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;


namespace PrileVik.V1.Infra
{
    public class DeviceConnectionAudio : IDeviceConnection<object>
    {
        #region Properties
        /// <summary>
        /// Holds the last device scan. Each entry's Id equals its index in this list and is also
        /// used as the Port string.
        /// </summary>
        private static List<AudioConnectionConfigDTO> detectedConnections;
        /// <summary>
        /// Holds every instance that has been constructed and not yet disposed, so the timer can
        /// refresh its status.
        /// </summary>
        private static List<DeviceConnectionAudio> createdConnections;
        private static List<string> detectedConnectionsGuids;
        /// <summary>
        /// Name snapshot that is compared index by index against later scans to spot a device whose
        /// name has changed.
        /// </summary>
        private static List<string> detectedConnectionsNames;
        private static bool timerRunning = false;
        /// <summary>
        /// Holds the count from the previous tick. It is -1 until the first tick, so that first
        /// tick raises no change events.
        /// </summary>
        private static int lastConnectionsCount = -1;
        /// <summary>
        /// Holds the highest count seen so far; it only grows. The name comparison runs only when a
        /// scan returns to this count.
        /// </summary>
        private static int maxConnectionsCount;
        private readonly SineWaveProvider sineProvider;
        private readonly PanningSampleProvider panProvider;
        private IWavePlayer player;
        private float gain;
        private float chA;
        private float chB;

        public CommunicationStatus Status
        {
            get
            {
                // Reports Unplugged when the Guid is missing from the latest scan or Port is null,
                // and Disconnected when the device is known but no player is playing.
                if (!detectedConnectionsGuids.Contains(Guid))
                    return CommunicationStatus.Unplugged;

                if (Port == null)
                    return CommunicationStatus.Unplugged;

                if (player == null)
                    return CommunicationStatus.Disconnected;

                if (player.PlaybackState != PlaybackState.Playing)
                    return CommunicationStatus.Disconnected;

                return CommunicationStatus.Connected;
            }
        }
        public AudioConnectionConfigDTO Config {get;set;}
        public string DeviceName { get; set; }
        public string Port { get; set; }
        public string Guid { get; set; }
        public ConnectionRequest ConnectRequest { get; set; }

        public event EventHandler<object> DataChanged;
        public event EventHandler<CommunicationStatus> StatusChanged;
        public static event EventHandler ConnectionChanged;
        public static event EventHandler<string> ConnectionModified;
        private const string TAG = "DeviceConnectionAudio";
        #endregion
        #region Methods
        public DeviceConnectionAudio()
        {
            sineProvider = new SineWaveProvider(44100);
            panProvider = new PanningSampleProvider(sineProvider);

            // Only the first instance creates the static lists and attaches the timer handler.
            // GetConnections depends on the Guid list created here.
            if (!timerRunning) {
                detectedConnectionsGuids = new List<string>();
                detectedConnectionsNames = new List<string>();
                createdConnections = new List<DeviceConnectionAudio>();
                PrileVik.Config.Timers.connectionsTimer.Tick += ConnectionsTimer_Tick;
                timerRunning=true;
            }

            createdConnections.Add(this);
        }

        public void SendMessage(IDeviceMessage data)
        {
            PrileVik.Config.Log.Info(TAG, "Eviando dados da conexão do dispositivo de áudio");
            throw new NotImplementedException();
        }

        public T SendRequest<T>(IDeviceMessage request)
        {
            PrileVik.Config.Log.Info(TAG, "Enviando requisição à conexão do dispositivo de áudio");
            throw new NotImplementedException();
        }

        public void Start()
        {
            PrileVik.Config.Log.Info(TAG, $"Iniciando a conexão do dispositivo de áudio '{Config?.Name}'");
            
            // A player is created only when none exists. After Stop clears it, a later Start
            // builds a new one on the same Port.
            if (player == null && Port != null) {
                player = new WaveOutEvent()
                {
                    NumberOfBuffers = 2,
                    DesiredLatency = 100,
                    DeviceNumber = int.Parse(Port)
                };

                try {
                    player?.Init(panProvider.ToWaveProvider());
                } catch (Exception ex) {
                    PrileVik.Config.Log.Error(TAG, "Erro ao tentar iniciar a conexão: " + ex);
                    player?.Dispose();
                    player = null;
                    Port = null;
                    return;
                }
            }
            
            player?.Play();
            
            // Start blocks the caller for 150 ms, so a device that stops playback straight away is
            // noticed and released the same way as a failed Init.
            Thread.Sleep(150);
            if ( player != null  && player.PlaybackState == PlaybackState.Stopped) {
                player.Dispose();
                player = null;
                Port = null;
                return;
            }
        }

        public void Stop()
        {
            PrileVik.Config.Log.Info(TAG, $"Parando a conexão do dispositivo de áudio '{Config?.Name}'");

            // Port is kept, so a later Start can reopen the same device.
            if (player == null)
                return;

            player.Dispose();
            player = null;
        }

        public void Write(int[] values)
        {
            // The array index is the channel number, so values[0] is written to channel 0, and so
            // on.
            for (int i = 0; i < values.Length; i++) {
				Write(i, values[i]);
			}
        }

        public void Write(int channel, int value)
        {
            // Each input is expected on 0..100. Gain is mapped onto 0..Config.Gain, or 0..1 when
            // there is no config, and each channel level is mapped onto 0..1. An unknown channel
            // only reapplies the stored values.
            switch ((ShakerChannel) channel) {
				case ShakerChannel.Frequency:
					sineProvider.Frequency = Math.Map(value, 0, 100, 0, 100);
					break;

				case ShakerChannel.Gain:
					gain = (float)Math.Map(value, 0, 100, 0, Config?.Gain ?? 1);
					break;

				case ShakerChannel.ChA:
					chA = (float)Math.Map(value, 0, 100, 0, 1);
						break;

				case ShakerChannel.ChB:
					chB = (float)Math.Map(value, 0, 100, 0, 1);
					break;
			}

			UpdateProviders(gain, chA, chB);
        }

        public T GetConfig<T>()
        {
			PrileVik.Config.Log.Info(TAG, $"Obtendo configurações da conexão do dispositivo de áudio '{Config?.Name}'");
			return (T)Convert.ChangeType(Config, typeof(T));
        }

        public void SetConfig<T>(T config)
        {
			Config = (config as AudioConnectionConfigDTO);
        }

        /// <summary>
        /// Pan goes to +1 when only chA is on and to -1 when only chB is on; with both on it is chA
        /// minus chB. For example, chA 0.8 and chB 0.3 give pan 0.5 and volume 0.8 × gain. When
        /// both are zero, pan is left at +1 and volume is 0.
        /// </summary>
        public void UpdateProviders(float gain, float chA, float chB)
        {
            if (chB == 0) {
                panProvider.Pan = 1f;
			} else if (chA == 0) {
                panProvider.Pan = -1f;
			} else {
                panProvider.Pan = chA - chB;
			}

            float maxValue = chA > chB ? chA : chB;

            // A zero frequency forces silence whatever the channel levels are.
            if (sineProvider.Frequency == 0) {
                sineProvider.Volume = 0;
            } else {
                sineProvider.Volume = maxValue * gain;
            }
		}

        public void UpdateStatus()
        {
            StatusChanged?.Invoke(this, Status);
        }

        /// <summary>
        /// Builds a temporary connection and shaker on the given device index, writes gain and
        /// frequency 50, plays for time milliseconds, then disconnects and disposes both.
        /// </summary>
        public static async Task Test(int connectionId, ShakerType type, int time)
        {
			PrileVik.Config.Log.Info(TAG, "Testando a conexão do dispositivo de áudio");

            DeviceConnectionAudio connection = new DeviceConnectionAudio();
            DeviceShaker shaker = new DeviceShaker(connection, type);

            connection.Port = connectionId.ToString();

            shaker.Write((int)ShakerChannel.Gain, 50);
            shaker.Write((int)ShakerChannel.Frequency, 50);
            shaker.Connect();

            await Task.Delay(time);

            shaker.Disconnect();

            connection.Dispose();
            shaker.Dispose();
        }
        #endregion


        #region Static Methods
        private static void ConnectionsTimer_Tick(object sender, EventArgs e)
        {
            // Every tick rescans the devices, which replaces both the cached list and the Guid
            // list.
            detectedConnections = GetConnections(true);
            
            //Quando iniciador, ou quando passa do máximo de conexões, atribui todas as conexões a lista de nomes
            if (detectedConnections.Count > maxConnectionsCount) {
                detectedConnectionsNames.Clear();
                foreach (AudioConnectionConfigDTO item in detectedConnections) {
                    PrileVik.Config.Log.Info(TAG, $"Conexão detectada [{item.Id}: {item.Name} ({item.Guid})]");
                    detectedConnectionsNames.Add(item.Name);
                }
            }

            //Quando muda alguma coisa, atualiza as portas na UI
            if (lastConnectionsCount >= 0 && lastConnectionsCount != detectedConnections.Count) {

                // Any change in the count refreshes every registered instance, because a removed
                // device turns its instances Unplugged.
                foreach (DeviceConnectionAudio createdConnection in createdConnections) {
                    createdConnection.UpdateStatus();
                }

                //Se realmente modificou algum o nome das conexões
                if (detectedConnections.Count == maxConnectionsCount) {
                    // Example: with three devices, one is unplugged (count 2, so no comparison
                    // runs), then a different device is plugged in. The count is back at 3, so the
                    // first index whose name differs raises ConnectionModified with the old name,
                    // and the snapshot is rebuilt.
                    for (int i = 0; i < detectedConnections.Count; i++) {
                        AudioConnectionConfigDTO detected = detectedConnections[i];
                        if (detected.Name != detectedConnectionsNames[i]) {
                            PrileVik.Config.Log.Info(TAG, $"Conexão modificada: {detected.Id}: {detected.Name} ({detected.Guid})");
                            ConnectionModified?.Invoke(null, detectedConnectionsNames[i]);
                            //Atualiza a lista de nomes
                            detectedConnectionsNames.Clear();
                            foreach (var item in detectedConnections) {
                                detectedConnectionsNames.Add(item.Name);
                            }
                        }
                    }
                }

                //Sobe evento para atualizar conexões na UI
                ConnectionChanged?.Invoke(null, EventArgs.Empty);
            }

            lastConnectionsCount = detectedConnections.Count;
            maxConnectionsCount = System.Math.Max(maxConnectionsCount, lastConnectionsCount);
        }

        public static List<AudioConnectionConfigDTO> GetConnections(bool refresh = false)
        {
            
            // Without refresh the cached scan is returned unchanged. A refresh replaces the list
            // object, so a list obtained earlier keeps the old entries.
            if (detectedConnections == null || refresh) {
                detectedConnections = new List<AudioConnectionConfigDTO>();
                detectedConnectionsGuids.Clear();

                int id = 0;
                foreach (var connection in DirectSoundOut.Devices) {
                    // Ids count only the devices kept by this filter, so each Id stays equal to
                    // the entry's index in the list.
                    if (connection.ModuleName != "") {
                        var config = new AudioConnectionConfigDTO() {
                            Id = id,
                            Name = connection.Description,
                            Guid = connection.Guid.ToString()
                        };
                        detectedConnections.Add(config);
                        detectedConnectionsGuids.Add(config.Guid);
                        id++;
                    }
                }
            }

            return detectedConnections;
        }

        public static string GetPort(string guid)
        {
            PrileVik.Config.Log.Info(TAG, "Buscando portas de conexões");

            // Searches the cached scan and returns null when no entry has this Guid.
            foreach (var conn in GetConnections(false)) {
                if (conn.Guid == guid) {
                    return conn.Id.ToString();
                }
            }

            return null;
        }

        public static string GetGuid(string port)
        {
            PrileVik.Config.Log.Info(TAG, "Buscando Guid");
    
            if (port == null)
                return null;

            var id = int.Parse(port);
            // The port is the Id, which is also the index in the last scan. A port past its end,
            // left by a device since removed, gives null.
            return id < detectedConnections.Count ? detectedConnections[id].Guid : null;
        }
    
        public static string[] GetConnectionsNames()
        {
			PrileVik.Config.Log.Info(TAG, $"Atribuido o nome das conexões de áudio");

			var connections = GetConnections(false);

            List<string> result = new List<string>();
            foreach (var conn in connections) {
                result.Add(conn.Name);
            }

            return result.ToArray();
        }

        public static Dictionary<string, AudioConnectionConfigDTO> GetConnectionsDic(bool refresh = false)
        {
            Dictionary < string, AudioConnectionConfigDTO> connectionsDic= new Dictionary<string, AudioConnectionConfigDTO>();
            List<AudioConnectionConfigDTO> connections = GetConnections(refresh);

            for (int i = 0; i < connections.Count; i++) {
                AudioConnectionConfigDTO conn = connections[i];
                // When Guids repeat, the first entry is kept.
                if (!connectionsDic.ContainsKey(conn.Guid)) {
                    connectionsDic.Add(conn.Guid, conn);
                }
			}
            return connectionsDic;
		}
        public void Dispose()
        {
            // Removing the instance from the registry stops timer ticks from refreshing its
            // status.
            player?.Dispose();
            createdConnections.Remove(this);
        }
        #endregion

        #region Devices
        public static IDevice[] GetDevices()
        {
            PrileVik.Config.Log.Info(TAG, "Atribuindo as conexões identificadas como 'Shaker' na lista de dispositivos de áudio");

            List<IDevice> devices = new List<IDevice>();

            // Searches the cached scan. The first connection whose name contains any configured
            // name yields a ChA and a ChB shaker and ends the search, so at most two devices are
            // returned, and none when nothing matches.
            var connections = GetConnections();
            var searchForNames = new List<string>(PrileVik.Config.Connections.ShakerBrivotoApp);

            foreach(var conn in connections) {

                foreach (var name in searchForNames) {
					if (conn.Name.Contains(name)) {
						devices.Add(new DeviceShaker(conn, ShakerType.ChA));
			            devices.Add(new DeviceShaker(conn, ShakerType.ChB));
                        return devices.ToArray();
					}
				}
			}

			return devices.ToArray();
        }

        public static IDevice[] GetAllDevices()
        {
            List<IDevice> devices = new List<IDevice>();
            var connections = GetConnections(false);

            foreach (var conn in connections) {
                // Creates two shakers per connection, one for each channel, with no name
                // filtering.
                devices.Add(new DeviceShaker(conn, ShakerType.ChA));
                devices.Add(new DeviceShaker(conn, ShakerType.ChB));
			}

            return devices.ToArray();
        }
        #endregion
    }
}
