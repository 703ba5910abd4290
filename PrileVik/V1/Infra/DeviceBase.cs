/*
 * Combines an optional DirectInput-style input connection and an optional serial message
 * connection into one device. The constructor subscribes to the connections' events. Input updates
 * arrive in Dinput_DataChanged, are split by raw offset into axis or button events, and are raised
 * again from this device. Status changes from either connection are raised again as this device's
 * combined Status. Connect and Disconnect start and stop whichever connections exist, messages and
 * requests go only through the serial one, and Dispose removes the handlers before disposing the
 * connections.
 */
using PrileVik.V1.Domain.DTOs;
using PrileVik.V1.Domain.Interfaces;
using System;

namespace PrileVik.V1.Infra
{
    public class DeviceBase : IDevice
    {
        private const string TAG = "DeviceBase";

        #region Properties
        public DeviceInfoDTO Info { get; set; }
        /// <summary>
        /// When both connections exist the serial status wins, so a status event coming from the
        /// input connection still reports the serial connection's status.
        /// </summary>
        public CommunicationStatus Status
        {
            get
            {
                if (serial != null)
                    return serial.Status;
                else if (dinput != null)
                    return dinput.Status;
                else
                    return CommunicationStatus.Disconnected;
            }
        }
        #endregion

        protected int axisOffset = 0;
        /// <summary>
        /// Raw offsets below this value are axes and offsets at or above it are buttons; a button
        /// reading equal to buttonPressed counts as pressed, and any other value counts as
        /// released.
        /// </summary>
        protected int buttonsOffset = 48;
        protected int buttonPressed = 128;

        protected readonly IDeviceConnection<DirectInputDataDTO> dinput;
        protected readonly IDeviceConnection<IDeviceMessage> serial;

        #region Events
        public event EventHandler<CommunicationStatus> StatusChanged;
        public event EventHandler<ButtonDataDTO> ButtonStateChanged;
		public event EventHandler<AxisDataDTO> AxisValueChanged;
        #endregion

        #region Methods
        /// <summary>
        /// Either connection may be null. Only the connections that are given get handlers, and the
        /// same status handler serves both.
        /// </summary>
        public DeviceBase(IDeviceConnection<DirectInputDataDTO> dinput = null, IDeviceConnection<IDeviceMessage> serial = null)
        {
            this.dinput = dinput; 
            this.serial = serial;

            if (this.dinput != null) {
				this.dinput.StatusChanged += Connection_StatusChanged;
				this.dinput.DataChanged += Dinput_DataChanged;
            }

            if (this.serial != null) {
                this.serial.StatusChanged += Connection_StatusChanged;
            }

            this.Info = new DeviceInfoDTO();
        }

        /// <summary>
        /// The status carried by the event is ignored and the combined Status is read again. The
        /// input connection's name is copied into Info first, so listeners see it when the event
        /// fires.
        /// </summary>
        private void Connection_StatusChanged(object sender, CommunicationStatus e)
        {
            if (dinput != null)
                this.Info.DeviceName = dinput.DeviceName;
            StatusChanged?.Invoke(this, Status);
        }

        private void Dinput_DataChanged(object sender, DirectInputDataDTO e)
        {
            // Axis offsets are four apart, so offset 8 becomes axis 2.
            if (e.Offset < buttonsOffset) {
                AxisDataDTO axis = new AxisDataDTO() {
                    Id = e.Offset / 4,
					Value = e.Value
				};
                AxisValueChanged?.Invoke(this, axis);
            }

            // Button 2 sits at offset 50: a value of 128 reports it pressed and 0 reports it
            // released. The two tests don't overlap, so each update goes to exactly one of the two
            // events.
            if (e.Offset >= buttonsOffset) {
                ButtonDataDTO button = new ButtonDataDTO {
                    Id = e.Offset - buttonsOffset,
                    State = e.Value == buttonPressed
                };
                ButtonStateChanged?.Invoke(this, button);
            }
		}

        public void Connect()
        {
            Config.Log.Info(TAG, "Conectando dispositivo");
            // The input connection starts before the serial one, and absent connections are
            // skipped.
            dinput?.Start();
            serial?.Start();
        }

        public void Disconnect()
        {
            Config.Log.Info(TAG, "Desconectando dispositivo");
            dinput?.Stop();
            serial?.Stop();
        }

        public void SendMessage(IDeviceMessage data)
        {
            Config.Log.Info(TAG, "Eviando dados ao dispositivo");
            // This needs a serial connection, because the input connection isn't used for
            // messages.
            serial.SendMessage(data);
        }

        public T SendRequest<T>(IDeviceMessage request)
        {
            Config.Log.Info(TAG, "Eviando requisição ao dispositivo");
            return serial.SendRequest<T>(request);
        }

        public virtual void Write(int[] values)
        {
            throw new NotImplementedException();
        }

        public virtual void Write(int channel, int value)
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
            // Handlers are removed before each Dispose, so a connection being disposed can no
            // longer call back into this device.
            if (dinput != null) {
				this.dinput.StatusChanged -= Connection_StatusChanged;
				this.dinput.DataChanged -= Dinput_DataChanged;
                this.dinput.Dispose();
            }

            if (serial != null) {
                this.serial.StatusChanged -= Connection_StatusChanged;
                this.serial.Dispose();
            }
        }

        public T GetConfig<T>()
        {
            Config.Log.Info(TAG, "Obtendo configurações do dispositivo");
            throw new NotImplementedException();
        }

        public void SetConfig<T>(T config)
        {
            Config.Log.Info(TAG, "Setando configurações do dispositivo");
            throw new NotImplementedException();
        }
        #endregion
    }
}
