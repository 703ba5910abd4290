/*
 * Calibration states; Error is -1, then Idle 0, Testing 1, GoToNext 2, Done 3.
 */
namespace PrileVik.V1.Domain.Interfaces
{
    public enum LayoutCalibrationState
    {
        Error = -1,
        Idle,
        Testing,
        GoToNext,
        Done
    }
}
