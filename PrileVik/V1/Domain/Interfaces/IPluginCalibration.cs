/*
 * Adjusts plugin configs from app-wide calibration data.
 */
using PrileVik.V1.Domain.DTOs;
using PrileVik.V3.Domain.DTOs;

namespace PrileVik.V1.Domain.Interfaces
{
    public interface IPluginCalibration
    {
        void Calibrate(PluginConfigDTO[] plugins, ShakerAppCalibrationDTO calibration);
    }
}
