/*
 * Checks online for newer firmware and flashes it onto the connected device over HID.
 * CheckMotorUpdate and CheckWheelUpdate fetch a version file picked by GetVersionUrl, compare it
 * with versions reported by WorkingDevice and answer through a bool callback. UpdateMotor and
 * UpdateWheel download the image picked by GetUrl into memory, then queue on UpgradeDevice an
 * erase command, one packet per 56-byte chunk and finish commands, using the command bytes from
 * the Chip extension methods. All four return at once and work on a thread-pool task; update
 * status is 0 when the final finish command is acknowledged, 1 on an exception while downloading
 * or queueing, and 2 when UpgradeDevice reports a command error.
 */
using HidApiWarpper;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace SimRaceTool.SDK
{
    //升级时先下载新的bin数据保存，后续所有操作只需处理bin数据

    internal static class DeviceUpgrader
    {
        /// <summary>
        /// Selects which image and version URL GetUrl and GetVersionUrl return and which erase,
        /// write and finish bytes are sent; MCU and WIRELESS are flashed together by UpdateMotor,
        /// and WHEEL alone by UpdateWheel.
        /// </summary>
        private enum Chip
        {
            MCU,        //WHEEL BASE REMOTE DONGLE MAINBOARD
            WIRELESS,   //TX_DONGLE   TX_VDWHEEL
            WHEEL       //STEERING WHEEL
        }

        /// <summary>
        /// One client shared by every download and version check in this class, reused across calls
        /// rather than created per request.
        /// </summary>
        private static readonly HttpClient HttpClient = new HttpClient();

        /// <summary>
        /// 检查电机端固件可升级版本
        /// </summary>
        /// <param name="callback">有新版本返回<code>true</code>，否则返回<code>false</code></param>
        internal static void CheckMotorUpdate(Action<bool> callback)
        {
            Task.Run(async () =>
            {
                Chip[] chips = new Chip[] { Chip.WIRELESS, Chip.MCU };

                int releaseNumber = WorkingDevice.Instance.ReleaseNumber;
                // The release number holds the major part above the low byte and the minor part in
                // the low byte, e.g. 0x0102 gives Version 1.2.
                Version releaseVersion = new Version((releaseNumber >> 8), (byte)releaseNumber);
                Version appVersion = WorkingDevice.Instance.DeviceState.AppVersion;

                // The order matters: index i pairs chips[i] with versions[i], so WIRELESS is
                // compared with the release number and MCU with the app version.
                Version[] versions = new Version[] { releaseVersion, appVersion };

                // i advances only after a chip's check succeeds; a failure retries the same chip,
                // and retryCount is reset for each chip, so each chip gets up to four attempts.
                for (int i = 0, retryCount = 0; i < chips.Length;)
                {
                    try
                    {
                        string url = GetVersionUrl(chips[i]);

                        using var response = await HttpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);

                        response.EnsureSuccessStatusCode();

                        Version version = new Version(await response.Content.ReadAsStringAsync());

                        // The first chip with a newer server version ends the check with true, and
                        // the remaining chip isn't queried.
                        if (version > versions[i])
                        {
                            callback.Invoke(true);
                            return;
                        }
                        i++;
                        retryCount = 0;
                    }
                    catch (Exception)
                    {
                        // After the fourth failed attempt the loop stops without checking the
                        // remaining chip, e.g. an unlisted product ID makes GetVersionUrl throw
                        // NotSupportedException four times and the result is false.
                        if (retryCount >= 3) break;
                        retryCount++;
                    }
                }

                // Reached when neither chip has a newer version or retries ran out, so false
                // covers both "up to date" and "could not check".
                callback.Invoke(false);
            });
        }

        /// <summary>
        /// 检查方向盘端固件可升级版本
        /// </summary>
        /// <param name="callback">有新版本返回<code>true</code>，否则返回<code>false</code></param>
        internal static void CheckWheelUpdate(Action<bool> callback, int retryCount = 0)
        {
            Task.Run(async () =>
            {
                try
                {
                    Version wheelVersion = WorkingDevice.Instance.DeviceState.WheelVersion;
                    using var response = await HttpClient.GetAsync(GetVersionUrl(Chip.WHEEL), HttpCompletionOption.ResponseHeadersRead);
                    response.EnsureSuccessStatusCode();
                    Version latestVersion = new Version(await response.Content.ReadAsStringAsync());
                    // True only when the server version is strictly greater; an equal version
                    // gives false.
                    callback(latestVersion > wheelVersion);
                }
                catch (Exception)
                {
                    // Retries by starting a fresh call with retryCount + 1, so the first call plus
                    // up to three retries run before false is reported; each retry rereads
                    // WheelVersion and the wheel URL.
                    if (retryCount < 3)
                        CheckWheelUpdate(callback, retryCount + 1);
                    else
                        callback(false);
                }
            });
        }

        /// <summary>
        /// 更新电机端固件
        /// </summary>
        /// <param name="progress">当前升级进度更新回调</param>
        /// <param name="status">升级完成、失败回调</param>
        internal static void UpdateMotor(Action<double> progress = null, Action<int> status = null)
        {
            Task.Run(async () =>
           {
               // Both images are downloaded before anything is queued for the device, so a failed
               // download ends with status 1 before any erase command is sent.
               Chip[] chips = new Chip[] { Chip.WIRELESS, Chip.MCU };
               byte[][] results = new byte[chips.Length][];

               int pkgCount = 0;
               // pkgCount totals the chunks of both images and is the denominator of the progress
               // percentage; 56 is the payload size of every write packet.
               int pkgLen = 56;
               try
               {
                   for (int i = 0; i < chips.Length; i++)
                   {
                       Chip chip = chips[i];

                       var response = await HttpClient.GetAsync(GetUrl(chip), HttpCompletionOption.ResponseHeadersRead);

                       response.EnsureSuccessStatusCode();

                       // Ceiling division of Content-Length by 56, e.g. 100 bytes gives 1 + 1 = 2
                       // packets; without a Content-Length header the result is null and pkgCount
                       // is left unchanged.
                       var length = response.Content.Headers.ContentLength / pkgLen + (response.Content.Headers.ContentLength % pkgLen > 0 ? 1 : 0);

                       if (length.HasValue) pkgCount += (int)length.Value;
                       {
                           using (var responseBody = await response.Content.ReadAsStreamAsync())
                           using (var stream = new MemoryStream())
                           {
                               var buffer = new byte[1024 * 8];
                               int bytesRead;

                               // Copies the body in 8 KiB reads until the stream ends, so
                               // results[i] holds the whole image.
                               while ((bytesRead = await responseBody.ReadAsync(buffer, 0, buffer.Length)) > 0)
                               {
                                   await stream.WriteAsync(buffer, 0, bytesRead);
                               }

                               results[i] = stream.ToArray();
                           }
                       }
                   }

                   // completed is shared by the progress callbacks of both chips' packets, so
                   // progress runs toward 100 across the whole motor update rather than per chip.
                   int completed = 0;

                   for (int i = 0; i < chips.Length; i++)
                   {
                       Chip chip = chips[i];

                       // Erase is queued first for each chip; WaitTime 5000 makes the
                       // UpgradeDevice writer pause that long after sending it, and OnError turns
                       // a device error or timeout into status 2.
                       UpgradeDevice.Instance.Write(new Commands.RequestCommand(new byte[] { 0x01, chip.GetEraseCmd(), 0x00 }) { WaitTime = 5000, OnError = (x) => { status?.Invoke(2); } });

                       byte[] result = results[i];

                       // addr counts packets, not bytes, and restarts at 0 for each chip.
                       int addr = 0;

                       for (int index = 0; index < result.Length; index += pkgLen)
                       {
                           // A 63-byte packet: byte 0 is 0x01, byte 1 the chip's write command,
                           // byte 2 the chunk size 56, bytes 3–4 the packet index, bytes 5–60 the
                           // payload; bytes 61 and 62 stay zero.
                           byte[] data = new byte[1 + 2 + 1 + 2 + pkgLen + 1];

                           data[0] = 0x01;
                           data[1] = chip.GetWriteCmd();
                           data[2] = (byte)pkgLen;

                           // The index is truncated to ushort and written in BitConverter byte
                           // order, which is little-endian on common .NET platforms.
                           BitConverter.GetBytes((ushort)addr).CopyTo(data, 3);

                           // Prefills the 56 payload bytes with 0xFF so a short last chunk is
                           // padded, e.g. a 100-byte image sends 56 bytes, then 44 bytes plus 12
                           // bytes of 0xFF.
                           for (int q = 5; q < data.Length - 2; q++) data[q] = 0xFF;

                           // Math.Min keeps the copy inside the image on the last chunk.
                           Buffer.BlockCopy(result, index, data, 5, Math.Min(result.Length - index, pkgLen));

                           // Write only enqueues; progress is raised when UpgradeDevice receives
                           // the device's reply to this packet, not when the packet is built.
                           UpgradeDevice.Instance.Write(new Commands.RequestCommand(data)
                           {
                               Callback = (x) => { progress?.Invoke((++completed) * 100d / pkgCount); },
                               OnError = (x) => { status?.Invoke(2); }
                           });
                           addr++;
                       }
                   }

                   // Only the MCU finish command is queued here; its acknowledgement reports
                   // status 0, which can only come after all earlier commands were answered,
                   // because a timeout clears the queue including this command.
                   UpgradeDevice.Instance.Write(new Commands.RequestCommand(new byte[] { 0x01, Chip.MCU.GetFinishCmd(), 0x00 })
                   {
                       Callback = (x) =>
                       {
                           status?.Invoke(0);
                       }
                   });
               }
               catch (Exception)
               {
                   // Download failures, HTTP errors and NotSupportedException from GetUrl end here
                   // with status 1; errors reported later by the device arrive as status 2
                   // instead.
                   status?.Invoke(1);
               }
           });
        }

        /// <summary>
        /// 更新方向盘端固件
        /// </summary>
        /// <param name="progress">当前升级进度更新回调</param>
        /// <param name="status">升级完成、失败回调</param>
        internal static void UpdateWheel(Action<double> progress = null, Action<int> status = null)
        {
            // Same download-then-flash sequence as UpdateMotor for the single WHEEL image, except
            // that flashing happens inside the download's using block and the finish step queues
            // two commands.
            Task.Run(async () =>
            {
                int pkgCount = 0;
                int pkgLen = 56;

                try
                {
                    var response = await HttpClient.GetAsync(GetUrl(Chip.WHEEL), HttpCompletionOption.ResponseHeadersRead);

                    response.EnsureSuccessStatusCode();

                    var length = response.Content.Headers.ContentLength / pkgLen + (response.Content.Headers.ContentLength % pkgLen > 0 ? 1 : 0);

                    // Same ceiling division as in UpdateMotor, e.g. 112 bytes gives 2 packets.
                    if (length.HasValue) pkgCount += (int)length.Value;
                    {
                        using (var responseBody = await response.Content.ReadAsStreamAsync())
                        using (var stream = new MemoryStream())
                        {
                            var buffer = new byte[1024 * 8];
                            int bytesRead;

                            while ((bytesRead = await responseBody.ReadAsync(buffer, 0, buffer.Length)) > 0)
                            {
                                await stream.WriteAsync(buffer, 0, bytesRead);
                            }

                            var result = stream.ToArray();

                            // Erase is queued only after the whole image is in memory, so a
                            // download error ends with status 1 before any erase is sent.
                            UpgradeDevice.Instance.Write(new Commands.RequestCommand(new byte[] { 0x01, Chip.WHEEL.GetEraseCmd(), 0x00 }) { WaitTime = 5000, OnError = (x) => { status?.Invoke(2); } });

                            int completed = 0;
                            int addr = 0;

                            for (int index = 0; index < result.Length; index += pkgLen)
                            {
                                byte[] data = new byte[1 + 2 + 1 + 2 + pkgLen + 1];

                                data[0] = 0x01;
                                data[1] = Chip.WHEEL.GetWriteCmd();
                                data[2] = (byte)pkgLen;

                                BitConverter.GetBytes((ushort)addr).CopyTo(data, 3);

                                for (int q = 5; q < data.Length - 2; q++)
                                {
                                    data[q] = 0xFF;
                                }

                                Buffer.BlockCopy(result, index, data, 5, Math.Min(result.Length - index, pkgLen));

                                UpgradeDevice.Instance.Write(new Commands.RequestCommand(data)
                                {
                                    Callback = (x) => { progress?.Invoke((++completed) * 100d / pkgCount); },
                                    OnError = (x) => { status?.Invoke(2); }
                                });

                                addr++;
                            }

                            // The WHEEL finish command has no callback; completion is signalled by
                            // the MCU finish command queued after it, whose acknowledgement
                            // reports status 0.
                            UpgradeDevice.Instance.Write(new Commands.RequestCommand(new byte[] { 0x01, Chip.WHEEL.GetFinishCmd(), 0x00 }));

                            UpgradeDevice.Instance.Write(new Commands.RequestCommand(new byte[] { 0x01, Chip.MCU.GetFinishCmd(), 0x00 })
                            {
                                Callback = (x) => { status?.Invoke(0); }
                            });
                        }
                    }
                }
                catch (Exception)
                {
                    status?.Invoke(1);
                }
            });
        }

        /// <summary>
        /// Picks the image URL for a chip: MCU by HID vendor and product ID, WIRELESS by vendor ID
        /// only, WHEEL by the wheel product ID in WorkingDevice's state; each listed product ID
        /// pair maps to one image.
        /// </summary>
        private static string GetUrl(this Chip chip)
        {
            // Uses WorkingDevice's HID device when present, otherwise UpgradeDevice's; with
            // neither, both IDs are null and MCU and WIRELESS fall through to the exception.
            int? vendorId = (WorkingDevice.Instance.Device ?? UpgradeDevice.Instance.Device)?.VendorId;
            int? productId = (WorkingDevice.Instance.Device ?? UpgradeDevice.Instance.Device)?.ProductId;

            switch (chip)
            {
                case Chip.MCU:
                    if (vendorId.HasValue)
                    {
                        switch (vendorId.Value)
                        {
                            case 4607://VD5
                                if (productId.HasValue)
                                {
                                    switch (productId.Value)
                                    {
                                        case 0xA000: return "https://firmware.example/update/SimRaceTool/vd_455_fw.bin";
                                        case 0xA001: return "https://firmware.example/update/SimRaceTool/vd_455_fw.bin";
                                        case 0xA002: return "https://firmware.example/update/SimRaceTool/DP1X_2NM_455_APP.bin";
                                        case 0xA003: return "https://firmware.example/update/SimRaceTool/DP1X_2NM_455_APP.bin";
                                        case 0xA004: return "https://firmware.example/update/SimRaceTool/DM1T_4NM_455_APP.bin";
                                        case 0xA005: return "https://firmware.example/update/SimRaceTool/DM1T_4NM_455_APP.bin";
                                        case 0xA006: return "https://firmware.example/update/SimRaceTool/DM1X_4NM_455_APP.bin";
                                        case 0xA007: return "https://firmware.example/update/SimRaceTool/DM1X_4NM_455_APP.bin";
                                        case 0xA008: return "https://firmware.example/update/SimRaceTool/DM1X_6NM_455_APP.bin";
                                        case 0xA009: return "https://firmware.example/update/SimRaceTool/DM1X_6NM_455_APP.bin";
                                        case 0xA00A: return "https://firmware.example/update/SimRaceTool/DM1X_8NM_455_APP.bin";
                                        case 0xA00B: return "https://firmware.example/update/SimRaceTool/DM1X_8NM_455_APP.bin";
                                        case 0xA00C: return "https://firmware.example/update/SimRaceTool/DM1X_10NM_455_APP.bin";
                                        case 0xA00D: return "https://firmware.example/update/SimRaceTool/DM1X_10NM_455_APP.bin";
                                        case 0xA00E: return "https://firmware.example/update/SimRaceTool/DM1X_15NM_455_APP.bin";
                                        case 0xA00F: return "https://firmware.example/update/SimRaceTool/DM1X_15NM_455_APP.bin";
                                        case 0xA010: return "https://firmware.example/update/SimRaceTool/DDW_NITRO_455_APP.bin";
                                        case 0xA011: return "https://firmware.example/update/SimRaceTool/DDW_NITRO_455_APP.bin";
                                    }
                                }
                                break;
                            case 0x36E6:
                                if (productId.HasValue)
                                {
                                    switch (productId.Value)
                                    {
                                        case 0x4002: return "https://firmware.example/update/SimRaceTool/VD10_455_APP.bin";
                                        case 0x4003: return "https://firmware.example/update/SimRaceTool/VD10_455_APP.bin";
                                        case 0x400C: return "https://firmware.example/update/SimRaceTool/VD4_455_APP.bin";
                                        case 0x400D: return "https://firmware.example/update/SimRaceTool/VD4_455_APP.bin";
                                        case 0x400E: return "https://firmware.example/update/SimRaceTool/VD6_455_APP.bin";
                                        case 0x400F: return "https://firmware.example/update/SimRaceTool/VD6_455_APP.bin";
                                    }
                                }
                                break;
                        }
                    }
                    break;
                case Chip.WIRELESS:
                    if (vendorId.HasValue)
                    {
                        switch (vendorId.Value)
                        {
                            case 4607://VD5
                                return "https://firmware.example/update/SimRaceTool/DM_DP_582_APP.bin";
                            case 0x36E6://VD Receiver
                                return "https://firmware.example/update/SimRaceTool/VD_582_APP.bin";
                        }
                    }
                    break;
                case Chip.WHEEL:
                    // The wheel is identified by WheelProductId from the device state rather than
                    // by the HID IDs read above.
                    switch (WorkingDevice.Instance.DeviceState.WheelProductId)
                    {
                        case 0xA001: return "https://firmware.example/update/SimRaceTool/W_CS_R2_APP.bin";
                        case 0xA003: return "https://firmware.example/update/SimRaceTool/W_DS_R2_APP.bin";
                        case 0xA005: return "https://firmware.example/update/SimRaceTool/W_AS_APP.bin";
                        case 0xA103: return "https://firmware.example/update/SimRaceTool/W000A_APP.bin";
                        case 0xA105: return "https://firmware.example/update/SimRaceTool/W000T_APP.bin";
                    }
                    break;
            }
            // Any chip, vendor or product not listed ends here; every caller in this class catches
            // it and reports false or status 1.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Mirrors GetUrl's table with version-file URLs; an entry added to one table needs its
        /// match in the other so a check and an update pick the same product.
        /// </summary>
        private static string GetVersionUrl(this Chip chip)
        {
            int? vendorId = (WorkingDevice.Instance.Device ?? UpgradeDevice.Instance.Device)?.VendorId;
            int? productId = (WorkingDevice.Instance.Device ?? UpgradeDevice.Instance.Device)?.ProductId;

            switch (chip)
            {
                case Chip.MCU:
                    if (vendorId.HasValue)
                    {
                        switch (vendorId.Value)
                        {
                            case 4607:
                                if (productId.HasValue)
                                {
                                    switch (productId.Value)
                                    {
                                        case 0xA000: return "https://firmware.example/update/SimRaceTool/vd_455_ver.bin";
                                        case 0xA001: return "https://firmware.example/update/SimRaceTool/vd_455_ver.bin";
                                        case 0xA002: return "https://firmware.example/update/SimRaceTool/DP1X_2NM_455_VER.bin";
                                        case 0xA003: return "https://firmware.example/update/SimRaceTool/DP1X_2NM_455_VER.bin";
                                        case 0xA004: return "https://firmware.example/update/SimRaceTool/DM1T_4NM_455_VER.bin";
                                        case 0xA005: return "https://firmware.example/update/SimRaceTool/DM1T_4NM_455_VER.bin";
                                        case 0xA006: return "https://firmware.example/update/SimRaceTool/DM1X_4NM_455_VER.bin";
                                        case 0xA007: return "https://firmware.example/update/SimRaceTool/DM1X_4NM_455_VER.bin";
                                        case 0xA008: return "https://firmware.example/update/SimRaceTool/DM1X_6NM_455_VER.bin";
                                        case 0xA009: return "https://firmware.example/update/SimRaceTool/DM1X_6NM_455_VER.bin";
                                        case 0xA00A: return "https://firmware.example/update/SimRaceTool/DM1X_8NM_455_VER.bin";
                                        case 0xA00B: return "https://firmware.example/update/SimRaceTool/DM1X_8NM_455_VER.bin";
                                        case 0xA00C: return "https://firmware.example/update/SimRaceTool/DM1X_10NM_455_VER.bin";
                                        case 0xA00D: return "https://firmware.example/update/SimRaceTool/DM1X_10NM_455_VER.bin";
                                        case 0xA00E: return "https://firmware.example/update/SimRaceTool/DM1X_15NM_455_VER.bin";
                                        case 0xA00F: return "https://firmware.example/update/SimRaceTool/DM1X_15NM_455_VER.bin";
                                        case 0xA010: return "https://firmware.example/update/SimRaceTool/DDW_NITRO_455_VER.bin";
                                        case 0xA011: return "https://firmware.example/update/SimRaceTool/DDW_NITRO_455_VER.bin";
                                    }
                                }
                                break;
                            case 0x36E6:
                                if (productId.HasValue)
                                {
                                    switch (productId.Value)
                                    {
                                        case 0x4002: return "https://firmware.example/update/SimRaceTool/VD10_455_VER.bin";
                                        case 0x4003: return "https://firmware.example/update/SimRaceTool/VD10_455_VER.bin";
                                        case 0x400C: return "https://firmware.example/update/SimRaceTool/VD4_455_VER.bin";
                                        case 0x400D: return "https://firmware.example/update/SimRaceTool/VD4_455_VER.bin";
                                        case 0x400E: return "https://firmware.example/update/SimRaceTool/VD6_455_VER.bin";
                                        case 0x400F: return "https://firmware.example/update/SimRaceTool/VD6_455_VER.bin";
                                    }
                                }
                                break;
                        }
                    }
                    break;
                case Chip.WIRELESS:
                    if (vendorId.HasValue)
                    {
                        switch (vendorId.Value)
                        {
                            case 4607:
                                return "https://firmware.example/update/SimRaceTool/DM_DP_582_VER.bin";
                            case 0x36E6:
                                return "https://firmware.example/update/SimRaceTool/VD_582_VER.bin";
                        }
                    }
                    break;
                case Chip.WHEEL:
                    switch (WorkingDevice.Instance.DeviceState.WheelProductId)
                    {
                        case 0xA001: return "https://firmware.example/update/SimRaceTool/W_CS_R2_VER.bin";
                        case 0xA003: return "https://firmware.example/update/SimRaceTool/W_DS_R2_VER.bin";
                        case 0xA005: return "https://firmware.example/update/SimRaceTool/W_AS_VER.bin";
                        case 0xA103: return "https://firmware.example/update/SimRaceTool/W000A_VER.bin";
                        case 0xA105: return "https://firmware.example/update/SimRaceTool/W000T_VER.bin";
                    }
                    break;
            }
            throw new NotSupportedException();
        }

        /// <summary>
        /// Second byte of the erase packet queued before a chip's data packets.
        /// </summary>
        private static byte GetEraseCmd(this Chip chip)
        {
            switch (chip)
            {
                case Chip.MCU: return 0x81;
                case Chip.WIRELESS: return 0xC1;
                case Chip.WHEEL: return 0xA1;
            }
            throw new NotSupportedException();
        }

        /// <summary>
        /// Second byte of each data packet sent for the chip.
        /// </summary>
        private static byte GetWriteCmd(this Chip chip)
        {
            switch (chip)
            {
                case Chip.MCU: return 0x80;
                case Chip.WIRELESS: return 0xC0;
                case Chip.WHEEL: return 0xA0;
            }
            throw new NotSupportedException();
        }

        /// <summary>
        /// Second byte of the finish packet; the MCU value matches the byte
        /// UpgradeDevice.ExitUpgradeMode sends.
        /// </summary>
        private static byte GetFinishCmd(this Chip chip)
        {
            switch (chip)
            {
                case Chip.MCU: return 0x83;
                case Chip.WIRELESS: return 0xC3;
                case Chip.WHEEL: return 0xA3;
            }
            throw new NotSupportedException();
        }
    }
}
