/*
 * Keeps one process-wide handle on a motor base found over HID. Reads, writes and calibration
 * calls are forwarded to it, and update checks and firmware flashing are driven over HTTP.
 * FindDevices has to be called again and again: each pass walks the VID/PID filters, builds the
 * motor from its HID interfaces when none is held, and drops it with connection events when its
 * own filter finds nothing. Upgrades run on the thread pool: they download the images, switch the
 * base into boot mode and wait for it, then erase, write in 56-byte chunks and finalize each
 * image, reporting progress on a 0–100 scale and a result code of 0 or 1. FindDevices can replace
 * or clear the motor while an upgrade runs, so the upgrade code rereads and null-checks the shared
 * field before each device step.
 */
using System.Net.Http.Headers;
using System.Text.Json;
using HidApiWarpper;

namespace SimRaceTool.SDK;

/// <summary>
/// At most one motor is held at a time; every public accessor and command goes through the single
/// instance and its _MotorDevice field.
/// </summary>
public class DeviceManager
{
    /// <summary>
    /// Lazy&lt;T&gt; with the default mode builds the instance once, even if several threads ask
    /// for it at the same time.
    /// </summary>
    private static readonly Lazy<DeviceManager> Lazy = new(() => new DeviceManager());

    public static DeviceManager Instance => Lazy.Value;

    /// <summary>
    /// Each entry gives a VID/PID pair to search for and whether a device found through it starts
    /// in boot mode. The order of the list is the order FindMotorDevice tries them.
    /// </summary>
    private List<DeviceFilter> Filters = new();
    /// <summary>
    /// Null means no motor is connected. FindMotorDevice sets and clears it, and the upgrade tasks
    /// read it from the thread pool.
    /// </summary>
    private MotorDevice? _MotorDevice;

    /// <summary>
    /// One shared client serves the version lookups, version files and image downloads.
    /// </summary>
    private static readonly HttpClient HttpClient = new();

    /// <summary>
    /// The firmware server that update checks and upgrades ask for a device's version and image.
    /// </summary>
    public static string FirmwareServer { get; set; } = "http://203.0.113.10:8090";

    /// <summary>
    /// The host of the version and image files that GetVersionUrl and GetFirmwareUrl name.
    /// </summary>
    public static string FirmwareFileServer { get; set; } = "https://firmware.example";

    private DeviceManager()
    {
    }

    /// <summary>
    /// True from the pass of FindDevices that built the motor until the pass that released it.
    /// </summary>
    public bool IsMotorConnected => _MotorDevice != null;

    /// <summary>
    /// Reports false rather than failing when no motor is held.
    /// </summary>
    public bool IsBootMode => _MotorDevice?.IsBootMode ?? false;

    /// <summary>
    /// Raised only from FindMotorDevice: CONNECTED once a motor is built, and DISCONNECTING then
    /// DISCONNECTED around its release.
    /// </summary>
    public event Action<DeviceConnectionState>? DeviceConnectionChanged;

    /// <summary>
    /// Forwards every property change of the current motor. The handler is attached when the motor
    /// is built, so a new motor after a reconnect is forwarded as well.
    /// </summary>
    public event Action<DeviceProperty>? DevicePropertyChanged;

    /// <summary>
    /// Keeps the caller's list by reference, so changes the caller later makes to that list affect
    /// the next search. Passing an empty list makes FindDevices do nothing.
    /// </summary>
    public void SetDeviceFilter(List<DeviceFilter> filters)
    {
        Filters = filters;
    }

    /// <summary>
    /// Not a one-time scan: each call both detects a new motor and notices a lost one, so callers
    /// poll it to track plugging and unplugging.
    /// </summary>
    public void FindDevices()
    {
        FindMotorDevice();
    }


    /// <summary>
    /// For example, if the first filter's VID/PID disappears and a second filter marked as boot
    /// mode now finds devices, one pass releases the old motor and the same pass builds a new one
    /// in boot mode.
    /// </summary>
    private void FindMotorDevice()
    {
        // Every filter is searched on every pass, even after a motor has been found, because the
        // disconnect check below needs that filter's result.
        foreach (var filter in Filters)
        {
            var devices = HidDeviceManager.GetManager().SearchDevices(filter.VID, filter.PID);
            // While a motor is held, no other filter can build a second one; its results only feed
            // the disconnect check.
            if (_MotorDevice == null)
            {
                if (devices.Count > 0)
                {
                    HidDevice? mainDevice = null;
                    HidDevice? joystick = null;
                    HidDevice? gamepad = null;
                    foreach (var device in devices)
                    {
                        if (device != null)
                        {
                            // Each matched interface is opened before it is classified. The
                            // opening is not undone for interfaces that end up unused.
                            if (!device.IsConnected)
                            {
                                device.Connect();
                            }

                            // The HID vendor-defined usage page marks the control interface. If
                            // several interfaces match, the last one seen wins, and the same holds
                            // for the two checks below.
                            if (device.UsagePage == 0xFF00 && device.Usage == 0x01)
                            {
                                mainDevice = device;
                            }

                            // Generic Desktop page, Joystick usage (0x04). The next check picks
                            // Game Pad (0x05) the same way.
                            if (device.UsagePage == 0x01 && device.Usage == 0x04)
                            {
                                joystick = device;
                            }

                            if (device.UsagePage == 0x01 && device.Usage == 0x05)
                            {
                                gamepad = device;
                            }
                        }
                    }

                    // Without the vendor interface nothing is built, even if a joystick or gamepad
                    // matched. Those two may be null when passed on.
                    if (mainDevice != null)
                    {
                        _MotorDevice = new MotorDevice(mainDevice, joystick, gamepad, filter.IsBootMode);
                        // The lambda reads the manager's event at raise time, so subscribers added
                        // after connection still receive changes.
                        _MotorDevice.DevicePropertyChanged += property =>
                        {
                            DevicePropertyChanged?.Invoke(property);
                        };
                        DeviceConnectionChanged?.Invoke(DeviceConnectionState.CONNECTED);
                    }
                }
            }
            else
            {
                // Only the filter whose VID/PID equals the held motor's can release it, and only
                // when its search came back empty. A filter for another VID/PID finding nothing
                // leaves the motor alone.
                if (filter.VID == _MotorDevice.VendorId && filter.PID == _MotorDevice.ProductId && devices.Count == 0)
                {
                    DeviceConnectionChanged?.Invoke(DeviceConnectionState.DISCONNECTING);
                    _MotorDevice.Release();
                    _MotorDevice = null;
                    DeviceConnectionChanged?.Invoke(DeviceConnectionState.DISCONNECTED);
                }
            }
        }
    }

    /// <summary>
    /// This getter and the ones below return null when no motor is held; otherwise they return
    /// whatever the motor currently holds, which the matching Read call refreshes.
    /// </summary>
    public int? GetMotorVendorId()
    {
        return _MotorDevice?.VendorId;
    }

    public int? GetMotorProductId()
    {
        return _MotorDevice?.ProductId;
    }

    public Version? GetMotorVersion()
    {
        return _MotorDevice?.Version;
    }

    public MotorState? GetMotorState()
    {
        return _MotorDevice?.MotorState;
    }

    public MotorData? GetMotorData()
    {
        return _MotorDevice?.MotorData;
    }

    public MotorInput? GetMotorInput()
    {
        return _MotorDevice?.Input;
    }

    public PedalsInput? GetPedalsInput()
    {
        return _MotorDevice?.PedalsInput;
    }

    public StickInput? GetStickInput()
    {
        return _MotorDevice?.StickInput;
    }

    public PedalsData? GetPedalsData()
    {
        return _MotorDevice?.PedalsData;
    }

    public LightingData? GetButtonLighting()
    {
        return _MotorDevice?.ButtonLighting;
    }

    public LightingData? GetRpmLighting()
    {
        return _MotorDevice?.RpmLighting;
    }

    public RpmThreshold? GetRpmThreshold()
    {
        return _MotorDevice?.RpmThresholds;
    }

    public HandbrakeData? GetHandbrakeData()
    {
        return _MotorDevice?.HandbrakeData;
    }

    /// <summary>
    /// Read, Write and Calibrate calls are forwarded unchanged and silently do nothing when no
    /// motor is held, so callers get no signal that a call was dropped.
    /// </summary>
    public void ReadDeviceState()
    {
        _MotorDevice?.ReadDeviceState();
    }

    public void ReadMotorData()
    {
        _MotorDevice?.ReadMotorData();
    }

    public void ReadPedalsData()
    {
        _MotorDevice?.ReadPedalsData();
    }

    public void ReadButtonLighting()
    {
        _MotorDevice?.ReadButtonLighting();
    }

    public void ReadRpmLighting()
    {
        _MotorDevice?.ReadRpmLighting();
    }

    public void ReadRpmThreshold()
    {
        _MotorDevice?.ReadRpmThreshold();
    }

    public void ReadHandbrakeMode()
    {
        _MotorDevice?.ReadHandbrakeMode();
    }

    public void ReadHandbrakeData()
    {
        _MotorDevice?.ReadHandbrakeData();
    }

    /// <summary>
    /// The data object goes to the motor as given; no checking is done here.
    /// </summary>
    public void WriteMotorData(MotorData data)
    {
        _MotorDevice?.WriteMotorData(data);
    }

    public void WritePedalsData(PedalsData data)
    {
        _MotorDevice?.WritePedalsData(data);
    }

    public void WriteButtonLighting(LightingData data)
    {
        _MotorDevice?.WriteButtonLighting(data);
    }

    public void WriteRpmLighting(LightingData data)
    {
        _MotorDevice?.WriteRpmLighting(data);
    }

    public void WriteRpmThreshold(RpmThreshold data)
    {
        _MotorDevice?.WriteRpmThreshold(data);
    }

    public void WriteGameData(GameData data)
    {
        _MotorDevice?.WriteGameData(data);
    }

    public void WriteHandbrakeData(HandbrakeData data)
    {
        _MotorDevice?.WriteHandbrakeData(data);
    }
    
    /// <summary>
    /// Each Calibrate call has a matching Complete call below. Both forward to the motor's method
    /// of the same name.
    /// </summary>
    public void CalibrateCenter()
    {
        _MotorDevice?.CalibrateCenter();
    }

    public void CalibrateCenterComplete()
    {
        _MotorDevice?.CalibrateCenterComplete();
    }

    public void CalibratePaddles()
    {
        _MotorDevice?.CalibratePaddles();
    }

    public void CalibratePaddlesComplete()
    {
        _MotorDevice?.CalibratePaddlesComplete();
    }

    public void CalibratePedals()
    {
        _MotorDevice?.CalibratePedals();
    }

    public void CalibratePedalsComplete()
    {
        _MotorDevice?.CalibratePedalsComplete();
    }

    public void CalibrateShift()
    {
        _MotorDevice?.CalibrateShift();
    }

    public void CalibrateShiftComplete()
    {
        _MotorDevice?.CalibrateShiftComplete();
    }

    public void StartOriginalInput()
    {
        _MotorDevice?.StartOriginalInput();
    }
    
    /// <summary>
    /// Asks the firmware server for the driver entry matching a VID/PID and returns the first entry
    /// of the list, or null on any failure.
    /// </summary>
    private static async Task<VersionInfo?> LoadVersion(int vid, int pid)
    {
        try
        {
            var url = $"{FirmwareServer}/classifyType/getDriverByVPid";
            // Both IDs go as four-digit uppercase hex, so vid 0x1209 and pid 0xA004 become
            // venId=1209&proId=A004.
            var query = new FormUrlEncodedContent(
                new Dictionary<string, string>
                {
                    { "venId", vid.ToString("X4") },
                    { "proId", pid.ToString("X4") }
                }
            );
            // The form-encoded body is read back as a string only to build the query part of a GET
            // URL.
            url = $"{url}?{query.ReadAsStringAsync().Result}";
            var response = await HttpClient.GetAsync(url);
            response.EnsureSuccessStatusCode();
            var result = await response.Content.ReadAsStringAsync();
            // An empty Content list makes First throw, which the catch below turns into null, the
            // same as a network or parse failure.
            return JsonSerializer.Deserialize<HttpResponse<List<VersionInfo>>>(result, CachedJsonSerializerOptions)?.Content?.First();
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Lets lower-case or camel-case JSON keys bind to the response's property names.
    /// </summary>
    private static readonly JsonSerializerOptions CachedJsonSerializerOptions = new JsonSerializerOptions
    {
        PropertyNameCaseInsensitive = true
    };

    /// <summary>
    /// Reads the whole body into memory and reports the fraction read so far after each chunk.
    /// Returns null instead of throwing, so callers decide what a failed download means.
    /// </summary>
    private static async Task<byte[]?> Download(string url, Action<double> progress)
    {
        try
        {
            using var response = await HttpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
            response.EnsureSuccessStatusCode();
        
            using var responseBody = await response.Content.ReadAsStreamAsync();
        
            // The divisor falls back to 1 when the response has no Content-Length header.
            var totalLen = response.Content.Headers.ContentLength ?? 1;
            var stream = new MemoryStream();
            var buffer = new byte[64];
            int bytesRead;
            double len = 0;
        
            // For a 6400-byte image with Content-Length set, the loop runs 100 times with a
            // 64-byte buffer and reports 0.01, 0.02 … 1.0, waiting 1 ms between reads.
            while ((bytesRead = await responseBody.ReadAsync(buffer)) > 0)
            {
                await stream.WriteAsync(buffer, 0, bytesRead);
                len += bytesRead;
                progress.Invoke(len / totalLen);
                await Task.Delay(1);
            }
        
            return stream.ToArray();
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Calls complete exactly once on the normal path: true if either firmware on the base is older
    /// than the server's, otherwise false, including when no motor is held, the lookup fails or a
    /// version string cannot be parsed.
    /// </summary>
    public async void CheckMotorUpdate(Action<bool> complete)
    {
        if (_MotorDevice != null)
        {
            try
            {
                var versionInfo = await LoadVersion(_MotorDevice.VendorId, _MotorDevice.ProductId);
                if (versionInfo != null)
                {
                    // Version compares numerically part by part, so "1.10" is newer than "1.9". A
                    // malformed string throws and lands in the catch.
                    if (!string.IsNullOrEmpty(versionInfo.Version) &&
                        new Version(versionInfo.Version) > _MotorDevice.Version)
                    {
                        complete.Invoke(true);
                        return;
                    }

                    // The second server version is compared with the CH582Version that the motor
                    // state reports, not with the base's own Version.
                    if (!string.IsNullOrEmpty(versionInfo.Version2) &&
                        new Version(versionInfo.Version2) > _MotorDevice.MotorState.CH582Version)
                    {
                        complete.Invoke(true);
                        return;
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        complete.Invoke(false);
    }
    
    /// <summary>
    /// Looks the wheel up under the base's vendor ID but the wheel's own PID, as taken from the
    /// motor state.
    /// </summary>
    public async void CheckWheelUpdate(Action<bool> complete)
    {
        if (_MotorDevice != null)
        {
            try
            {
                // Only Version is checked here; any second version in the entry is ignored for the
                // wheel.
                var versionInfo = await LoadVersion(_MotorDevice.VendorId, _MotorDevice.MotorState.WheelPID);
                if (versionInfo != null && !string.IsNullOrEmpty(versionInfo.Version) &&
                    new Version(versionInfo.Version) > _MotorDevice.MotorState.WheelVersion)
                {
                    complete.Invoke(true);
                    return;
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        complete.Invoke(false);
    }

    /// <summary>
    /// Unlike the motor and wheel checks, this one reads a plain version file from
    /// FirmwareFileServer through GetVersionUrl rather than asking the firmware server.
    /// </summary>
    public void CheckPedalsUpdate(Action<bool> complete)
    {
        if (_MotorDevice == null)
        {
            complete.Invoke(false);
            return;
        }
        var state = _MotorDevice.MotorState;
        // The one-item list uses the collection-expression form that CheckUpdate's List parameter
        // accepts.
        CheckUpdate([(Chip.PEDALS, _MotorDevice.VendorId, state.PedalsPID, state.PedalsVersion)], complete);
    }

    public void CheckHandbrakeUpdate(Action<bool> complete)
    {
        if (_MotorDevice == null)
        {
            complete.Invoke(false);
            return;
        }
        var state = _MotorDevice.MotorState;
        CheckUpdate([(Chip.HANDBRAKE, _MotorDevice.VendorId, state.HandbrakePID, state.HandbrakeVersion)], complete);
    }

    /// <summary>
    /// Walks the (chip, vid, pid, installed version) entries in order and calls complete(true) at
    /// the first one whose server version is newer. An ordinary failure retries the same entry up
    /// to three more times, so four attempts in all, before moving on. A chip/pid with no known URL
    /// stops the whole check.
    /// </summary>
    private static async void CheckUpdate(List<(Chip, int, int, Version)> list, Action<bool> complete)
    {
        int i = 0;
        int retryCount = 0;

        // With one entry whose request keeps failing, retryCount goes 1, 2, 3, then the fourth
        // failure advances i to 1, the loop ends and complete(false) is called.
        while (i < list.Count)
        {
            try
            {
                var (chip, vid, pid, ver) = list[i];
                var url = GetVersionUrl(chip, vid, pid);
                // Only headers are awaited before the status check. The body is then read whole as
                // text.
                using var response = await HttpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
                response.EnsureSuccessStatusCode();
                
                // The body must be a bare version string such as "1.2.3". Surrounding text makes
                // Version throw, which counts as a retryable failure.
                var serverVersion = new Version(await response.Content.ReadAsStringAsync());
                if (serverVersion > ver)
                {
                    complete.Invoke(true);
                    return;
                }
                
                i++;
                retryCount = 0;
            }
            catch (NotImplementedException)
            {
                // Thrown by GetVersionUrl when the chip/pid pair has no file. Retrying cannot
                // help, so the check ends at once with false.
                break;
            }
            catch (Exception)
            {
                // A successful entry resets retryCount, so each entry has its own budget of
                // retries.
                if (retryCount < 3)
                {
                    retryCount++;
                }
                else
                {
                    i++;
                }
            }
        }

        complete.Invoke(false);
    }

    /// <summary>
    /// Flashes both base images. complete gets 0 on success and 1 when no motor is held or any step
    /// fails. Progress runs from 0 to 20 while downloading and from 20 to 100 while writing.
    /// </summary>
    public void UpdateMotor(Action<double> progress, Action<int> complete)
    {
        // Runs on the thread pool, so progress and complete are called from a pool thread, not the
        // caller's.
        Task.Run(async () =>
        {
            if (_MotorDevice != null)
            {
                try
                {
                    // A failed lookup becomes an exception so the single catch below reports 1.
                    var versionInfo =
                        await LoadVersion(_MotorDevice.VendorId, _MotorDevice.ProductId)
                        ?? throw new Exception();
                    // Index 0 is Url2, written later with the 0xC0/0xC1/0xC3 commands. Index 1 is
                    // Url, written with the 0x80/0x81/0x83 commands. Either may be empty and is
                    // then skipped.
                    var list = new string?[] { versionInfo.Url2, versionInfo.Url };
                    var responses = new HttpResponseMessage[list.Length];
                    var bytesArray = new byte[list.Length][];
                    var totalLength = 0L;
                    var bytesReceived = 0.0;

                    // All requests are sent first and only their headers read, so the combined
                    // size is known before any body is downloaded and progress can span both
                    // images.
                    for (var i = 0; i < list.Length; i++)
                    {
                        var url = list[i];
                        if (!string.IsNullOrEmpty(url))
                        {
                            var response = await HttpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
                            response.EnsureSuccessStatusCode();
                            responses[i] = response;
                            // A missing Content-Length adds 0 to the total.
                            var responseLength = response.Content.Headers.ContentLength ?? 0;
                            totalLength += responseLength;
                        }
                    }

                    var buffer = new byte[1024];

                    // Null entries are URLs that were skipped above.
                    for (var i = 0; i < responses.Length; i++)
                    {
                        var response = responses[i];
                        if (response != null)
                        {
                            using var writeStream = new MemoryStream();
                            using var readStream = await response.Content.ReadAsStreamAsync();
                            int bytesRead;

                            while ((bytesRead = await readStream.ReadAsync(buffer)) > 0)
                            {
                                await writeStream.WriteAsync(buffer, 0, bytesRead);
                                bytesReceived += bytesRead;
                                // Example: images of 10,000 and 30,000 bytes give totalLength
                                // 40,000, so after the first image the download progress is 10,000
                                // × 20 / 40,000 = 5, and after both it is 20.
                                progress.Invoke(bytesReceived * 20 / totalLength);
                                await Task.Delay(1);
                            }

                            bytesArray[i] = writeStream.ToArray();
                        }
                    }

                    // Both URLs empty means there is nothing to flash, which is reported as
                    // failure.
                    if (bytesArray.All(bytes => bytes == null))
                    {
                        throw new Exception();
                    }

                    // Entering boot mode can make the base re-enumerate. IsBootMode turns true
                    // once FindDevices builds a new motor through a filter marked as boot mode, so
                    // the loop polls the field rather than a saved reference.
                    if (_MotorDevice != null && !_MotorDevice.IsBootMode)
                    {
                        _MotorDevice.SwitchBootMode();
                        // 600 polls at 100 ms give the base up to about 60 seconds to come back in
                        // boot mode. If it has not by then, the check below fails the update.
                        for (var i = 0; i < 600; i++)
                        {                    
                            await Task.Delay(100);
                            if (_MotorDevice?.IsBootMode ?? false)
                            {
                                break;
                            }
                        }
                    }

                    // Reached both when the base was already in boot mode and when the wait above
                    // succeeded.
                    if (_MotorDevice != null && _MotorDevice.IsBootMode)
                    {
                        double bytesWritten = 0;
                        const int size = 56;
                        {
                            // This image is erased, written and finalized before the second image
                            // is touched.
                            var wirelessImage = bytesArray[0];
                            if (wirelessImage != null)
                            {
                                if (_MotorDevice == null)
                                {
                                    throw new Exception();
                                }
                                // The whole region is erased before any chunk is written.
                                await _MotorDevice.WriteErase(0xC1);
                                
                                // Example: a 130-byte image gives ceil(130 / 56) = 3 chunks, of
                                // 56, 56 and 18 bytes.
                                var count = Math.Ceiling((double)wirelessImage.Length / size);
                                for (var i = 0; i < count; i++)
                                {
                                    if (_MotorDevice == null)
                                    {
                                        throw new Exception();
                                    }
                                    var start = i * size;
                                    var len = Math.Min(size, wirelessImage.Length - start);
                                    // Every chunk is sent at the full 56 bytes. The tail of a
                                    // short last chunk stays 0xFF, so the 18-byte chunk above
                                    // carries 38 bytes of 0xFF.
                                    var data = new byte[size];
                                    Array.Fill<byte>(data, 0xff, 0, size);
                                    Array.Copy(wirelessImage, start, data, 0, len);
                                
                                    // The chunk index i goes with each write; the device is given
                                    // no byte offset.
                                    await _MotorDevice.WriteFirmware(0xC0, i, data);
                                
                                    bytesWritten += len;
                                    // bytesWritten counts only real image bytes, not padding, and
                                    // keeps growing across both images, so with the 40,000-byte
                                    // example the first image ends at 40 and the second at 100.
                                    progress.Invoke(20.0 + bytesWritten * 80 / totalLength);
                                }
                                if (_MotorDevice == null)
                                {
                                    throw new Exception();
                                }
                                // Finalizes this image only; it is not awaited before the next
                                // image starts.
                                _MotorDevice.WriteFirmwareComplete(0xC3);
                            }
                        }
                        {
                            // The second image gets the same erase, chunked write and finalize
                            // sequence with its own command bytes.
                            var mcuImage = bytesArray[1];
                            if (mcuImage != null)
                            {
                                if (_MotorDevice == null)
                                {
                                    throw new Exception();
                                }
                                await _MotorDevice.WriteErase(0x81);
                                
                                var count = Math.Ceiling((double)mcuImage.Length / size);
                                for (var i = 0; i < count; i++)
                                {
                                    if (_MotorDevice == null)
                                    {
                                        throw new Exception();
                                    }
                                    var start = i * size;
                                    var len = Math.Min(size, mcuImage.Length - start);
                                    var data = new byte[size];
                                    Array.Fill<byte>(data, 0xff, 0, size);
                                    Array.Copy(mcuImage, start, data, 0, len);
                                
                                    await _MotorDevice.WriteFirmware(0x80, i, data);
                                
                                    bytesWritten += len;
                                    progress.Invoke(20.0 + bytesWritten * 80 / totalLength);
                                }
                                if (_MotorDevice == null)
                                {
                                    throw new Exception();
                                }
                                _MotorDevice.WriteFirmwareComplete(0x83);
                            }
                        }
                    }
                    else
                    {
                        throw new Exception();
                    }
                }
                catch (Exception)
                {
                    // Every failure, whether a network error, a vanished motor, a boot-mode
                    // timeout or a device command, comes back as the single code 1.
                    complete.Invoke(1);
                    return;
                }

                complete.Invoke(0);
            }
            else
            {
                complete.Invoke(1);
            }
        });
    }

    /// <summary>
    /// The image URL comes from the firmware server's entry for the wheel's PID. A null entry or
    /// null Url throws inside the list builder, which Update reports as 1.
    /// </summary>
    public void UpdateWheel(Action<double> progress, Action<int> complete)
    {
        Update(async device =>
        {
            var versionInfo =
                await LoadVersion(device.VendorId, device.MotorState.WheelPID)
                ?? throw new Exception();
            // Flashed with the wheel's command bytes.
            return new List<(int, int, string, Chip)>(1)
            {
                (device.VendorId, device.MotorState.WheelPID,
                 versionInfo.Url ?? throw new Exception(), Chip.WHEEL)
            };
        }, progress, complete);
    }

    public void UpdatePedals(Action<double> progress, Action<int> complete)
    {
        // The pedals image goes through the wheel's commands, as the older DeviceUpgrader sends it.
        Update(device => Task.FromResult(new List<(int, int, string, Chip)>(1)
        {
            (device.VendorId, device.MotorState.PedalsPID,
             GetFirmwareUrl(Chip.PEDALS, device.VendorId, device.MotorState.PedalsPID), Chip.WHEEL)
        }), progress, complete);
    }

    /// <summary>
    /// The handbrake's image is looked up by the handbrake's own PID and flashed under
    /// Chip.HANDBRAKE, so Update asks the command lookups for that chip.
    /// </summary>
    public void UpdateHandbrake(Action<double> progress, Action<int> complete)
    {
        Update(device => Task.FromResult(new List<(int, int, string, Chip)>(1)
        {
            (device.VendorId, device.MotorState.HandbrakePID,
             GetFirmwareUrl(Chip.HANDBRAKE, device.VendorId, device.MotorState.HandbrakePID), Chip.HANDBRAKE)
        }), progress, complete);
    }

    /// <summary>
    /// Downloads the images of the (vid, pid, url, chip) list, switches the base to boot mode and
    /// flashes each image with its chip's commands.
    /// </summary>
    private void Update(Func<MotorDevice, Task<List<(int, int, string, Chip)>>> getList,
        Action<double> progress, Action<int> complete)
    {
        // Progress runs 0–10 per downloaded image, then 10–100 across all chunks. complete gets 0
        // on success and 1 otherwise.
        Task.Run(async () =>
        {
            if (_MotorDevice != null)
            {
                try
                {
                    // getList runs on the pool thread too, so lookup failures inside it also end
                    // in complete(1).
                    var list = await getList(_MotorDevice);
                    var bytesArray = new byte[list.Count][];
                
                    double totalCount = 0;
                    const int size = 56;
                
                    var chunksWritten = 0;
                    for (var i = 0; i < list.Count; i++)
                    {
                        var (vid, pid, url, chip) = list[i];
                        
                        // A null download becomes an exception, ending the update before the base
                        // is switched to boot mode.
                        var bytes = await Download(url, ((double p) =>
                        {
                            progress.Invoke(i * 10 + 10 * p);
                        })) ?? throw new Exception();
                
                        // totalCount counts 56-byte chunks, not bytes, so the write progress below
                        // moves one step per chunk.
                        totalCount += Math.Ceiling((double)bytes.Length / size);
                        bytesArray[i] = bytes;
                    }
                    
                    // Same boot-mode wait as UpdateMotor: one switch request, then up to 600 polls
                    // 100 ms apart.
                    if (_MotorDevice != null && !_MotorDevice.IsBootMode)
                    {
                        _MotorDevice.SwitchBootMode();
                        for (var i = 0; i < 600; i++)
                        {                    
                            await Task.Delay(100);
                            if (_MotorDevice?.IsBootMode ?? false)
                            {
                                break;
                            }
                        }
                    }

                    // Without boot mode the update fails with 1 and nothing is erased.
                    if (_MotorDevice != null && _MotorDevice.IsBootMode)
                    {
                        for (var i = 0; i < list.Count; i++)
                        {
                            var (vid, pid, url, chip) = list[i];
                            var bytes = bytesArray[i];
                            
                            if (_MotorDevice == null)
                            {
                                throw new Exception();
                            }
                            // GetEraseCmd and the other two command lookups know only MCU,
                            // WIRELESS and WHEEL. Any other chip throws NotImplementedException,
                            // which the catch below reports as 1.
                            await _MotorDevice.WriteErase(GetEraseCmd(chip));
                            
                            // Example: a 1,000-byte image gives ceil(1000 / 56) = 18 chunks, 17
                            // full ones and one of 48 bytes padded with 0xFF.
                            var count = Math.Ceiling((double)bytes.Length / size);
                            for (var j = 0; j < count; j++)
                            {
                                if (_MotorDevice == null)
                                {
                                    throw new Exception();
                                }
                                var start = j * size;
                                var len = Math.Min(size, bytes.Length - start);
                                // The padding works as in UpdateMotor: each chunk is 56 bytes,
                                // with the unused tail left as 0xFF.
                                var data = new byte[size];
                                Array.Fill<byte>(data, 0xff, 0, size);
                                Array.Copy(bytes, start, data, 0, len);
                            
                                await _MotorDevice.WriteFirmware(GetWriteCmd(chip), j, data);
                                
                                chunksWritten++;
                                // With the 18-chunk example, progress is 10 + 9 × 90 / 18 = 55
                                // after nine chunks and 100 after the last.
                                progress.Invoke(10 + chunksWritten * 90 / totalCount);
                            }
                        
                            // Each non-MCU image is finalized right after it is written. The MCU
                            // finalize is held back to the step after the loop.
                            if (chip != Chip.MCU)
                            {
                                if (_MotorDevice == null)
                                {
                                    throw new Exception();
                                }
                                _MotorDevice.WriteFirmwareComplete(GetCompleteCmd(chip));
                            }
                        }
                        
                        if (_MotorDevice == null)
                        {
                            throw new Exception();
                        }
                        // The MCU finalize is sent after every update, even when the list held no
                        // MCU image, as with the wheel, pedals and handbrake lists.
                        _MotorDevice.WriteFirmwareComplete(GetCompleteCmd(Chip.MCU));
                    }
                    else
                    {
                        throw new Exception();
                    }
                }
                catch (Exception)
                {
                    // Any exception, including one from getList, the download, the boot-mode
                    // timeout or a device command, is reported as 1.
                    complete.Invoke(1);
                    return;
                }

                complete.Invoke(0);
            }
            else
            {
                complete.Invoke(1);
            }
        });
    }

    /// <summary>
    /// Maps a chip and its IDs to the text file holding the server's current version. Unknown
    /// combinations throw NotImplementedException, which CheckUpdate treats as "nothing to check".
    /// </summary>
    private static string GetVersionUrl(Chip chip, int vid, int pid)
    {
        switch (chip)
        {
            case Chip.MCU:
                // For the base, the vendor ID picks the table and each pair of neighbouring PIDs
                // shares one file. For example, 0xA004 and 0xA005 both map to the DM1T_4NM file.
                switch (vid)
                {
                    case 0x1209:
                        switch (pid)
                        {
                            case 0xA000:
                            case 0xA001:
                                return $"{FirmwareFileServer}/update/SimRaceTool/vd_455_ver.bin";
                            case 0xA002:
                            case 0xA003:
                                return $"{FirmwareFileServer}/update/SimRaceTool/DP1X_2NM_455_VER.bin";
                            case 0xA004:
                            case 0xA005:
                                return $"{FirmwareFileServer}/update/SimRaceTool/DM1T_4NM_455_VER.bin";
                            case 0xA006:
                            case 0xA007:
                                return $"{FirmwareFileServer}/update/SimRaceTool/DM1X_4NM_455_VER.bin";
                            case 0xA008:
                            case 0xA009:
                                return $"{FirmwareFileServer}/update/SimRaceTool/DM1X_6NM_455_VER.bin";
                            case 0xA00A:
                            case 0xA00B:
                                return $"{FirmwareFileServer}/update/SimRaceTool/DM1X_8NM_455_VER.bin";
                            case 0xA00C:
                            case 0xA00D:
                                return $"{FirmwareFileServer}/update/SimRaceTool/DM1X_10NM_455_VER.bin";
                            case 0xA00E:
                            case 0xA00F:
                                return $"{FirmwareFileServer}/update/SimRaceTool/DM1X_15NM_455_VER.bin";
                            case 0xA010:
                            case 0xA011:
                                return $"{FirmwareFileServer}/update/SimRaceTool/DDW_NITRO_455_VER.bin";
                            case 0xA014:
                            case 0xA015:
                                return $"{FirmwareFileServer}/update/SimRaceTool/DDW_BRIVOTO_455_VER.bin";
                            case 0xA016:
                            case 0xA017:
                                return $"{FirmwareFileServer}/update/SimRaceTool/DM1T_10NM_455_VER.bin";
                            case 0xA018:
                            case 0xA019:
                                return $"{FirmwareFileServer}/update/SimRaceTool/DM1T_15NM_455_VER.bin";
                        }

                        break;
                    case 0x36E6:
                        switch (pid)
                        {
                            case 0x4002:
                            case 0x4003:
                                return $"{FirmwareFileServer}/update/SimRaceTool/VD10_455_VER.bin";
                            case 0x400C:
                            case 0x400D:
                                return $"{FirmwareFileServer}/update/SimRaceTool/VD4_455_VER.bin";
                            case 0x400E:
                            case 0x400F:
                                return $"{FirmwareFileServer}/update/SimRaceTool/VD6_455_VER.bin";
                        }

                        break;
                }

                break;
            case Chip.WIRELESS:
                switch (vid)
                {
                    case 0x1209:
                        switch (pid)
                        {
                            case 0xA004:
                            case 0xA005:
                            case 0xA016:
                            case 0xA017:
                            case 0xA018:
                            case 0xA019:
                                return $"{FirmwareFileServer}/update/SimRaceTool/DM1T_582_VER.bin";
                        }

                        break;
                }

                // Any base ID not listed above, under any vendor, falls back to this file, so the
                // WIRELESS case never throws.
                return $"{FirmwareFileServer}/update/SimRaceTool/VD_582_VER.bin";
            case Chip.WHEEL:
                // The wheel is matched on PID alone; vid is ignored. 0xA002 and 0xA004 are listed
                // only to reach the throw below.
                switch (pid)
                {
                    case 0xA002:
                    case 0xA004:
                        break;
                    case 0xA001:
                        return $"{FirmwareFileServer}/update/SimRaceTool/W_CS_R2_VER.bin";
                    case 0xA003:
                        return $"{FirmwareFileServer}/update/SimRaceTool/W_DS_R2_VER.bin";
                    case 0xA005:
                        return $"{FirmwareFileServer}/update/SimRaceTool/W_AS_VER.bin";
                    case 0xA103:
                        return $"{FirmwareFileServer}/update/SimRaceTool/W000A_VER.bin";
                    case 0xA105:
                        return $"{FirmwareFileServer}/update/SimRaceTool/W000T_VER.bin";
                }

                break;
            case Chip.PEDALS:
                switch (pid)
                {
                    case 0x1001:
                        return $"{FirmwareFileServer}/update/SimRaceTool/PD_HM2_VER.bin";
                }

                break;
        }

        // Reached by unmatched IDs and by any chip with no case, such as HANDBRAKE.
        throw new NotImplementedException();
    }

    /// <summary>
    /// Same lookup shape as GetVersionUrl but for the image files. Update passes its result
    /// straight to Download.
    /// </summary>
    private static string GetFirmwareUrl(Chip chip, int vid, int pid)
    {
        switch (chip)
        {
            case Chip.MCU:
                switch (vid)
                {
                    case 0x1209:
                        switch (pid)
                        {
                            case 0xA000:
                            case 0xA001:
                                return $"{FirmwareFileServer}/update/SimRaceTool/vd_455_fw.bin";
                            case 0xA002:
                            case 0xA003:
                                return $"{FirmwareFileServer}/update/SimRaceTool/DP1X_2NM_455_APP.bin";
                            case 0xA004:
                            case 0xA005:
                                return $"{FirmwareFileServer}/update/SimRaceTool/DM1T_4NM_455_APP.bin";
                            case 0xA006:
                            case 0xA007:
                                return $"{FirmwareFileServer}/update/SimRaceTool/DM1X_4NM_455_APP.bin";
                            case 0xA008:
                            case 0xA009:
                                return $"{FirmwareFileServer}/update/SimRaceTool/DM1X_6NM_455_APP.bin";
                            case 0xA00A:
                            case 0xA00B:
                                return $"{FirmwareFileServer}/update/SimRaceTool/DM1X_8NM_455_APP.bin";
                            case 0xA00C:
                            case 0xA00D:
                                return $"{FirmwareFileServer}/update/SimRaceTool/DM1X_10NM_455_APP.bin";
                            case 0xA00E:
                            case 0xA00F:
                                return $"{FirmwareFileServer}/update/SimRaceTool/DM1X_15NM_455_APP.bin";
                            case 0xA010:
                            case 0xA011:
                                return $"{FirmwareFileServer}/update/SimRaceTool/DDW_NITRO_455_APP.bin";
                            case 0xA014:
                            case 0xA015:
                                return $"{FirmwareFileServer}/update/SimRaceTool/DDW_BRIVOTO_455_APP.bin";
                            case 0xA016:
                            case 0xA017:
                                return $"{FirmwareFileServer}/update/SimRaceTool/DM1T_10NM_455_APP.bin";
                            case 0xA018:
                            case 0xA019:
                                return $"{FirmwareFileServer}/update/SimRaceTool/DM1T_15NM_455_APP.bin";
                        }

                        break;
                    case 0x36E6:
                        switch (pid)
                        {
                            case 0x4002:
                            case 0x4003:
                                return $"{FirmwareFileServer}/update/SimRaceTool/VD10_455_APP.bin";
                            case 0x400C:
                            case 0x400D:
                                return $"{FirmwareFileServer}/update/SimRaceTool/VD4_455_APP.bin";
                            case 0x400E:
                            case 0x400F:
                                return $"{FirmwareFileServer}/update/SimRaceTool/VD6_455_APP.bin";
                        }

                        break;
                }

                break;
            case Chip.WIRELESS:
                switch (vid)
                {
                    case 0x1209:
                        switch (pid)
                        {
                            case 0xA004:
                            case 0xA005:
                            case 0xA016:
                            case 0xA017:
                            case 0xA018:
                            case 0xA019:
                                return $"{FirmwareFileServer}/update/SimRaceTool/DM1T_582_APP.bin";
                        }

                        break;
                }

                // Same fallback as in GetVersionUrl: unlisted bases get this image.
                return $"{FirmwareFileServer}/update/SimRaceTool/VD_582_APP.bin";
            case Chip.WHEEL:
                switch (pid)
                {
                    case 0xA002:
                    case 0xA004:
                        break;
                    case 0xA001:
                        return $"{FirmwareFileServer}/update/SimRaceTool/W_CS_R2_APP.bin";
                    case 0xA003:
                        return $"{FirmwareFileServer}/update/SimRaceTool/W_DS_R2_APP.bin";
                    case 0xA005:
                        return $"{FirmwareFileServer}/update/SimRaceTool/W_AS_APP.bin";
                    case 0xA103:
                        return $"{FirmwareFileServer}/update/SimRaceTool/W000A_APP.bin";
                    case 0xA105:
                        return $"{FirmwareFileServer}/update/SimRaceTool/W000T_APP.bin";
                }

                break;
            case Chip.PEDALS:
                switch (pid)
                {
                    case 0x1001:
                    case 0x1000:
                        return $"{FirmwareFileServer}/update/SimRaceTool/PD_HM2_APP.bin";
                }

                break;
        }

        // UpdatePedals and UpdateHandbrake call this while building their list, so a throw here
        // becomes complete(1) through Update's catch.
        throw new NotImplementedException();
    }

    /// <summary>
    /// Returns the erase command byte for a chip. The write and finalize lookups below cover the
    /// same three chips.
    /// </summary>
    private static byte GetEraseCmd(Chip chip)
    {
        return chip switch
        {
            Chip.MCU => 0x81,
            Chip.WIRELESS => 0xC1,
            Chip.WHEEL => 0xA1,
            _ => throw new NotImplementedException()
        };
    }

    /// <summary>
    /// Returns the byte that prefixes each 56-byte chunk write for the chip.
    /// </summary>
    private static byte GetWriteCmd(Chip chip)
    {
        return chip switch
        {
            Chip.MCU => 0x80,
            Chip.WIRELESS => 0xC0,
            Chip.WHEEL => 0xA0,
            _ => throw new NotImplementedException()
        };
    }

    /// <summary>
    /// Returns the finalize byte. Update sends it per image for non-MCU chips and once more at the
    /// end for the MCU.
    /// </summary>
    private static byte GetCompleteCmd(Chip chip)
    {
        return chip switch
        {
            Chip.MCU => 0x83,
            Chip.WIRELESS => 0xC3,
            Chip.WHEEL => 0xA3,
            _ => throw new NotImplementedException()
        };
    }
}
