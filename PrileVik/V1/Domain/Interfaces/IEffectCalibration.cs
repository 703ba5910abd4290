using PrileVik.V1.Domain.DTOs;
using PrileVik.V1.Domain.Enums;
using PrileVik.V1.Infra;

namespace PrileVik.V1.Domain.Interfaces
{
    /*
     * Interface base utilizada para calibrar efeitos a partir dos dados de jogos.
     * */
    public interface IEffectCalibration
    {
        /// <summary>
        /// Fits the effect settings to the shaker devices.
        /// </summary>
        void Calibrate(EffectConfigDTO effectConfig, DeviceShakerConfigDTO[] devicesShaker);
    }
}
