/*
 * Runs the settings screen with its own SettingsViewModel, which starts and stops with the page.
 * The app update button opens a dialog filled from UpdateInfo. Completing that dialog stores the
 * reboot choice in settings and shuts the application down. One bubbling click handler picks out
 * the two firmware items by source, runs the matching update, and sends progress and the result to
 * a firmware dialog.
 */
using SimRaceTool.Desktop.UserControls;
using System.Windows.Controls.Primitives;

namespace SimRaceTool.Desktop.Pages;

public partial class SettingsPage : Page
{
    public IDialogController DialogController { get; set; }

    private readonly ViewModels.SettingsViewModel ViewModel;

    public SettingsPage()
    {
        InitializeComponent();
        ViewModel = new ViewModels.SettingsViewModel();
        DataContext = ViewModel;

        Loaded += (o, e) => ViewModel.OnStart();
        Unloaded += (o, e) => ViewModel.OnStop();
        UpdateAppButton.Click += (o, e) =>
        {
            var dialog = new AppUpdateDialog
            {
                CloseAction = () => { DialogController?.Dismiss(); },
                CompleteAction = (reboot) =>
                {
                    Properties.Settings.Default.Reboot = reboot;
                    Application.Current.Shutdown();
                }
            };
            DialogController?.Show(dialog);
            dialog.SetUpdateInfo(ViewModel.UpdateInfo);
        };

        // Handling ButtonBase.ClickEvent at page level catches clicks bubbling up from any button
        // inside the page. e.Source identifies the clicked item, and any other click matches
        // neither check.
        AddHandler(ButtonBase.ClickEvent, (RoutedEventHandler)((o, e) =>
        {
            if (e.Source == MotorFirmwareItem)
            {
                var dialog = new FirmwareUpdateDialog
                {
                    CloseAction = () => { DialogController?.Dismiss(); },
                    CompleteAction = () => { DialogController?.Dismiss(); }
                };
                DialogController?.Show(dialog);

                // The first callback receives progress updates and the second receives the final
                // result, and each is passed to the open dialog.
                ViewModel.UpdateMotor((progress) =>
                {
                    dialog.SetProgress(progress);
                },
                (res) =>
                {
                    dialog.SetResult(res);
                });
            }

            if (e.Source == WheelFirmwareItem)
            {
                var dialog = new FirmwareUpdateDialog
                {
                    CloseAction = () => { DialogController?.Dismiss(); },
                    CompleteAction = () => { DialogController?.Dismiss(); }
                };
                DialogController?.Show(dialog);

                // Works the same as the motor update, but for the wheel firmware.
                ViewModel.UpdateWheel((progress) =>
                {
                    dialog.SetProgress(progress);
                },
                (res) =>
                {
                    dialog.SetResult(res);
                });
            }
        }));
    }
}
