/*
 * Singleton for the shifter HID device that works like the handbrake one: SearchDevice connects or
 * drops the device, and each connection starts a background loop reading 7-byte reports. Reports
 * whose first byte is 0x01 carry 16 button bits in bytes 1 and 2. These bits are copied into
 * Input.Buttons, followed by one PropertyChanged for Input. ShiftInput is the buffer that holds
 * those button states.
 */
using HidApiWarpper;
using Prism.Mvvm;
using SimRaceTool.SDK;

namespace SimRaceTool.Desktop.Device
{
    internal class ShiftDevice : BindableBase
    {
        private static readonly Lazy<ShiftDevice> lazy = new(new ShiftDevice());
        public static ShiftDevice Instance { get { return lazy.Value; } }

        public ShiftInput Input { get; set; } = new ShiftInput();

        private ShiftDevice() { }

        /// <summary>
        /// The public setter skips the IsConnected notification, and assigning a different device
        /// ends any running read loop.
        /// </summary>
        public HidDevice? Device { get; set; }
        public bool IsConnected => Device != null;

        public void SearchDevice()
        {
            var device = DeviceHelper.FindDevice(4607, 36867, 1, 5);

            // 首次连接就读数据
            if (Device == null && device != null)
            {
                Device = device;
                RaisePropertyChanged("IsConnected");

                Read();
            }

            // 断开
            if (Device != null && device == null)
            {
                Device = null;
                RaisePropertyChanged("IsConnected");
            }
        }

        /// <summary>
        /// Reads from the device captured at entry and returns at once if none is set.
        /// </summary>
        public async void Read()
        {
            // The device is taken once: SearchDevice may clear Device while a read is under way, or
            // replace it on a replug, which starts its own loop; either ends this one.
            var device = Device;
            while (device != null && Device == device)
            {
                var buff = await Task.Run(() =>
                {
                    byte[] buff = new byte[7];
                    device.ReadTimeout(buff, 5000);
                    return buff;
                });

                if (buff[0] == 0x01)
                {
                    // Byte j holds buttons (j-1)*8 to (j-1)*8+7, lowest bit first, so bit 3 of
                    // byte 2 is button 11; the length check keeps a shorter Buttons array in
                    // range.
                    for (int j = 1; j < 3; j++)
                    {
                        for (int i = 0; i < 8; i++)
                        {
                            var button = (j - 1) * 8 + i;
                            if (button < Input.Buttons.Length)
                            {
                                bool pressed = (buff[j] & (1 << i)) != 0;
                                Input.Buttons[button] = pressed;
                            }
                        }
                    }

                    // Buttons are changed in place, so this is the only notification bindings get;
                    // it fires once per report even if no bit changed.
                    RaisePropertyChanged("Input");
                }
            }
        }
    }

    internal class ShiftInput
    {
        /// <summary>
        /// Sixteen entries, one for each bit of report bytes 1 and 2.
        /// </summary>
        public bool[] Buttons { get; set; } = new bool[16];
    }
}
