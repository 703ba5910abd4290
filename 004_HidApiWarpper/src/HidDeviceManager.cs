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
    
    /// <summary>
    /// Runs once, before the first use of the type, so hid_init comes before any other call through
    /// GetManager.
    /// </summary>
    static HidDeviceManager()
    {
        lazy = new Lazy<HidDeviceManager>(new HidDeviceManager());    
        HidApi.hid_init();
    }
    
    /// <summary>
    /// Every stored enumeration list is freed before hid_exit, which frees the library's static
    /// data. Keep that order.
    /// </summary>
    ~HidDeviceManager()
    {
        foreach (var devseEnumeration in devicesEnumerations)
        {
            HidApi.hid_free_enumeration(devseEnumeration);
        }
        HidApi.hid_exit();
    }
    
    private static readonly Lazy<HidDeviceManager> lazy;
    private readonly List<nint> devicesEnumerations = new();
    private const int MAX_DEVICE_COUNT = 255;
}
