/*
 * Drives the pedals screen, whose PedalsViewModel comes from a DataContext set elsewhere; Loaded
 * and Unloaded call its OnStart and OnStop. The calibrate button starts calibration on
 * DeviceManager and then shows a dialog: completing it finishes calibration, while closing leaves
 * it unfinished. The create button opens a name input dialog that inserts a pedal configuration.
 */
using SimRaceTool.SDK;

namespace SimRaceTool.Desktop.Pages;

public partial class PedalsPage : Page
{
    public IDialogController DialogController { get; set; }

    public PedalsPage()
    {
        InitializeComponent();
        CalibrateButton.Click += (o, e) =>
        {
            DeviceManager.Instance.CalibratePedals();
            DialogController?.Show(new CalibratePedalsPage
            {
                CloseAction = () => { DialogController?.Dismiss(); },
                CompleteAction = () =>
                {
                    DeviceManager.Instance.CalibratePedalsComplete();
                    DialogController?.Dismiss();
                }
            });
        };

        CreateButton.Click += (o, e) =>
        {
            var dialog = new InputDialog
            {
                CloseAction = () => { DialogController?.Dismiss(); },
                PositiveAction = (dialog, content) =>
                {
                    if (DataContext is ViewModels.PedalsViewModel viewModel)
                    {
                        // The status code works like this: 0 closes the dialog, 1 and 2 show
                        // resource errors, and 3 shows a fixed literal. Any other value, or a
                        // DataContext that is not a PedalsViewModel, leaves the dialog open.
                        switch (viewModel.InsertPedalsConfig(content))
                        {
                            case 0:
                                DialogController?.Dismiss();
                                break;
                            case 1:
                                dialog.SetError(Properties.Resources.config_name_error_1);
                                break;
                            case 2:
                                dialog.SetError(Properties.Resources.config_name_error_2);
                                break;
                            case 3:
                                dialog.SetError("设备未连接");
                                break;
                        }
                    }
                }
            };
            dialog.SetPositiveText(Properties.Resources.complete);
            DialogController?.Show(dialog);
        };

        Loaded += (o, e) =>
        {
            // The type check lets the page load without a view model, in which case nothing is
            // started.
            if (DataContext is ViewModels.PedalsViewModel viewModel)
                viewModel.OnStart();
        };
        Unloaded += (o, e) =>
        {
            if (DataContext is ViewModels.PedalsViewModel viewModel)
                viewModel.OnStop();
        };
    }
}
