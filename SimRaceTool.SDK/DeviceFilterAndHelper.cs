/*
 * Holds a VID/PID filter with a boot-mode flag, and a helper that searches HID devices by VID and
 * PID, connects them and picks one by usage page and usage.
 */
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
            HidDevice? device = default;
            var devices = HidDeviceManager.GetManager().SearchDevices(vid, pid);

            if (devices.Count == 0)
            {
                return device;
            }

            // Each non-null candidate is connected if needed before its usage and usage page are
            // compared; a later match overwrites an earlier one, so the last match is returned, or
            // null if none matches.
            foreach (var candidate in devices)
            {
                if(candidate != null)
                {
                    if(candidate.IsConnected == false)
                    {
                        candidate.Connect();
                    }

                    if ( candidate.Usage == usage && candidate.UsagePage == usagePage)
                    {
                        device = candidate;
                    }
                }
            }

            return device;
        }
    }
}
