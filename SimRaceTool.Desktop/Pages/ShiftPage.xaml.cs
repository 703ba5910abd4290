/*
 * Starts and stops the shift view model with the page's load and unload, and runs shift
 * calibration through a host dialog. A calibrate click starts calibration on DeviceManager and
 * then shows ShiftCalibratePage. Finishing calls CalibrateShiftComplete before dismissing, while
 * closing only dismisses.
 */
namespace SimRaceTool.Desktop.Pages
{
    using System.Windows.Controls;
    using SimRaceTool.Desktop.ViewModels;
    using SimRaceTool.SDK;

    /// <summary>
    /// ShiftPage.xaml 的交互逻辑
    /// </summary>
    public partial class ShiftPage : Page
    {
        /// <summary>
        /// This is set by the host. While it is null, the calibrate button does nothing, and device
        /// calibration is not started either.
        /// </summary>
        public IDialogController? DialogController { get; set; }

        public ShiftPage()
        {
            InitializeComponent();
            this.Loaded += (o, e) =>
            {
                // The DataContext comes from outside, so the pattern check skips any other type.
                if (this.DataContext is ShiftViewModel vm)
                {
                    vm.OnStart();
                }
            };

            this.Unloaded += (o, e) =>
            {
                if (this.DataContext is ShiftViewModel vm)
                {
                    vm.OnStop();
                }
            };

            this.CalibrateButton.Click += (o, e) =>
            {
                if (DialogController != null)
                {
                    // Calibration starts on the device before the dialog appears. Only
                    // CompleteAction tells the device that calibration is finished.
                    DeviceManager.Instance.CalibrateShift();
                    DialogController?.Show(new ShiftCalibratePage
                    {
                        CloseAction = () =>
                        {
                            DialogController?.Dismiss();
                        },
                        CompleteAction = () =>
                        {
                            DeviceManager.Instance.CalibrateShiftComplete();
                            DialogController?.Dismiss();
                        },
                    });
                }
            };
        }
    }
}
