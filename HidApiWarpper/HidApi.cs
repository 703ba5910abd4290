using System.Runtime.InteropServices;
using System.Text;

namespace HidApiWarpper;

/// <summary>
/// Raw P/Invoke bindings only: results pass straight back, so callers must check for 0 or -1 and
/// nint.Zero themselves.
/// </summary>
class HidApi
{
    /// <summary>
    /// Given without an extension, so the runtime can probe the platform's usual library file names
    /// for it.
    /// </summary>
    public const string DLL_FILE_NAME = "hidapi";
    
    /// <summary>
    /// To be called before using any other HIDAPI function.
    /// @return This function returns 0 on success 
    /// and -1 on error. 
    /// Note: 
    /// This function should be executed at the beginning of the program. 
    /// </summary>
    [DllImport(DLL_FILE_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern int hid_init ();
    /// <summary>
    /// 
    /// Finalize the HIDAPI library.
    /// 
    /// This function free all of the static data associated with HIDAPI. It 
    /// should be called at the end of execution to avoid memory leaks.
    /// 
    /// @return
    /// This function returns 0 on success and -1 on error.
    /// </summary>
    [DllImport(DLL_FILE_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern int hid_exit ();
    /// <summary>
    /// 
    /// Enumerate the HID Devices.
    /// 
    /// This function returns a linked list of all the HID devices
    /// attached to the system which match vendor_id and product_id.
    /// If @p vendor_id and @p product_id are both set to 0, then all HID devices
    /// will be returned.
    /// 
    /// @ingroup API
    /// @param vendor_id The Vendor ID (VID) of the types of device
    /// to open.
    /// @param product_id The Product ID (PID) of the types of
    /// device to open.
    /// 
    /// @returns
    /// 
    /// This function returns a pointer to a linked list of type
    /// struct #hid_device_info, containing information about the HID devices
    /// attached to the system, or `NULL` in the case of failure. Free
    /// this linked list by calling hid_free_enumeration().
    /// </summary>
    [DllImport(DLL_FILE_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern nint hid_enumerate (ushort vendor_id, ushort product_id);
    /// <summary>
    /// 
    /// Free an enumeration Linked List
    /// 
    /// This function frees a linked list created by hid_enumerate().
    /// 
    /// @ingroup API
    /// @param devs Pointer to a list of struct_device returned from
    /// hid_enumerate().
    /// </summary>
    [DllImport(DLL_FILE_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern void hid_free_enumeration (nint devs);
    /// <summary>
    /// 
    /// Open a HID device using a Vendor ID (VID), Product ID
    /// (PID) and optionally a serial number.
    /// 
    /// If @p serial_number is `NULL`, the first device with the
    /// specified VID and PID is opened.
    /// 
    /// @ingroup API
    /// @param vendor_id The Vendor ID (VID) of the device to open.
    /// @param product_id The Product ID (PID) of the device to open.
    /// @param serial_number The Serial Number of the device to open
    /// (Optionally NULL).
    /// 
    /// @returns
    /// This function returns a pointer to a #hid_device object on
    /// success or nint.Zero on failure.
    /// </summary>
    [DllImport(DLL_FILE_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern nint hid_open (ushort vendor_id, ushort product_id, [MarshalAs(UnmanagedType.LPWStr)] string serial_number);
    
    /// <summary>
    /// 
    /// Open a HID device by its path name.
    /// 
    /// The path name be determined by calling hid_enumerate(), or a
    /// platform-specific path name can be used (eg: on Windows, the
    /// device interface GUID prefixed with "\\\\?\\", or on Mac and
    /// Linux, a string taken from `ioreg` or `lsusb -v`,
    /// respectively.
    /// 
    /// @ingroup API
    /// @param path The path name of the device to open
    /// 
    /// @returns
    /// This function returns a pointer to a #hid_device object on
    /// success or nint.Zero on failure.
    /// </summary>
    [DllImport(DLL_FILE_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern nint hid_open_path (nint path);
    
    /// <summary>
    /// 
    /// Write an Output report to a HID device.
    /// 
    /// The first byte of @p data[] must contain the Report ID. For
    /// devices which only support a single report, this must be set
    /// to 0x0. The remaining bytes contain the report data. Since
    /// the Report ID is mandatory, calls to hid_write() will always
    /// contain one more byte than the report contains. For example,
    /// if a hid report is 16 bytes long, 17 bytes must be passed to
    /// hid_write(), the Report ID (or 0x0, for devices with a
    /// single report), followed by the report data (16 bytes). In
    /// this example, the length passed in would be 17.
    /// 
    /// hid_write() will send the data on the first OUT endpoint, if
    /// one exists. If it does not, it will send the data through
    /// the Control Endpoint (Endpoint 0).
    /// 
    /// @ingroup API
    /// @param device A device handle returned from hid_open().
    /// @param data The data to send, including the report number as
    /// the first byte.
    /// @param length The length in bytes of the data to send.
    /// 
    /// @returns
    /// This function returns the actual number of bytes written and
    /// -1 on error.
    /// </summary>
    [DllImport(DLL_FILE_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern int hid_write (nint device, [In] byte[] data, uint length);
    
    /// <summary>
    /// 
    /// Read an Input report from a HID device with timeout.
    /// 
    /// Input reports are returned
    /// to the host through the INTERRUPT IN endpoint. The first byte will
    /// contain the Report number if the device uses numbered reports.
    /// 
    /// @ingroup API
    /// @param device A device handle returned from hid_open().
    /// @param data A buffer to put the read data into.
    /// @param length The number of bytes to read. For devices with
    /// multiple reports, make sure to read an extra byte for
    /// the report number.
    /// @param milliseconds timeout in milliseconds or -1 for blocking wait.
    /// 
    /// @returns
    /// This function returns the actual number of bytes read and
    /// -1 on error. If no packet was available to be read within
    /// the timeout period, this function returns 0.
    /// </summary>
    [DllImport(DLL_FILE_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern int hid_read_timeout (nint device, [Out] byte[] data, uint length, int milliseconds);
    
    /// <summary>
    /// 
    /// Read an Input report from a HID device.
    /// 
    /// Input reports are returned
    /// to the host through the INTERRUPT IN endpoint. The first byte will
    /// contain the Report number if the device uses numbered reports.
    /// 
    /// @ingroup API
    /// @param device A device handle returned from hid_open().
    /// @param data A buffer to put the read data into.
    /// @param length The number of bytes to read. For devices with
    /// multiple reports, make sure to read an extra byte for
    /// the report number.
    /// 
    /// @returns
    /// This function returns the actual number of bytes read and
    /// -1 on error. If no packet was available to be read and
    /// the handle is in non-blocking mode, this function returns 0.
    /// </summary>
    [DllImport(DLL_FILE_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern int hid_read (nint device, [Out] byte[] data, uint length);

    /// <summary>
    /// 
    /// Set the device handle to be non-blocking.
    /// 
    /// In non-blocking mode calls to hid_read() will return
    /// immediately with a value of 0 if there is no data to be
    /// read. In blocking mode, hid_read() will wait (block) until
    /// there is data to read before returning.
    /// 
    /// Nonblocking can be turned on and off at any time.
    /// 
    /// @ingroup API
    /// @param device A device handle returned from hid_open().
    /// @param nonblock enable or not the nonblocking reads
    /// - 1 to enable nonblocking
    /// - 0 to disable nonblocking.
    /// 
    /// @returns
    /// This function returns 0 on success and -1 on error.
    /// </summary>
    [DllImport(DLL_FILE_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern int hid_set_nonblocking (nint device, int nonblock);
    
    /// <summary>
    /// 
    /// Send a Feature report to the device.
    /// 
    /// Feature reports are sent over the Control endpoint as a
    /// Set_Report transfer.  The first byte of @p data[] must
    /// contain the Report ID. For devices which only support a
    /// single report, this must be set to 0x0. The remaining bytes
    /// contain the report data. Since the Report ID is mandatory,
    /// calls to hid_send_feature_report() will always contain one
    /// more byte than the report contains. For example, if a hid
    /// report is 16 bytes long, 17 bytes must be passed to
    /// hid_send_feature_report(): the Report ID (or 0x0, for
    /// devices which do not use numbered reports), followed by the
    /// report data (16 bytes). In this example, the length passed
    /// in would be 17.
    /// 
    /// @ingroup API
    /// @param device A device handle returned from hid_open().
    /// @param data The data to send, including the report number as
    /// the first byte.
    /// @param length The length in bytes of the data to send, including
    /// the report number.
    /// 
    /// @returns
    /// This function returns the actual number of bytes written and
    /// -1 on error.
    /// </summary>
    [DllImport(DLL_FILE_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern int hid_send_feature_report (nint device, [In] byte[] data, uint length);
    
    /// <summary>
    /// 
    /// Get a feature report from a HID device.
    /// 
    /// Make sure to set the first byte of @p data[] to the Report
    /// ID of the report to be read.  Make sure to allow space for
    /// this extra byte in @p data[].
    /// 
    /// @ingroup API
    /// @param device A device handle returned from hid_open().
    /// @param data A buffer to put the read data into, including
    /// the Report ID. Set the first byte of @p data[] to the
    /// Report ID of the report to be read, or set it to zero
    /// if your device does not use numbered reports.
    /// @param length The number of bytes to read, including an
    /// extra byte for the report ID. The buffer can be longer
    /// than the actual report.
    /// 
    /// @returns
    /// This function returns the number of bytes read plus
    /// one for the report ID (which is still in the first
    /// byte), or -1 on error.
    /// </summary>
    [DllImport(DLL_FILE_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern int hid_get_feature_report (nint device, [Out] byte[] data, uint length);
    
    /// <summary>
    /// 
    /// Close a HID device.
    /// 
    /// @ingroup API
    /// @param device A device handle returned from hid_open().
    /// </summary>
    [DllImport(DLL_FILE_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern void hid_close (nint device);
    
    /// <summary>
    /// 
    /// Get The Manufacturer String from a HID device.
    /// 
    /// @ingroup API
    /// @param device A device handle returned from hid_open().
    /// @param[out] string A wide string buffer to put the data into.
    /// @param maxlen The length of the buffer in multiples of wchar_t. 
    ///         On windows maxlen can't be larger than 126. Otherwise an 
    ///         error is returned.
    /// 
    /// @returns
    /// This function returns 0 on success and -1 on error.
    /// </summary>
    [DllImport(DLL_FILE_NAME, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    public static extern int hid_get_manufacturer_string (nint device, StringBuilder str, uint length);
    
    /// <summary>
    /// 
    /// Get The Product String from a HID device.
    /// 
    /// @ingroup API
    /// @param device A device handle returned from hid_open().
    /// @param[out] string A wide string buffer to put the data into.
    /// @param maxlen The length of the buffer in multiples of wchar_t. 
    ///         On windows maxlen can't be larger than 126. Otherwise an 
    ///         error is returned.
    /// 
    /// @returns
    /// This function returns 0 on success and -1 on error.
    /// </summary>
    [DllImport(DLL_FILE_NAME, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    public static extern int hid_get_product_string (nint device, StringBuilder str, uint length);
    
    /// <summary>
    /// 
    /// Get The Serial Number String from a HID device.
    /// 
    /// @ingroup API
    /// @param device A device handle returned from hid_open().
    /// @param[out] string A wide string buffer to put the data into.
    /// @param maxlen The length of the buffer in multiples of wchar_t. 
    ///         On windows maxlen can't be larger than 126. Otherwise an 
    ///         error is returned.
    /// 
    /// @returns
    /// This function returns 0 on success and -1 on error.
    /// </summary>
    [DllImport(DLL_FILE_NAME, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    public static extern int hid_get_serial_number_string (nint device, StringBuilder serial, uint maxlen);
    
    /// <summary>
    /// 
    /// Get a string from a HID device, based on its string index.
    /// 
    /// @ingroup API
    /// @param device A device handle returned from hid_open().
    /// @param string_index The index of the string to get.
    /// @param[out] string A wide string buffer to put the data into.
    /// @param maxlen The length of the buffer in multiples of wchar_t. 
    ///         On windows maxlen can't be larger than 126. Otherwise an 
    ///         error is returned.
    /// 
    /// @returns
    /// This function returns 0 on success and -1 on error.
    /// </summary>
    [DllImport(DLL_FILE_NAME, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    public static extern int hid_get_indexed_string (nint device, int string_index, StringBuilder str, uint maxlen);
    
    /// <summary>
    /// 
    /// Get a string describing the last error which occurred.
    /// 
    /// This function is intended for logging/debugging purposes.
    /// 
    /// The return string does not need to be freed by the caller.
    /// 
    /// The error is cleared when the next
    /// API call is made that uses device as a parameter.
    /// 
    /// @ingroup API
    /// @param device A device handle returned from hid_open().
    /// 
    /// @returns
    /// This function returns a string containing the last error
    /// which occurred or NULL if none has occurred.
    /// </summary>
    [DllImport(DLL_FILE_NAME, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    public static extern nint hid_error (nint device);
}
