/*
 * Joins a DirectInput connection and a serial connection into one device object. Status changes
 * from both connections are re-raised through a single StatusChanged event. Raw DirectInput
 * changes are split by byte offset into axis, hat and button events. Connect and Disconnect start
 * and stop whichever connections were given. Requests always go through the serial side.
 */
using System;
using PrileVik.Modules.DeviceData;

namespace PrileVik.Modules.Comm
{
    /// <summary>
    /// Device contract used by the rest of the program; HatChanged is declared only on DeviceBase,
    /// so hat listeners need that type.
    /// </summary>
    public interface IDevice : IDisposable
    {
        ConnectionStatus StatusDinput { get; }
        ConnectionStatus StatusSerial { get; }
        BrivotoDeviceInfoDTO Info { get; }
        event EventHandler<ConnectionStatus> StatusChanged;
        event EventHandler<DeviceButtonData> ButtonChanged;
        event EventHandler<DeviceAxisData> AxisChanged;
        string Name { get; }
        void Connect();
        void Disconnect();
        TResponse SendRequest<TResponse, TRequest>(TRequest request);
    }

    public class DeviceBase : IDevice
    {
        /// <summary>
        /// Reads dinput without a null check, unlike Name.
        /// </summary>
        public ConnectionStatus StatusDinput => dinput.Status;

        public ConnectionStatus StatusSerial => serial.Status;

        public string Name => dinput?.Name;

        public string Port => serial?.Port;

        public BrivotoDeviceInfoDTO Info { get; protected set; }

        /// <summary>
        /// Both connections raise into this one event with the device as sender, so a listener
        /// cannot tell which connection changed.
        /// </summary>
        public event EventHandler<ConnectionStatus> StatusChanged;
        public event EventHandler<DeviceButtonData> ButtonChanged;
        public event EventHandler<DeviceAxisData> AxisChanged;
        public event EventHandler<DeviceHatData> HatChanged;

        protected readonly ConnectionDirectInput dinput;
        protected readonly ConnectionSerial serial;

        /// <summary>
        /// Offsets split the DirectInput data: bytes below 32 are axes, 32 to 47 are hats, and 48
        /// and above are buttons.
        /// </summary>
        protected int axisOffset;
        protected int buttonsOffset = 48;
        protected int hatOffset = 32;

        public DeviceBase(ConnectionDirectInput dinput, ConnectionSerial serial)
        {
            this.dinput = dinput;
            this.serial = serial;

            if (dinput != null)
            {
                dinput.StatusChanged += Connection_StatusChanged;
                dinput.DataChanged += Dinput_DataChanged;
            }

            if (serial != null)
            {
                serial.StatusChanged += Connection_StatusChanged;
            }
        }

        public void Connect()
        {
            dinput?.Start();
            serial?.Start();
        }

        public void Disconnect()
        {
            dinput?.Stop();
            serial?.Stop();
        }

        public TResponse SendRequest<TResponse, TRequest>(TRequest request)
        {
            // Needs a serial connection; the DirectInput side takes no part in requests.
            return serial.SendRequest<TResponse, TRequest>(request);
        }

        /// <summary>
        /// Only detaches the handlers; it does not stop either connection, so call Disconnect first
        /// if they should end.
        /// </summary>
        public void Dispose()
        {
            if (dinput != null)
            {
                dinput.StatusChanged -= Connection_StatusChanged;
                dinput.DataChanged -= Dinput_DataChanged;
            }

            if (serial != null)
            {
                serial.StatusChanged -= Connection_StatusChanged;
            }
        }

        private void Connection_StatusChanged(object sender, ConnectionStatus e)
        {
            this.StatusChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Axes and hats are four bytes apart and buttons one byte apart: offset 8 gives axis 2,
        /// offset 36 gives hat 1, and offset 50 gives button 2.
        /// </summary>
        private void Dinput_DataChanged(object sender, DirectInputData e)
        {
            if (e.Offset < hatOffset)
            {
                DeviceAxisData axisData = new DeviceAxisData()
                {
                    Id = e.Offset / 4,
                    Value = e.Value
                };
                AxisChanged?.Invoke(this, axisData);
            }
            else if (e.Offset < buttonsOffset)
            {
                DeviceHatData hatData = new DeviceHatData()
                {
                    Id = (e.Offset - hatOffset) / 4,
                    Value = e.Value
                };
                HatChanged?.Invoke(this, hatData);

            }
            else if (e.Offset >= buttonsOffset)
            {
                // A button counts as pressed only when its value is exactly 0x80.
                DeviceButtonData buttonData = new DeviceButtonData()
                {
                    Id = e.Offset - buttonsOffset,
                    State = e.Value == 0x80
                };
                ButtonChanged?.Invoke(this, buttonData);
            }
        }
    }
}
