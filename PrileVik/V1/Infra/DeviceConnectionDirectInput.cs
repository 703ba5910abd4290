/*
 * Reads a game controller through SharpDX DirectInput on a background task. Start launches a loop
 * that runs every 20 ms. While disconnected, the loop searches for a device whose instance name is
 * in connNames and acquires it. Once connected, it polls the device's buffered updates and raises
 * one DataChanged per update with the raw offset and value. Status changes are raised from the
 * Status setter, so both events fire on the background task's thread, and Stop cancels the loop
 * and waits for it to end.
 */
using PrileVik.V1.Domain.DTOs;
using PrileVik.V1.Domain.Interfaces;
using SharpDX.DirectInput;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PrileVik.V1.Infra
{
    public class DeviceConnectionDirectInput : IDeviceConnection<DirectInputDataDTO>
    {
		#region Methods
        private readonly DirectInput directInput;
        private Joystick joystick;
		private JoystickUpdate[] joyUpdate;
        private Task task;
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// The loop reads this field to choose its next step. Setting it through Status raises
        /// StatusChanged on every set, even when the value is unchanged.
        /// </summary>
        private CommunicationStatus status;
        private string deviceName = "";
        private readonly string[] connNames;

        public CommunicationStatus Status
		{
			get { return status; }
			set
			{
				status = value;
				StatusChanged?.Invoke(this, status);
			}
		}
        public string DeviceName
        {
            get { return deviceName; }
            set {  throw new NotSupportedException(); }
        }
        public string Port 
        {
            get { throw new NotSupportedException(); } 
            set { throw new NotSupportedException(); }
        }
        public string Guid { get; set; }
        public ConnectionRequest ConnectRequest
        {
            get { throw new NotSupportedException(); } 
            set { throw new NotSupportedException(); }
        }

        public event EventHandler<CommunicationStatus> StatusChanged;
		public event EventHandler<DirectInputDataDTO> DataChanged;
        private const string TAG = "DeviceConnectionDirectInput";

        public DeviceConnectionDirectInput(DirectInput directInput, string[] connNames)
        {
            this.directInput = directInput;
            this.connNames = connNames;
        }
        public void Start()
        {
            Config.Log.Info(TAG, "Iniciando a conexão do dispositivo DirectInput");
            // Only one loop runs at a time; a loop that has finished can be replaced by a new one.
            if (task == null || task.IsCompleted) {
                cancellationTokenSource = new CancellationTokenSource();
                task = Task.Run(() => { CommunicationTask(cancellationTokenSource.Token); });
            }
        }

		public void Stop()
        {
            Config.Log.Info(TAG, "Parando a conexão do dispositivo DirectInput");
            if (task != null && !task.IsCompleted) {
                cancellationTokenSource?.Cancel();
                // Waits for the loop to see the cancellation, which can take up to one 20 ms sleep
                // plus the current step, before the status is set.
                task?.Wait();
                cancellationTokenSource?.Dispose();
                task?.Dispose();

                task = null;

                // The joystick is kept, so the next Start finds the device again and reuses it.
                this.Status = CommunicationStatus.Disconnected;
            }
        }

        private void CommunicationTask(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested) {
                // For any status other than Disconnected or Connected, the loop only sleeps.
                switch (status) {
                    case CommunicationStatus.Disconnected:
                        if (FindJoy()) {
                            Status = CommunicationStatus.Connected;
						}
                        break;
                    case CommunicationStatus.Connected:
                        ReadJoy();
                        break;
                }
                Thread.Sleep(20);
			}
        }

        private bool FindJoy()
        {
            try {
                foreach (var device in directInput.GetDevices()) {
                    // The first matching device wins. Its name and product Guid are recorded even
                    // when a joystick is already open.
                    if (connNames.Contains(device.InstanceName)) {
                        deviceName = device.InstanceName;
                        Guid = device.ProductGuid.ToString();
                        if (joystick == null) {
                            joystick = new Joystick(directInput, device.InstanceGuid);
                            // The 128-entry buffer holds updates between polls, so GetBufferedData
                            // can return the changes made since the last read.
                            joystick.Properties.BufferSize = 128;
                            joystick.Acquire();
                        }
                        return true;
                    }
                }
            } catch (Exception ex) {
                // A failed scan or Acquire drops the joystick and reports no device, so the next
                // loop pass scans again.
                joystick?.Dispose();
                joystick = null;
                Config.Log.Error(TAG, "Erro ao tentar encontrar o dispositivo DirectInput: " + ex);
            }
            
            return false;
		}

        private void ReadJoy()
        {
            if (joystick != null)
            {
                try
                {
                    joystick.Poll();
                    joyUpdate = joystick.GetBufferedData();
                    foreach (var update in joyUpdate)
                    {
                        DirectInputDataDTO data = new DirectInputDataDTO() { Offset = update.RawOffset, Value = update.Value };
                        DataChanged?.Invoke(this, data);
                    }
                }
                catch (Exception ex)
                {
                    // A read failure drops the joystick and sets Disconnected, so the next pass of
                    // the loop goes back to FindJoy.
                    joystick.Dispose();
                    joystick = null;
                    Status = CommunicationStatus.Disconnected;
                    Console.WriteLine(ex.ToString());
                    Config.Log.Error(TAG, "Erro ao tentar ler dados do DirectInput: " + ex);
                }
            }
		}

        public void SendMessage(IDeviceMessage data)
        {
            Config.Log.Info(TAG, "Eviando dados da conexão do dispositivo DirectInput");
            throw new NotSupportedException();
        }
        public T SendRequest<T>(IDeviceMessage data)
        {
            Config.Log.Info(TAG, "Enviando requisição à conexão do dispositivo DirectInput");
            throw new NotSupportedException();
        }

        public void Write(int[] values)
        {
            throw new NotImplementedException();
        }

        public void Write(int channel, int value)
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
            // Stop runs first so the loop no longer touches the joystick. The DirectInput instance
            // passed to the constructor is disposed here as well.
            Stop();
            directInput.Dispose();
            joystick?.Dispose();
            task?.Dispose();
            cancellationTokenSource?.Dispose();
        }

        public T GetConfig<T>()
        {
            Config.Log.Info(TAG, "Obtendo configurações da conexão DirectInput");
            throw new NotSupportedException();
        }

        public void SetConfig<T>(T config)
        {
            Config.Log.Info(TAG, "Setando configurações da conexão DirectInput");
            throw new NotSupportedException();
        }
        #endregion
    }
}
