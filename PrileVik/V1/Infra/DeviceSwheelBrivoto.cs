/*
 * Steering-wheel device on DeviceBase whose serial handshake sends a GetDeviceInfo request and
 * accepts the port only when the reply's type is SteeringWheel.
 */
using PrileVik.Modules.DeviceData;
using PrileVik.V1.Domain.DTOs;
using PrileVik.V1.Domain.Interfaces;

namespace PrileVik.V1.Infra
{
    public class DeviceSwheelBrivoto : DeviceBase
    {

        private static string TAG = "DeviceSwheelBrivoto";

        public DeviceSwheelBrivoto(IDeviceConnection<DirectInputDataDTO> dinput, IDeviceConnection<IDeviceMessage> serial) : base(dinput, serial)
        {
            serial.ConnectRequest = ConnectRequest;
        }

        public bool ConnectRequest()
        {
            Config.Log.Info(TAG, "Requisitando conexão do dispositivo");

            BrivotoRequestDTO req = new BrivotoRequestDTO()
            {
                Type = BrivotoRequestType.GetDeviceInfo
            };
            // The reply type decides whether the serial connection keeps this port or moves on to
            // the next candidate.
            var response = this.SendRequest<BrivotoDeviceInfoDTO>(req);

            if (response.type == BrivotoDeviceType.SteeringWheel)
            {
                return true;
            }

            return false;
        }

    }
}
