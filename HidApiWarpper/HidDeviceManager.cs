/*
 * Keeps one shared manager that initialises the native library in its static constructor, turns
 * each native enumeration list into HidDevice objects, and records every list so the finalizer can
 * free them all before calling hid_exit.
 */
using System.Runtime.InteropServices;

namespace HidApiWarpper;

public class HidDeviceManager
{
    public static HidDeviceManager GetManager()
    {
        return lazy.Value;
    }
    
    private HidDeviceManager()
    {
        
    }
    
    static HidDeviceManager()
    {
        lazy = new Lazy<HidDeviceManager>(new HidDeviceManager());    
        HidApi.hid_init();
    }
    
    /// <summary>
    /// Unopened devices matching vid and pid (0 matches any). The native list is kept until the
    /// finalizer, because each device's path points into it.
    /// </summary>
    public List<HidDevice> SearchDevices(int vid, int pid)
    {
        var devices = new List<HidDevice>();
        // The casts to ushort keep only the low 16 bits, so a vid of 0x10001 is searched as 1.
        var enumeration = HidApi.hid_enumerate((ushort)vid, (ushort)pid);
        if (enumeration == IntPtr.Zero)
        {
            return devices;
        }

        devicesEnumerations.Add(enumeration);
        // Stops at the zero link or after 255 devices; the whole list is still freed later.
        for (var node = enumeration; node != IntPtr.Zero && devices.Count < MAX_DEVICE_COUNT;)
        {
            var info = Marshal.PtrToStructure<HidDeviceInfo>(node);
            devices.Add(new HidDevice(info, IntPtr.Zero));
            node = info.next;
        }

        return devices;
    }

    ~HidDeviceManager()
    {
        foreach (var enumeration in devicesEnumerations)
        {
            HidApi.hid_free_enumeration(enumeration);
        }
        HidApi.hid_exit();
    }
    
    private static readonly Lazy<HidDeviceManager> lazy;
    private readonly List<nint> devicesEnumerations = new();
    private const int MAX_DEVICE_COUNT = 255;
}
