/*
 * Checks for and installs firmware updates for the attached device's chips over HTTP. The Check
 * methods fetch a small version file from a URL chosen by GetVersionUrl, parse it as a Version and
 * pass a bool to the caller's callback. The Update methods download a firmware image chosen by
 * GetUrl, then write an erase command, a run of fixed-size data packages and finish commands
 * through UpgradeDevice.Instance. Device identity comes from WorkingDevice.Instance, falling back
 * to UpgradeDevice.Instance, plus the wheel and pedals product IDs held in DeviceState. Each Check
 * and Update method returns at once and does its work on a thread-pool task, reporting only
 * through callbacks.
 */
using HidApiWarpper;
using SimRaceTool.SDK.Commands;
using System;
using System.Buffers;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace SimRaceTool.SDK
{
    internal static class DeviceUpgrader
    {
        /// <summary>
        /// One client is shared by every version check and firmware download in this class rather
        /// than created per request.
        /// </summary>
        private static readonly HttpClient HttpClient = new HttpClient();

        /// <summary>
        /// Chips addressed by the URL and command lookups. Only MCU, WIRELESS and WHEEL map to
        /// command bytes; any other value makes GetEraseCmd, GetWriteCmd and GetFinishCmd throw
        /// NotSupportedException.
        /// </summary>
        private enum Chip
        {
            MCU,
            WIRELESS,
            WHEEL,
            SHIFT,
            PEDALS,
            HANDBRAKE
        }

        /// <summary>
        /// Reports true as soon as WIRELESS or MCU has a newer published version, checking WIRELESS
        /// first. It reports false when both are current or when one chip fails four attempts in a
        /// row. The callback runs on the thread-pool task, not on the caller's thread.
        /// </summary>
        internal static void CheckMotorUpdate(Action<bool> callback)
        {
             Task.Run(async () =>
            {
                // chips and versions are parallel arrays: WIRELESS is compared with the version
                // built from ReleaseNumber, and MCU with DeviceState.AppVersion. Their orders must
                // stay matched when a chip is added.
                var chips = new Chip[] { Chip.WIRELESS, Chip.MCU };
                var releaseNumber = WorkingDevice.Instance.ReleaseNumber;
                // The bits above the low byte become the major part and the low byte becomes the
                // minor part, so ReleaseNumber 0x0203 gives Version 2.3.
                var releaseVersion = new Version(releaseNumber >> 8, (byte)releaseNumber);
                var appVersion = WorkingDevice.Instance.DeviceState.AppVersion;
                var versions = new Version[] { releaseVersion, appVersion };
                // retryCount counts failures for the current chip only and is reset when that chip
                // succeeds, so each chip gets one try plus up to three retries.
                int i = 0, retryCount = 0;
                while (i < chips.Length)
                {
                    try
                    {
                        var url = GetVersionUrl(chips[i]);
                        using var response = await HttpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
                        response.EnsureSuccessStatusCode();
                        // The body must parse as a dotted version string. A malformed body throws
                        // and is handled as a failed attempt, the same way as a network error or a
                        // non-success HTTP status.
                        var latestVersion = new Version(await response.Content.ReadAsStringAsync());
                        // A newer chip ends the check immediately, so MCU is not queried when
                        // WIRELESS already has a newer version.
                        if (latestVersion > versions[i])
                        {
                            callback.Invoke(true);
                            return;
                        }
                        i++;
                        retryCount = 0;
                    }
                    catch (Exception)
                    {
                        // The retry is immediate and requests the same chip again, because i is
                        // not advanced. Three failures followed by a success move on to the next
                        // chip; a fourth failure reports false without checking the remaining
                        // chip. An unsupported device ID from GetVersionUrl is retried the same
                        // way.
                        if(retryCount < 3)
                        {
                            retryCount++;
                            continue;
                        }
                        callback.Invoke(false);
                        return;
                    }
                }
                callback.Invoke(false);
            });
        }

        /// <summary>
        /// Compares DeviceState.WheelVersion with the published wheel version. A failure starts a
        /// fresh call with retryCount incremented, which runs on a new task and reads the wheel
        /// state and URL again. When the call made with retryCount 3 fails, false is reported, so a
        /// call started at 0 makes four attempts in all.
        /// </summary>
        internal static void CheckWheelUpdate(Action<bool> callback, int retryCount = 0) 
        {
            Task.Run(async () =>
            {
                try
                {
                    var wheelVersion = WorkingDevice.Instance.DeviceState.WheelVersion;
                    var url = GetVersionUrl(Chip.WHEEL);
                    using var response = await HttpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
                    response.EnsureSuccessStatusCode();
                    var latestVersion = new Version(await response.Content.ReadAsStringAsync());

                    // Only a strictly greater published version gives true; an equal or older one
                    // gives false.
                    callback.Invoke(latestVersion > wheelVersion);                    
                }
                catch (Exception)
                {
                    if(retryCount < 3)
                    {
                        // Returning here keeps this attempt from also reporting false; the retried
                        // call owns the final callback.
                        CheckWheelUpdate(callback, retryCount + 1);
                        return;
                    }
                    callback.Invoke(false);
                }
            });
        }

        /// <summary>
        /// Follows the same pattern as CheckWheelUpdate for the pedals. The installed version comes
        /// from DeviceState.PedalsVersion and the URL from the pedals product ID, with four
        /// attempts in all when started at retryCount 0.
        /// </summary>
        internal static void CheckPedalsUpdate(Action<bool> callback, int retryCount = 0)
        {
            Task.Run(async () =>
            {
                try
                {
                    var currentPedalsVersion = WorkingDevice.Instance.DeviceState.PedalsVersion;
                    var url = GetVersionUrl(Chip.PEDALS);
                    using var response = await HttpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
                    response.EnsureSuccessStatusCode();
                    var latestVersion = new Version(await response.Content.ReadAsStringAsync());

                    callback.Invoke(latestVersion > currentPedalsVersion);
                }
                catch (Exception)
                {
                    if (retryCount < 3)
                    {
                        CheckPedalsUpdate(callback, retryCount + 1);
                        return;
                    }
                    callback.Invoke(false);
                }
            });
        }

        /// <summary>
        /// Downloads the WIRELESS and MCU images in full before writing anything, so a download
        /// failure aborts before any erase is sent. It then handles each chip in turn: an erase
        /// command, the image split into packages, and, after both chips, one MCU finish command.
        /// status receives 1 if this task throws, 2 from any command's OnError and 0 from the
        /// finish callback. progress receives a percentage across both images.
        /// </summary>
        internal static void UpdateMotor(Action<double>? progress = null, Action<int>? status = null)
        {
            Task.Run(async () =>
            {
                int completed = 0;

                var chips = new Chip[] { Chip.WIRELESS, Chip.MCU };
                // Holds each downloaded image at the same index as its chip in chips.
                byte[][] results = new byte[chips.Length][];

                // pkgCount totals the packages of both images, so progress reaches 100 only after
                // the last package of the second chip.
                int pkgCount = 0;
                int pkgLen = 56;

                try
                {
                    for (int i = 0; i < chips.Length; i++)
                    {
                        var chip = chips[i];

                        var url = GetUrl(chip);
                        var response = await HttpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
                        response.EnsureSuccessStatusCode();

                        var contentLength = response.Content.Headers.ContentLength;
                        // This is ceiling division on the Content-Length header: 100 bytes gives
                        // 100/56 = 1, plus 1 for the 44-byte remainder, so 2 packages. A missing
                        // header leaves pkgs null and adds nothing to pkgCount. The count relies
                        // on the header, not on the bytes actually read.
                        var pkgs = contentLength / pkgLen;
                        if ((contentLength % pkgLen) > 0) pkgs++;
                        if (pkgs != null) pkgCount += (int)pkgs;

                        // The body is copied into memory in 8192-byte reads, so the whole image is
                        // available before any package is built.
                        using (var responseBody = await response.Content.ReadAsStreamAsync())
                        {
                            using var stream = new MemoryStream();

                            byte[] buffer = new byte[8192];
                            int bytesRead;                            
                            while ((bytesRead = await responseBody.ReadAsync(buffer)) > 0)
                            {
                                await stream.WriteAsync(buffer.AsMemory(0, bytesRead));
                            }

                            results[i] = stream.ToArray();
                        }
                    }

                    for (int j = 0; j < chips.Length; j++)
                    {
                        var chip = chips[j];

                        // Each chip is erased before its packages are written. Only the erase
                        // request sets WaitTime to 5000; the packages and the finish request leave
                        // it unset.
                        UpgradeDevice.Instance.Write(new RequestCommand([0x01, chip.GetEraseCmd(), 0x00]) { WaitTime = 5000, OnError = o => status?.Invoke(2) });

                        byte[] result = results[j];
                        int pkgIndex = 0;
                        // Walks the image in 56-byte steps. For a 100-byte image, i takes the
                        // values 0 and 56, and the second package carries 44 bytes.
                        for (int i = 0; i < result.Length; i += pkgLen)
                        {
                            // Each package is 63 bytes. Byte 0 is 0x01, byte 1 is the chip's write
                            // command, byte 2 is the payload length, bytes 3-4 hold the index,
                            // bytes 5-60 hold the payload, and bytes 61-62 stay zero.
                            byte[] pkg = new byte[7 + pkgLen];
                            pkg[0] = 0x01;
                            pkg[1] = chip.GetWriteCmd();
                            // The length byte is always 56, even for a short final chunk, whose
                            // unused tail is padded instead.
                            pkg[2] = (byte)pkgLen;
                            // BitConverter writes in the host's byte order, which puts the low
                            // byte first on little-endian machines. The index restarts at 0 for
                            // each chip and is stored as a 16-bit value.
                            BitConverter.GetBytes((short)pkgIndex).CopyTo(pkg, 3);
                            // Filling with 0xFF before copying leaves the unused tail of a short
                            // last chunk as 0xFF. For example, a 44-byte chunk fills bytes 5-48
                            // and leaves bytes 49-60 as 0xFF.
                            Array.Fill(pkg, (byte)0xff, 5, pkgLen);
                            Array.Copy(result, i, pkg, 5, Math.Min(result.Length - i, pkgLen));

                            var req = new RequestCommand(pkg);
                            // completed is shared by every package callback across both chips.
                            // With pkgCount 200, the 50th callback reports 50 * 100 / 200.0 =
                            // 25.0.
                            req.Callback = o => progress?.Invoke(++completed * 100 / (double)pkgCount);
                            req.OnError = o => status?.Invoke(2);
                            UpgradeDevice.Instance.Write(req);

                            pkgIndex++;
                        }
                    }

                    // Sent once after both chips' packages, and its callback is the only place
                    // where this method reports status 0.
                    UpgradeDevice.Instance.Write(new RequestCommand([0x01, Chip.MCU.GetFinishCmd(), 0x00]) { Callback = o => status?.Invoke(0) });
                }
                catch (Exception e)
                {
                    // Catches download failures, unsupported device IDs from GetUrl and exceptions
                    // thrown while building or writing commands. Device-side errors reach status
                    // only through OnError, as 2.
                    status?.Invoke(1);
                }
            });
        }

        /// <summary>
        /// A single-image version of UpdateMotor for the wheel. It downloads the image chosen from
        /// DeviceState.WheelProductId, erases, and writes 63-byte packages with the same layout. It
        /// then sends the WHEEL finish followed by the MCU finish, whose callback reports status 0.
        /// Status 1, status 2 and progress behave as in UpdateMotor.
        /// </summary>
        internal static void UpdateWheel(Action<double>? progress = null, Action<int>? status = null)
        {
            Task.Run(async () =>
            {
                int completed = 0;

                int pkgCount = 0;
                int pkgLen = 56;

                try
                {
                    var url = GetUrl(Chip.WHEEL);
                    var response = await HttpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
                    response.EnsureSuccessStatusCode();

                    // The package count uses the same ceiling division and missing-header handling
                    // as UpdateMotor, for this one image.
                    var contentLength = response.Content.Headers.ContentLength;
                    var pkgs = contentLength / pkgLen;
                    if ((contentLength % pkgLen) > 0) pkgs++;
                    if (pkgs != null) pkgCount += (int)pkgs;
                    using (var responseBody = await response.Content.ReadAsStreamAsync())
                    {
                        using var stream = new MemoryStream();

                        byte[] buffer = new byte[8192];
                        int bytesRead;
                        while ((bytesRead = await responseBody.ReadAsync(buffer)) > 0)
                        {
                            await stream.WriteAsync(buffer.AsMemory(0, bytesRead));
                        }

                        var result = stream.ToArray();
                        // The erase is sent only after the whole image has been read into memory.
                        UpgradeDevice.Instance.Write(new RequestCommand([0x01, Chip.WHEEL.GetEraseCmd(), 0x00]) { WaitTime = 5000, OnError = o => status?.Invoke(2) });

                        int pkgIndex = 0;
                        for (int i = 0; i < result.Length; i += pkgLen)
                        {
                            byte[] pkg = new byte[7 + pkgLen];
                            pkg[0] = 0x01;
                            pkg[1] = Chip.WHEEL.GetWriteCmd();
                            pkg[2] = (byte)pkgLen;
                            BitConverter.GetBytes((short)pkgIndex).CopyTo(pkg, 3);
                            Array.Fill(pkg, (byte)0xff, 5, pkgLen);
                            Array.Copy(result, i, pkg, 5, Math.Min(result.Length - i, pkgLen));

                            UpgradeDevice.Instance.Write(new RequestCommand(pkg) { Callback = o => progress?.Invoke(++completed * 100 / (double)pkgCount), OnError = o => status?.Invoke(2) });

                            pkgIndex++;
                        }

                        // The WHEEL finish has no callback or error handler; only the MCU finish
                        // after it reports completion.
                        UpgradeDevice.Instance.Write(new RequestCommand([0x01, Chip.WHEEL.GetFinishCmd(), 0x00]));
                        UpgradeDevice.Instance.Write(new RequestCommand([0x01, Chip.MCU.GetFinishCmd(), 0x00]) { Callback = o => status?.Invoke(0) });
                    }
                }
                catch (Exception e)
                {
                    status?.Invoke(1);
                }
            });
        }

        /// <summary>
        /// Downloads the image chosen from DeviceState.PedalsProductId and writes it with the same
        /// erase, package and finish sequence as UpdateWheel. It uses the WHEEL erase, write and
        /// finish command bytes, followed by the closing MCU finish.
        /// </summary>
        internal static void UpdatePedals(Action<double>? progress = null, Action<int>? status = null)
        {
            Task.Run(async () =>
            {
                int completed = 0;
                int pkgCount = 0;
                int bufferLen = 8192;
                int pkgLen = 56;

                try
                {
                    var url = GetUrl(Chip.PEDALS);
                    var response = await HttpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
                    response.EnsureSuccessStatusCode();

                    var contentLength = response.Content.Headers.ContentLength;
                    // This is ceiling division in floating point: a 100-byte image gives
                    // ceil(1.79) = 2 packages. If Content-Length is missing, the cast of the null
                    // value throws, and the method ends with status 1.
                    pkgCount = (int)Math.Ceiling((double)contentLength / pkgLen);

                    using (var responseBody = await response.Content.ReadAsStreamAsync())
                    {
                        using var stream = new MemoryStream();

                        byte[] buffer = new byte[bufferLen];
                        int bytesRead;
                        while ((bytesRead = await responseBody.ReadAsync(buffer)) > 0)
                        {
                            await stream.WriteAsync(buffer.AsMemory(0, bytesRead));
                        }

                        var result = stream.ToArray();
                        UpgradeDevice.Instance.Write(new RequestCommand([0x01, Chip.WHEEL.GetEraseCmd(), 0x00]) { WaitTime = 5000, OnError = o => status?.Invoke(2) });

                        int pkgIndex = 0;
                        for (int i = 0; i < result.Length; i += pkgLen)
                        {
                            byte[] pkg = new byte[7 + pkgLen];
                            pkg[0] = 0x01;
                            pkg[1] = Chip.WHEEL.GetWriteCmd();
                            pkg[2] = (byte)pkgLen;
                            BitConverter.GetBytes((short)pkgIndex).CopyTo(pkg, 3);
                            Array.Fill(pkg, (byte)0xff, 5, pkgLen);
                            Array.Copy(result, i, pkg, 5, Math.Min(result.Length - i, pkgLen));

                            UpgradeDevice.Instance.Write(new RequestCommand(pkg) { Callback = o => progress?.Invoke(++completed * 100 / (double)pkgCount), OnError = o => status?.Invoke(2) });

                            pkgIndex++;
                        }

                        UpgradeDevice.Instance.Write(new RequestCommand([0x01, Chip.WHEEL.GetFinishCmd(), 0x00]));
                        UpgradeDevice.Instance.Write(new RequestCommand([0x01, Chip.MCU.GetFinishCmd(), 0x00]) { Callback = o => status?.Invoke(0) });
                    }
                }
                catch (Exception e)
                {
                    status?.Invoke(1);
                }
            });
        }

        /// <summary>
        /// Maps a chip and the attached device's IDs to a firmware image URL. MCU needs a matching
        /// vendor and product ID pair. WIRELESS returns a specific image for six product IDs of
        /// vendor 0x11FF and a default image for everything else, even when no device is attached.
        /// WHEEL and PEDALS use only the product ID stored in DeviceState and ignore the vendor.
        /// Unmatched cases throw NotSupportedException, which the Update methods report as status
        /// 1.
        /// </summary>
        private static string GetUrl(this Chip chip)
        {
            // Prefers WorkingDevice's device and falls back to UpgradeDevice's. With neither, both
            // IDs are null and no MCU case matches.
            var device = WorkingDevice.Instance.Device ?? UpgradeDevice.Instance.Device;
            var vendorId = device?.VendorId;
            var productId = device?.ProductId;

            switch (chip)
            {
                case Chip.MCU:
                    switch (vendorId)
                    {                       
                        // Product IDs are listed in pairs that share one image. A new model has to
                        // be added here and in GetVersionUrl with the same pairing, so that a
                        // check and an update resolve to the same files.
                        case 0x36E6:
                            switch (productId)
                            {                               
                                case 0x4002:
                                case 0x4003:
                                    return "https://updates.example/update/SimRaceTool/VD10_455_APP.bin";
                                case 0x400C:
                                case 0x400D:
                                    return "https://updates.example/update/SimRaceTool/VD4_455_APP.bin";
                                case 0x400E:
                                case 0x400F:
                                    return "https://updates.example/update/SimRaceTool/VD6_455_APP.bin";                                                                
                            }
                            break;
                        case 0x11FF:
                            switch (productId)
                            {
                                case 0xA000:
                                case 0xA001:
                                    return "https://updates.example/update/SimRaceTool/vd_455_fw.bin";
                                case 0xA002:
                                case 0xA003:
                                    return "https://updates.example/update/SimRaceTool/DP1X_2NM_455_APP.bin";
                                case 0xA004:
                                case 0xA005:
                                    return "https://updates.example/update/SimRaceTool/DM1T_4NM_455_APP.bin";
                                case 0xA006:
                                case 0xA007:
                                    return "https://updates.example/update/SimRaceTool/DM1X_4NM_455_APP.bin";
                                case 0xA008:
                                case 0xA009:
                                    return "https://updates.example/update/SimRaceTool/DM1X_6NM_455_APP.bin";
                                case 0xA00A:
                                case 0xA00B:
                                    return "https://updates.example/update/SimRaceTool/DM1X_8NM_455_APP.bin";
                                case 0xA00C:
                                case 0xA00D:
                                    return "https://updates.example/update/SimRaceTool/DM1X_10NM_455_APP.bin";
                                case 0xA00E:
                                case 0xA00F:
                                    return "https://updates.example/update/SimRaceTool/DM1X_15NM_455_APP.bin";
                                case 0xA010:
                                case 0xA011:
                                    return "https://updates.example/update/SimRaceTool/DDW_NITRO_455_APP.bin";
                                case 0xA014:
                                case 0xA015:
                                    return "https://updates.example/update/SimRaceTool/DDW_BRIVOTO_455_APP.bin";
                                case 0xA016:
                                case 0xA017:
                                    return "https://updates.example/update/SimRaceTool/DM1T_10NM_455_APP.bin";
                                case 0xA018:
                                case 0xA019:
                                    return "https://updates.example/update/SimRaceTool/DM1T_15NM_455_APP.bin";

                            }
                            break;
                    }
                    // Each break reached inside the MCU branch ends at the NotSupportedException
                    // below.
                    break;
                case Chip.WIRELESS:
                    if (vendorId == 0x11FF)
                    {
                        switch (productId)
                        {
                            case 0xA004:
                            case 0xA005:
                            case 0xA016:
                            case 0xA017:
                            case 0xA018:
                            case 0xA019:
                                return "https://updates.example/update/SimRaceTool/DM1T_582_APP.bin";
                        }
                    }
                    return "https://updates.example/update/SimRaceTool/VD_582_APP.bin";
                case Chip.WHEEL:                    
                    // The wheel's own product ID replaces the one from the HID device, so the
                    // device variable's product ID does not affect this chip.
                    productId = WorkingDevice.Instance.DeviceState.WheelProductId;
                    switch (productId)
                    {
                        case 0xA001:
                            return "https://updates.example/update/SimRaceTool/W_CS_R2_APP.bin";
                        case 0xA003:
                            return "https://updates.example/update/SimRaceTool/W_DS_R2_APP.bin";
                        case 0xA005:
                            return "https://updates.example/update/SimRaceTool/W_AS_APP.bin";
                        case 0xA103:
                            return "https://updates.example/update/SimRaceTool/W000A_APP.bin";
                        case 0xA105:
                            return "https://updates.example/update/SimRaceTool/W000T_APP.bin";
                    }
                    break;
                case Chip.PEDALS:
                    // The pedals' product ID from DeviceState is used instead of the HID device's,
                    // and only this one value is recognised.
                    productId = WorkingDevice.Instance.DeviceState.PedalsProductId;
                    if (productId == 0x1001)
                    {
                        return "https://updates.example/update/SimRaceTool/PD_HM2_APP.bin";
                    }
                    break;
            }
            // Reached for any unmatched chip or ID, including SHIFT and HANDBRAKE, which have no
            // case here.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Uses the same selection rules and ID tables as GetUrl but returns the URL of the
        /// published version file instead of the firmware image. An unmatched case throws
        /// NotSupportedException, which the Check methods count as a failed attempt and retry.
        /// </summary>
        private static string GetVersionUrl(this Chip chip)
        {
            var device = WorkingDevice.Instance.Device ?? UpgradeDevice.Instance.Device;
            var vendorId = device?.VendorId;
            var productId = device?.ProductId;

            switch (chip)
            {
                case Chip.MCU:
                    switch (vendorId)
                    {
                        case 0x36E6:
                            switch (productId)
                            {                                
                                case 0x4002:
                                case 0x4003:
                                    return "https://updates.example/update/SimRaceTool/VD10_455_VER.bin";
                                case 0x400C:
                                case 0x400D:
                                    return "https://updates.example/update/SimRaceTool/VD4_455_VER.bin";
                                case 0x400E:
                                case 0x400F:
                                    return "https://updates.example/update/SimRaceTool/VD6_455_VER.bin";                                
                            }
                            break;
                        case 0x11FF:
                            switch (productId)
                            {
                                case 0xA000:
                                case 0xA001:
                                    return "https://updates.example/update/SimRaceTool/vd_455_ver.bin";
                                case 0xA002:
                                case 0xA003:
                                    return "https://updates.example/update/SimRaceTool/DP1X_2NM_455_VER.bin";
                                case 0xA004:
                                case 0xA005:
                                    return "https://updates.example/update/SimRaceTool/DM1T_4NM_455_VER.bin";
                                case 0xA006:
                                case 0xA007:
                                    return "https://updates.example/update/SimRaceTool/DM1X_4NM_455_VER.bin";
                                case 0xA008:
                                case 0xA009:
                                    return "https://updates.example/update/SimRaceTool/DM1X_6NM_455_VER.bin";
                                case 0xA00A:
                                case 0xA00B:
                                    return "https://updates.example/update/SimRaceTool/DM1X_8NM_455_VER.bin";
                                case 0xA00C:
                                case 0xA00D:
                                    return "https://updates.example/update/SimRaceTool/DM1X_10NM_455_VER.bin";
                                case 0xA00E:
                                case 0xA00F:
                                    return "https://updates.example/update/SimRaceTool/DM1X_15NM_455_VER.bin";
                                case 0xA010:
                                case 0xA011:
                                    return "https://updates.example/update/SimRaceTool/DDW_NITRO_455_VER.bin";
                                case 0xA014:
                                case 0xA015:
                                    return "https://updates.example/update/SimRaceTool/DDW_BRIVOTO_455_VER.bin";
                                case 0xA016:
                                case 0xA017:
                                    return "https://updates.example/update/SimRaceTool/DM1T_10NM_455_VER.bin";
                                case 0xA018:
                                case 0xA019:
                                    return "https://updates.example/update/SimRaceTool/DM1T_15NM_455_VER.bin";
                            }
                            break;
                    }
                    break;
                case Chip.WIRELESS:
                    if (vendorId == 0x11FF)
                    {
                        switch (productId)
                        {
                            case 0xA004:
                            case 0xA005:
                            case 0xA016:
                            case 0xA017:
                            case 0xA018:
                            case 0xA019:
                                return "https://updates.example/update/SimRaceTool/DM1T_582_VER.bin";
                        }
                    }
                    return "https://updates.example/update/SimRaceTool/VD_582_VER.bin";
                case Chip.WHEEL:
                    productId = WorkingDevice.Instance.DeviceState.WheelProductId;
                    switch (productId)
                    {
                        case 0xA001:
                            return "https://updates.example/update/SimRaceTool/W_CS_R2_VER.bin";
                        case 0xA003:
                            return "https://updates.example/update/SimRaceTool/W_DS_R2_VER.bin";
                        case 0xA005:
                            return "https://updates.example/update/SimRaceTool/W_AS_VER.bin";
                        case 0xA103:
                            return "https://updates.example/update/SimRaceTool/W000A_VER.bin";
                        case 0xA105:
                            return "https://updates.example/update/SimRaceTool/W000T_VER.bin";
                    }
                    break;
                case Chip.PEDALS:
                    productId = WorkingDevice.Instance.DeviceState.PedalsProductId;
                    if (productId == 0x1001)
                    {
                        return "https://updates.example/update/SimRaceTool/PD_HM2_VER.bin";
                    }
                    break;
            }
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the command byte placed after the leading 0x01 in the erase request sent before
        /// a chip's packages. Chips other than MCU, WIRELESS and WHEEL throw, which inside an
        /// Update task becomes status 1.
        /// </summary>
        private static byte GetEraseCmd(this Chip chip)
        {
            switch (chip)
            {
                case Chip.MCU:
                    return 0x81;
                case Chip.WIRELESS:
                    return 0xC1;
                case Chip.WHEEL:
                    return 0xA1;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Returns the command byte at index 1 of every data package for the chip. It supports the
        /// same three chips as GetEraseCmd.
        /// </summary>
        private static byte GetWriteCmd(this Chip chip)
        {
            switch (chip)
            {
                case Chip.MCU:
                    return 0x80;
                case Chip.WIRELESS:
                    return 0xC0;
                case Chip.WHEEL:
                    return 0xA0;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Returns the command byte for the closing request. UpdateMotor sends only the MCU value,
        /// while UpdateWheel and UpdatePedals send WHEEL and then MCU.
        /// </summary>
        private static byte GetFinishCmd(this Chip chip)
        {
            switch (chip)
            {
                case Chip.MCU:
                    return 0x83;
                case Chip.WIRELESS:
                    return 0xC3;
                case Chip.WHEEL:
                    return 0xA3;
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
