/*
 * Steering wheel device that accepts a serial port only after the device confirms its type through
 * a GetDeviceInfo request. The request and reply types used for this exchange are defined here,
 * along with small data types for button, hat and axis events.
 */
using PrileVik.Modules.DeviceData;

namespace PrileVik.Modules.Comm
{
    public class DeviceSteeringWheel : DeviceBase
    {
        /// <summary>
        /// Requires a serial connection, because the handshake callback is installed on it.
        /// </summary>
        public DeviceSteeringWheel(ConnectionDirectInput dinput, ConnectionSerial serial) : base(dinput, serial)
        {
            this.serial.ConnectRequest = ConnectRequest;
        }
        /// <summary>
        /// A null reply makes the type check throw, which Connect catches before it moves on to the
        /// next port.
        /// </summary>
        public bool ConnectRequest()
        {
            var request = new BrivotoRequestDTO() { Type = BrivotoRequestType.GetDeviceInfo };
            Info = SendRequest<BrivotoDeviceInfoDTO, BrivotoRequestDTO>(request);
            return Info.type == BrivotoDeviceType.SteeringWheel;
        }
    }

    /// <summary>
    /// Event payloads built by DeviceBase from DirectInput offsets.
    /// </summary>
    public class DeviceButtonData
    {
        public int Id { get; set; }
        public bool State { get; set; }
    }
    public class DeviceHatData
    {
        public int Id { get; set; }
        public int Value { get; set; }
    }

    public class DeviceAxisData
    {
        public int Id { get; set; }
        public int Value { get; set; }
    }
}
