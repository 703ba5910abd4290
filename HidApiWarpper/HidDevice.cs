/*
 * Wraps one HID device found by enumeration: it holds a copy of the native device-info record plus
 * a handle, Connect opens the handle from the record's path, and Read, ReadTimeout and Write reach
 * the native calls only while the handle is non-zero. Disconnect closes the handle and zeroes it,
 * so later calls return 0 instead of reaching the native library.
 */
namespace HidApiWarpper;

/// <summary>
/// hid_device_info MACOS
/// 
/// @code
///   struct hid_device_info {
///  path; // string
///  vendor_id; // unsigned short
///  product_id; // unsigned short
///  serial_number; // null
///  release_number; 
///  manufacturer_string;
///  product_string;
///  usage_page;
///  usage;
///  interface_number;
/// }
/// @endcode
/// </summary>
internal struct HidDeviceInfo
{
    /// <summary>
    /// Marshal.PtrToStructure reads these fields in this declared order and with these types, so
    /// they set where each value is taken from the native node; next links to the following node
    /// and is zero at the end of the list.
    /// </summary>
    public nint path; // string
    public ushort vendor_id; // unsigned short
    public ushort product_id; // unsigned short
    public nint serial_number; // always null on macOS
    public ushort release_number;
    public nint manufacturer_string;
    public nint product_string;
    public ushort usage_page;
    public ushort usage;
    public int interface_number;
    public nint next;
}

public class HidDevice
{
    public bool IsConnected => m_IsConnected;
    public int VendorId => m_DeviceInfo.vendor_id;
    public int ProductId => m_DeviceInfo.product_id;
    public int UsagePage => m_DeviceInfo.usage_page;
    public int Usage => m_DeviceInfo.usage;
    public int ReleaseNumber => m_DeviceInfo.release_number;
    private HidDevice()
    {
        
    }
    
    /// <summary>
    /// A zero handle marks the device as not connected; SearchDevices always passes zero, so its
    /// devices start unopened.
    /// </summary>
    internal HidDevice(HidDeviceInfo deviceInfo, nint devicePtr)
    {
        m_DeviceInfo = deviceInfo;
        m_DevicePtr = devicePtr;
        m_IsConnected = devicePtr != IntPtr.Zero;
    }

    /// <summary>
    /// Opens the device by the path its enumeration gave; returns false when it cannot be opened.
    /// </summary>
    public bool Connect()
    {
        m_DevicePtr = HidApi.hid_open_path(m_DeviceInfo.path);
        m_IsConnected = m_DevicePtr != IntPtr.Zero;
        return m_IsConnected;
    }

    public bool Disconnect()
    {
        if (m_DevicePtr == IntPtr.Zero)
        {
            return false;
        }
        
        HidApi.hid_close(m_DevicePtr);
        m_DevicePtr = IntPtr.Zero;
        m_IsConnected = false;
        return true;
    }

    public int Write(byte[] bytes)
    {
        if (m_DevicePtr == IntPtr.Zero)
        {
            return 0;
        }
        return HidApi.hid_write(m_DevicePtr, bytes, Convert.ToUInt32(bytes.Length));
    }

    /// <summary>
    /// A negative len makes Convert.ToUInt32 throw OverflowException; a return of 0 means either
    /// not connected or no data in non-blocking mode.
    /// </summary>
    public int Read(byte[] buff, int len)
    {
        if (m_DevicePtr == IntPtr.Zero)
        {
            return 0;
        }
        return HidApi.hid_read(m_DevicePtr, buff, Convert.ToUInt32(len));
    }
    
    public int Read(byte[] buff)
    {
        return Read(buff, buff.Length);
    }
    
    public int ReadTimeout(byte[] buff, int timeout)
    {
        if (m_DevicePtr == IntPtr.Zero)
        {
            return 0;
        }
        return HidApi.hid_read_timeout(m_DevicePtr, buff, Convert.ToUInt32(buff.Length), timeout);
    }
    
    private readonly HidDeviceInfo m_DeviceInfo;
    private bool m_IsConnected;
    private IntPtr m_DevicePtr = IntPtr.Zero;
}
