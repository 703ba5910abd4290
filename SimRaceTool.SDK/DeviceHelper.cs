/*
 * Finds a connected HID device by vendor and product id whose usage page and usage also match. It
 * returns null when the search finds nothing or no device matches.
 */
using HidApiWarpper;

namespace SimRaceTool.SDK
{
    public class DeviceHelper
    {
        public static HidDevice FindDevice(int vid, int pid, int usagePage = 0x01, int usage = 0x04)
        {
            HidDevice device = null;
            var devices = HidDeviceManager.GetManager().SearchDevices(vid, pid);
            if (devices.Count == 0)
            {
                return device;
            }

            foreach (var dev in devices)
            {
                if (dev == null)
                {
                    continue;
                }

                // Every non-null device found is connected before its usage is checked, including
                // ones that then fail to match.
                if (!dev.IsConnected)
                {
                    dev.Connect();
                }

                // The loop never breaks, so when several devices match, the last one in the list
                // is returned.
                if (dev.Usage == usage && dev.UsagePage == usagePage)
                {
                    device = dev;
                }
            }

            return device;
        }
    }
}
