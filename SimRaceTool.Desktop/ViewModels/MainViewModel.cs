/*
 * Drives device polling for the app. Once a base connects outside boot mode, it reads each
 * settings block and starts a one-second timer that keeps requesting input and state. A handbrake
 * newly seen in the motor state triggers reads of its mode and data. On disconnect the timer stops
 * and the handbrake flag clears.
 */
using SimRaceTool.SDK;

namespace SimRaceTool.Desktop.ViewModels
{
    internal class MainViewModel
    {
        /// <summary>
        /// The last seen handbrake connection, used to read mode and data only on the change from
        /// absent to present.
        /// </summary>
        private bool IsHandbrakeConnected = false;
        /// <summary>
        /// Fires every second on a pool thread while started, asking the device for input and
        /// state.
        /// </summary>
        public readonly System.Timers.Timer StateTimer = new(1000);

        public MainViewModel()
        {
            StateTimer.Elapsed += (o, e) =>
            {
                DeviceManager.Instance.StartOriginalInput();
                DeviceManager.Instance.ReadDeviceState();
            };
            StateTimer.AutoReset = true;
            StateTimer.Enabled = true;
            // Enabled followed by Stop leaves the timer configured but idle until a connection
            // starts it.
            StateTimer.Stop();
            DeviceManager.Instance.DeviceConnectionChanged += DeviceConnectionChanged;
            DeviceManager.Instance.DevicePropertyChanged += DevicePropertyChanged;
        }

        private void DevicePropertyChanged(DeviceProperty property)
        {
            if (property == DeviceProperty.MOTOR_STATE)
            {
                var state = DeviceManager.Instance.GetMotorState();
                if (state != null)
                {
                    // Any code above 0 counts here. Reads happen only on the false-to-true edge,
                    // so each attachment is read once.
                    bool connected = state.HandbrakeConnection > 0;
                    if (connected && !IsHandbrakeConnected)
                    {
                        DeviceManager.Instance.ReadHandbrakeMode();
                        DeviceManager.Instance.ReadHandbrakeData();
                    }
                    IsHandbrakeConnected = connected;
                }
            }
        }

        private async void DeviceConnectionChanged(DeviceConnectionState state)
        {
            switch (state)
            {
                case DeviceConnectionState.CONNECTED:
                    // In boot mode nothing is read and the timer stays stopped.
                    if (!DeviceManager.Instance.IsBootMode)
                    {
                        await Task.Delay(1000);
                        // A device gone within that second gets no reads and no polling.
                        if (!DeviceManager.Instance.IsMotorConnected)
                        {
                            break;
                        }
                        DeviceManager.Instance.StartOriginalInput();
                        DeviceManager.Instance.ReadDeviceState(); // 获取设备状态
                        DeviceManager.Instance.ReadMotorData(); // 获取电机数据
                        DeviceManager.Instance.ReadPedalsData(); //  获取踏板数据
                        DeviceManager.Instance.ReadButtonLighting(); //  获取指示灯数据
                        DeviceManager.Instance.ReadRpmLighting(); //  获取转速灯数据
                        DeviceManager.Instance.ReadRpmThreshold(); //  获取转速灯阈值
                        StateTimer.Start();
                    }
                    break;
                case DeviceConnectionState.DISCONNECTED:
                    StateTimer.Stop();
                    // A handbrake still attached on reconnect counts as newly connected.
                    IsHandbrakeConnected = false;
                    break;
            }
        }
    }
}
