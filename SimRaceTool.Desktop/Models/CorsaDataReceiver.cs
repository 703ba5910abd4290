/*
 * Polls three named shared-memory regions in the session's Local namespace, decodes each into a
 * fixed-layout struct, and copies selected fields into the inherited Data object, then raises
 * DataReceived with it. Each mapping is opened lazily and kept once it opens, so a source that
 * isn't available yet is simply retried on later passes. Physics is read before Graphics because
 * the Graphics step may adjust the gear that Physics just stored. The loop runs every 30 ms while
 * the inherited running flag is true, and Stop clears that flag and disposes the mappings.
 */
using SimRaceTool.Desktop.Models.Acc;
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace SimRaceTool.Desktop.Models
{
    internal class CorsaDataReceiver : GameDataReceiver
    {
        /// <summary>
        /// Each mapping stays null until OpenExisting succeeds, and the Read steps below are
        /// skipped while it is null.
        /// </summary>
        private MemoryMappedFile? StaticInfoMMF;
        private MemoryMappedFile? GraphicsMMF;
        private MemoryMappedFile? PhysicsMMF;

        public override async void Start()
        {
            running = true;
            while (running)
            {
                try
                {
                    // ??= only attempts to open while the field is null; OpenExisting throws when
                    // no mapping has that name yet, and the empty catch lets the next pass try
                    // again.
                    StaticInfoMMF ??= MemoryMappedFile.OpenExisting("Local\\acpmf_static");
                }
                catch { }
                try
                {
                    GraphicsMMF ??= MemoryMappedFile.OpenExisting("Local\\acpmf_graphics");
                }
                catch { }
                try
                {
                    PhysicsMMF ??= MemoryMappedFile.OpenExisting("Local\\acpmf_physics");
                }
                catch { }

                if (StaticInfoMMF != null)
                {
                    try
                    {
                        using var stream = StaticInfoMMF.CreateViewStream();
                        using var reader = new BinaryReader(stream);
                        // Reads exactly the struct's marshalled size from the start of the view,
                        // then pins the buffer so PtrToStructure can copy from a fixed address.
                        var size = Marshal.SizeOf(typeof(StaticInfo));
                        var buffer = reader.ReadBytes(size);
                        var handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                        var info = (StaticInfo?)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(StaticInfo));
                        // If the struct is null, the ?? fallback stores 0.
                        Data.MaxRPM = (short)(info?.MaxRpm ?? 0);
                        handle.Free();
                    }
                    catch (Exception ex)
                    {
                    }
                }
                if (PhysicsMMF != null)
                {
                    try
                    {
                        using var stream = PhysicsMMF.CreateViewStream();
                        using var reader = new BinaryReader(stream);
                        var size = Marshal.SizeOf(typeof(Physics));
                        var buffer = reader.ReadBytes(size);
                        var handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                        var info = (Physics?)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(Physics));
                        Data.EngineRPM = (short)(info?.Rpms ?? 0);
                        Data.Speed = (short)(info?.SpeedKmh ?? 0);
                        Data.Gear = (byte)(info?.Gear ?? 0);
                        handle.Free();
                    }
                    catch (Exception ex)
                    {
                    }
                }
                if (GraphicsMMF != null)
                {
                    try
                    {
                        using var stream = GraphicsMMF.CreateViewStream();
                        using var reader = new BinaryReader(stream);
                        var size = Marshal.SizeOf(typeof(Graphics));
                        var buffer = reader.ReadBytes(size);
                        var handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                        var info = (Graphics?)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(Graphics));
                        Data.Position = (byte)(info?.Position ?? 0);
                        Data.Lap = (byte)(info?.CompletedLaps ?? 0);
                        Data.LapTime = info?.iCurrentTime ?? 0;
                        Data.LastTime = info?.iLastTime ?? 0;
                        // While the status is AC_LIVE, the gear stored from Physics is lowered by
                        // one, so a raw 3 is stored as 2; in any other status the raw value stays.
                        if (info?.Status == AC_STATUS.AC_LIVE)
                        {
                            Data.Gear -= 1;
                        }
                        handle.Free();
                    }
                    catch (Exception ex)
                    {
                    }
                }
                // Fires on every pass, even when no mapping opened, so listeners receive whatever
                // Data currently holds.
                DataReceived?.Invoke(Data);
                // The await yields between polls, giving roughly 30 ms per cycle plus read time.
                await Task.Delay(30);
            }
        }

        public override void Stop()
        {
            // The loop notices the cleared flag only at its next check, after its current delay
            // ends.
            running = false;
            StaticInfoMMF?.Dispose();
            GraphicsMMF?.Dispose();
            PhysicsMMF?.Dispose();
        }
    }
}
