/*
 * Copies a telemetry plugin into the game folder found through the registry. It then polls a named
 * shared-memory block every 30 ms and republishes speed, RPM and gear through Data and
 * DataReceived. Start is async void, so its caller regains control at the first await while the
 * loop runs until Stop clears running.
 */
using Microsoft.Win32;

using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace SimRaceTool.Desktop.Models;
internal class Ets2DataReceiver : GameDataReceiver
{
    MemoryMappedFile? MMF;
    MemoryMappedViewAccessor? accessor;
    private const uint defaultMapSize = 16384;
    public byte[] RawData { get; private set; } = new byte[defaultMapSize];
    public override async void Start()
    {
        string keyName = "Steam App 227300";
        // Tries each hive, registry view and uninstall path in turn, keeping the first key found.
        using var key = FindKey(keyName) ?? FindKey(keyName, hive: RegistryHive.CurrentUser)
                ?? FindKey(keyName, view: RegistryView.Registry32)
                ?? FindKey(keyName, hive: RegistryHive.CurrentUser, view: RegistryView.Registry32)
                ?? FindKey(keyName, @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall")
                ?? FindKey(keyName, @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall", view: RegistryView.Registry32);
        if (key != null)
        {
            if (key.GetValue("InstallLocation") is string installLocation)
            {
                string fileName = "ets2-telemetry.dll";
                string pluginDir = Path.Combine(installLocation, @"bin\win_x64\plugins\");
                try
                {
                    Directory.CreateDirectory(pluginDir);
                    // An existing plugin is left as is, and Copy is also told not to overwrite.
                    if (!File.Exists(Path.Combine(pluginDir, fileName)))
                        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName), Path.Combine(pluginDir, fileName), false);
                }
                // A game folder the app may not write to, or no plugin beside the app, is ignored as
                // the other receivers ignore a failed game setup: polling still starts.
                catch (Exception) { }
            }
        }
        running = true;
        while (running)
        {
            try
            {
                // Retried on every pass until the game has created the map, then kept for later
                // passes.
                MMF ??= MemoryMappedFile.OpenExisting("Local\\SimTelemetryETS2");
            }
            catch { }
            if (MMF != null)
            {
                using var stream = MMF.CreateViewStream();
                using var reader = new BinaryReader(stream);
                int size = Marshal.SizeOf(typeof(Ets2Data));
                // Exactly the struct's size is read from the start of the map and pinned, so
                // PtrToStructure can read it at a fixed address.
                GCHandle pin = GCHandle.Alloc(reader.ReadBytes(size), GCHandleType.Pinned);
                var data = (Ets2Data?)Marshal.PtrToStructure(pin.AddrOfPinnedObject(), typeof(Ets2Data));
                // Scaled by 3.6 and truncated: 20.5 becomes 73.8, then 73.
                Data.Speed = (short)((data?.speed ?? 0) * 3.6);
                Data.MaxRPM = (short)(data?.engineRpmMax ?? 0);
                Data.EngineRPM = (short)(data?.engineRpm ?? 0);
                Data.Gear = (byte)(data?.gear ?? 0);
                pin.Free();
            }
            // Raised even before the map exists, with Data holding its defaults or last values.
            DataReceived?.Invoke(Data);
            await Task.Delay(30);
        }
    }


    /// <summary>
    /// Opens name under path in the given hive and view, returning null when either key is absent;
    /// the caller disposes the returned key.
    /// </summary>
    private static RegistryKey? FindKey(string name,
    string path = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
    RegistryHive hive = RegistryHive.LocalMachine, RegistryView view = RegistryView.Registry64)
    {
        using var rootKey = RegistryKey.OpenBaseKey(hive, view);
        using var uninstallKey = rootKey.OpenSubKey(path);
        return uninstallKey?.OpenSubKey(name);
    }

    public override void Stop()
    {
        running = false;
        MMF?.Dispose();
        accessor?.Dispose();
    }
}
