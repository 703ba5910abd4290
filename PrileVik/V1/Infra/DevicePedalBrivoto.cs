/*
 * Pedal device on DeviceBase that installs its own handshake on the serial connection. The
 * handshake asks for firmware info, copies hardware type, version and port into Info, and fails
 * when the major version is below MinimalMajorVersion or the reply type does not echo the request.
 */
using PrileVik.V1.Domain.DTOs;
using PrileVik.V1.Domain.Interfaces;
using System;

namespace PrileVik.V1.Infra
{
    public class DevicePedalBrivoto : DeviceBase
    {

        private static string TAG = "DevicePedalBrivoto";
        /// <summary>
        /// Firmware whose major version is lower than this fails the handshake.
        /// </summary>
        public const int MinimalMajorVersion = 3;

        /// <summary>
        /// Static, so every constructed pedal resets these shared indices: throttle 0, brake 1,
        /// clutch 2, handbrake 3.
        /// </summary>
        public static int AxisThrottle { get; private set; }
        public static int AxisBrake { get; private set; }
        public static int AxisClutch { get; private set; }
        public static int AxisHandBrake { get; private set; }

        public DevicePedalBrivoto(IDeviceConnection<DirectInputDataDTO> dinput, IDeviceConnection<IDeviceMessage> serial) : base(dinput, serial)
        {
            axisOffset = 0;

            AxisThrottle = 0;
            AxisBrake = 1;
            AxisClutch = 2;
            AxisHandBrake = 3;

            // The serial connection calls this on its polling thread each time it opens a
            // candidate port.
            serial.ConnectRequest = ConnectRequest;
        }

        public bool ConnectRequest()
        {
            Config.Log.Info(TAG, "Requisitando conexão do dispositivo");

            PedalMessageRequestDTO req = new PedalMessageRequestDTO()
            {
                Type = PedalMessageType.GetFirmInfo
            };

            PedalFirmwareInfoDTO firmwareInfo = this.SendRequest<PedalFirmwareInfoDTO>(req);

            if (firmwareInfo != null)
            {
                Info.HardwareType = firmwareInfo.HardwareType;
                Info.FirmwareVersion.Str = firmwareInfo.FirmwareVersion;
                // Expects "major.minor.patch", e.g. "3.1.4" gives 3, 1, 4; fewer parts or
                // non-numeric text throws, which the serial Connect catches before trying the next
                // port.
                Info.FirmwareVersion.Major = Convert.ToInt16(firmwareInfo.FirmwareVersion.Split('.')[0]);
                Info.FirmwareVersion.Minor = Convert.ToInt16(firmwareInfo.FirmwareVersion.Split('.')[1]);
                Info.FirmwareVersion.Patch = Convert.ToInt16(firmwareInfo.FirmwareVersion.Split('.')[2]);
                Info.Port = serial.Port;
            }

            // When no reply arrived, this check uses whatever version Info held from an earlier
            // handshake.
            if(Info.FirmwareVersion.Major < DevicePedalBrivoto.MinimalMajorVersion)
            {
                Config.Log.Warning(DevicePedalBrivoto.TAG,"A versão do dispositivo ("+ Info.FirmwareVersion.Str + ") não é compatível com a versão atual do software. Atualize o firmware do dispositivo e tente novamente.");
                return false;
            }

            // Succeeds only when the reply's type echoes GetFirmInfo; null replies give false.
            return firmwareInfo?.Type == PedalMessageType.GetFirmInfo;

        }

    }

}
