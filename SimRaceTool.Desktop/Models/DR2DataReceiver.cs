/*
 * Receives the game's UDP telemetry and republishes it through the shared Data object. Start first
 * turns on UDP output in the game's hardware settings XML and registers the connected wheel in the
 * game's device list, swallowing any failure. It then starts a background task that blocks on the
 * loopback socket, decodes each packet by fixed offsets and raises DataReceived. Stop cancels the
 * token and closes the socket, which unblocks the pending Receive.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Xml.Linq;

using Microsoft.Win32;

using SimRaceTool.SDK;

using System.Linq;
using System.Threading;


namespace SimRaceTool.Desktop.Models;

internal class DR2DataReceiver : GameDataReceiver
{
    /// <summary>
    /// The socket is bound when the instance is constructed, not in Start.
    /// </summary>
    private readonly UdpClient UDP = new(new IPEndPoint(IPAddress.Parse("127.0.0.1"), 20777));
    private readonly CancellationTokenSource cts = new();

    public override void Start()
    {
        try
        {
            // A missing settings file makes Load throw, which skips both setup steps.
            string path = Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + @"\My Games\DiRT Rally 2.0\hardwaresettings\hardware_settings_config.xml";
            XElement xml = XDocument.Load(path).Root;
            XElement udp = xml?.Element("motion_platform")?.Element("udp");
            udp?.SetAttributeValue("enabled", true);
            udp?.SetAttributeValue("extradata", 3);
            xml?.Save(path);
            // Runs only if the settings file saved, since any exception above goes straight to the
            // empty catch.
            SetDeviceDefines();
        }
        catch (Exception)
        {
        }
        Task.Run(() =>
        {
            IPEndPoint remoteEndPoint = new(IPAddress.Any, 0);
            while (!cts.IsCancellationRequested)
            {
                try
                {
                    // Closing the socket in Stop makes this blocking call throw SocketException,
                    // which ends the loop.
                    byte[] rawData = UDP.Receive(ref remoteEndPoint);
                    // Empty packets, and packets too short for the last float (at 252), are skipped.
                    if (rawData.Length < 256) continue;
                    // All fields are read as floats at fixed byte offsets. Times go from seconds
                    // to milliseconds.
                    Data.LapTime = BitConverter.ToSingle(rawData, 4) * 1000;
                    // Scaled by 3.6, the metres-per-second to km/h factor, and truncated: 25.4
                    // gives 91.44, then 91.
                    Data.Speed = (short)(BitConverter.ToSingle(rawData, 28) * 3.6f);
                    Data.Gear = (byte)BitConverter.ToSingle(rawData, 132);
                    Data.Lap = (byte)BitConverter.ToSingle(rawData, 144);
                    Data.EngineRPM = (short)BitConverter.ToSingle(rawData, 148);
                    Data.Position = (byte)BitConverter.ToSingle(rawData, 156);
                    Data.LastTime = BitConverter.ToSingle(rawData, 248) * 1000;
                    Data.MaxRPM = (short)BitConverter.ToSingle(rawData, 252);
                    // Handlers get the same Data instance every time, and the next packet
                    // overwrites it in place.
                    DataReceived?.Invoke(Data);
                }
                catch (SocketException)
                {
                    break;
                }
                catch (OperationCanceledException)
                {
                    break;
                }
            }
        });
    }

    /// <summary>
    /// The install root comes from a current-user registry value. If that value is absent, only the
    /// relative suffix remains, Load throws, and Start's catch absorbs it.
    /// </summary>
    private static void SetDeviceDefines()
    {
        string path = Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Valve\Steam", "SteamPath", null) as string + @"\steamapps\common\DiRT Rally 2.0\input\devices\device_defines.xml";
        XElement xml = XDocument.Load(path).Root;
        var devices = xml?.Elements("device");
        if (devices == null) return;
        // With no device both ids default to 0, which matches no table entry, so nothing is
        // written.
        int pid = DeviceManager.Instance.GetMotorProductId().GetValueOrDefault();
        int vid = DeviceManager.Instance.GetMotorVendorId().GetValueOrDefault();
        string name = GetNameByPidVid(vid, pid);
        // Pid then vid, as four uppercase hex digits each: pid 0x1234 and vid 0xABCD give
        // {1234ABCD-0000-0000-0000-504944564944}.
        string id = $"{{{pid:X4}{vid:X4}-0000-0000-0000-504944564944}}";
        // Case-insensitive, so an entry written in lowercase hex still counts as a duplicate.
        bool dup = devices.Any(device => string.Equals((string)device.Attribute("id"), id, StringComparison.OrdinalIgnoreCase));
        if (dup || string.IsNullOrEmpty(name)) return;
        xml?.Add(new XElement("device", new XAttribute("id", id), new XAttribute("name", name), new XAttribute("priority", "100"), new XAttribute("type", "wheel")));
        xml?.Save(path);
    }

    /// <summary>
    /// Any vendor and product pair not listed yields an empty string, which SetDeviceDefines treats
    /// as unknown.
    /// </summary>
    private static string GetNameByPidVid(int vid, int pid)
    {
        switch (vid)
        {
            case 0x36E6:
                switch (pid)
                {
                    case 0x400D:
                        return "vd4";
                    case 0x4003:
                        return "vd10";
                    case 0x400F:
                        return "vd6";
                }
                break;
            case 0x11FF:
                switch (pid)
                {
                    case 0xA003:
                        return "dp1x_2";
                    case 0xA005:
                        return "dm1t_4";
                    case 0xA007:
                        return "dm1x_4";
                    case 0xA009:
                        return "dm1x_6";
                    case 0xA00B:
                        return "dm1x_8";
                    case 0xA00D:
                        return "dm1x_10";
                    case 0xA00F:
                        return "dm1x_15";
                    case 0xA011:
                        return "ddw_nitro";
                    case 0xA013:
                        return "dm2x_15";
                    case 0xA015:
                        return "ddw_brivoto";
                    case 0xA017:
                        return "dm1t_10";
                    case 0xA019:
                        return "dm1t_15";
                    case 0xA01B:
                        return "d3501";
                    case 0xA01D:
                        return "dm2x_4";
                }
                break;
        }
        return string.Empty;
    }

    public override void Stop()
    {
        cts.Cancel();
        cts.Dispose();
        UDP.Close();
        UDP.Dispose();
    }
}
