/*
 * Steps through devices one at a time to learn where each one sits.
 */
using System;

namespace PrileVik.V1.Domain.Interfaces
{
    public interface ILayoutCalibration<CalibResult>
    {
        LayoutCalibrationState State { get; }
        event EventHandler<CalibResult> CalibrationCompleted;
        event EventHandler<LayoutCalibrationState> CalibrationState;
        void Start(int devicesCount);
        void Stop();
        void Reset();
        void SetDevicePosition(int pos);
        void TestNextDevice();
        void ConfigAppEffects();
    }
}
