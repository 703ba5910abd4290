/*
 * Singleton that looks for the handbrake HID device on demand. Once the device connects, a
 * background loop reads 7-byte reports and publishes a 16-bit Value from bytes 2 and 3 of each
 * report whose first byte is 0x01. SearchDevice is the only place the device is set or cleared,
 * and each new connection starts its own read loop.
 */
using Prism.Mvvm;
using SimRaceTool.SDK;
using System;
using System.Threading.Tasks;

namespace SimRaceTool.Desktop.Device
{
    internal class HandbrakeDevice: BindableBase
    {
        /// <summary>
        /// The instance is passed in already built, so it is created when the class is initialized,
        /// not on the first Instance access.
        /// </summary>
        private static readonly Lazy<HandbrakeDevice> lazy =
        new Lazy<HandbrakeDevice>(new HandbrakeDevice());

        public static HandbrakeDevice Instance { get { return lazy.Value; }}

        private HandbrakeDevice() { }

        private  HidApiWarpper.HidDevice? Device { get; set; }
        public bool IsConnected=> Device != null;
        public int Value { get; set; }

        public void SearchDevice()
        {
            // A null result counts as disconnected in the two checks below.
            var device = DeviceHelper.FindDevice(4607, 42753, 1, 4);

            // 首次连接就读数据
            if (device != null && Device == null)
            {
                Device = device;
                RaisePropertyChanged("IsConnected");

                Read();
            }

            // 断开
            if (device == null && Device != null)
            {
                Device = null;
                RaisePropertyChanged("IsConnected");
            }
        }

        private async void Read()
        {
            // The device is taken once: SearchDevice may clear Device while a read is under way, or
            // replace it on a replug, which starts its own loop; either ends this one.
            var device = Device;
            while (device != null && Device == device)
            {
                var buff = await Task.Run(() =>
                {
                    byte[] buff = new byte[7];
                    // Blocks a pool thread for up to 5000 ms and ignores the read result; a report
                    // that never arrives leaves byte 0 at zero, so the check below skips it.
                    device.ReadTimeout(buff, 5000);
                    return buff;
                });

                if (buff[0] == 0x01)
                {
                    // Value is a plain property, so the notification is raised by hand; on a
                    // little-endian machine bytes 0x02, 0x01 give 258.
                    Value = BitConverter.ToUInt16(buff, 2);
                    RaisePropertyChanged("Value");
                }
            }
        }
    }
}
