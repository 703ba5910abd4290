/*
 * Hosts the motor screen. It creates its own MotorViewModel, ties OnStart and OnStop to the page
 * loading and unloading, and shows a basic or force tab in ContentFrame. Navigate builds each tab
 * page once, caches it in Pages, and gives every tab the same view model. The basic tab also gets
 * callbacks that open dialogs through DialogController, one for center calibration and one for
 * creating a named configuration. If no controller is set, those dialogs are not shown.
 */
namespace SimRaceTool.Desktop.Pages;

public partial class MotorPage : Page
{
    public IDialogController DialogController { get; set; }
    private readonly ViewModels.MotorViewModel ViewModel;

    private readonly Page[] Pages = new Page[2];

    public MotorPage()
    {
        InitializeComponent();
        BasicButton.Checked += (o, e) => { Navigate(0); };
        AdvancedButton.Checked += (o, e) => { Navigate(1); };

        ViewModel = new ViewModels.MotorViewModel();
        DataContext = ViewModel;

        Loaded += (o, e) => ViewModel.OnStart();
        Unloaded += (o, e) => ViewModel.OnStop();

        // Checking the basic tab fires Checked and builds the first page, so this must come after
        // the view model is created.
        BasicButton.IsChecked = true;
    }

    private void Navigate(int index)
    {
        var page = Pages[index];
        if (page == null)
        {
            switch (index)
            {
                case 0:
                    page = new MotorBasicPage
                    {
                        DataContext = ViewModel,
                        CalibrateAction = () =>
                        {
                            // Within the dialog, StartAction begins calibration on the view model.
                            // CompleteAction finishes it and closes the dialog, and CloseAction
                            // closes without completing it.
                            DialogController?.Show(new CalibrateCenterDialog
                            {
                                CloseAction = () => { DialogController?.Dismiss(); },
                                StartAction = () => { ViewModel.CalibrateCenter(); },
                                CompleteAction = () =>
                                {
                                    ViewModel.CalibrateCenterComplete();
                                    DialogController?.Dismiss();
                                }
                            });
                        },
                        CreateAction = () =>
                        {
                            var dialog = new InputDialog
                            {
                                CloseAction = () => { DialogController?.Dismiss(); },
                                PositiveAction = (dialog, content) =>
                                {
                                    // InsertMotorConfig returns a status code. 0 closes the
                                    // dialog, 1 and 2 show resource name errors, and 3 shows a
                                    // fixed literal message. Any other value leaves the dialog
                                    // open and unchanged.
                                    switch (ViewModel.InsertMotorConfig(content))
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
                            };
                            dialog.SetPositiveText(Properties.Resources.complete);
                            DialogController?.Show(dialog);
                        }
                    };
                    break;
                case 1:
                    page = new MotorForcePage
                    {
                        DataContext = ViewModel
                    };
                    break;
            }

            Pages[index] = page;
        }

        ContentFrame.Navigate(page);
    }
}
