using HidApiWarpper;

namespace SimRaceTool.SDK
{
    public partial class DeviceFilter
    {
        public int VID;
        public int PID;
        public bool IsBootMode;
    }

    public class DeviceHelper
    {
        /// <summary>
        /// 查找指定VID和PID的已连接设备
        /// </summary>
        public static HidDevice? FindDevice(int vid, int pid, int usagePage = 0x0001, int usage = 0x0004)
        {
            HidDevice? deviceInfo = default;
            var   manager = HidApiWarpper.HidDeviceManager.GetManager();
            var deviceInfos = manager.SearchDevices(vid, pid);

            // Returns null when nothing is found.
            if (deviceInfos.Count == 0)
            {
                return deviceInfo;
            }

            foreach (var hidDeviceInfo in deviceInfos)
            {
                if(hidDeviceInfo != null)
                {
                    if(hidDeviceInfo.IsConnected == false)
                    {
                        // Every device found is connected, including ones whose usage does not
                        // match, so the returned device is already connected.
                        hidDeviceInfo.Connect();
                    }

                    // When several devices match, the last one in the list is returned.
                    if ( hidDeviceInfo.Usage == usage && hidDeviceInfo.UsagePage == usagePage)
                    {
                        deviceInfo = hidDeviceInfo;
                    }
                }
            }

            return deviceInfo;
        }
    }
}
