/*
 * Owns one WheelViewModel that is shared by three sub-pages for buttons, paddles and RPM. Each
 * sub-page is built on first visit and cached. The view model starts and stops with the page's
 * load and unload. Sub-pages call back through actions. CreateConfig asks for a name and saves the
 * current configuration. CalibratePaddles starts paddle calibration and shows a dialog whose
 * completion finishes it. Both dialogs go through DialogController, and while it is null no dialog
 * appears.
 */
using SimRaceTool.Desktop.ViewModels;
using SimRaceTool.Desktop.UserControls;
using System.Windows;
using SimRaceTool.Desktop.Properties;
using System.Windows.Controls;
using System.Windows.Data;

namespace SimRaceTool.Desktop.Pages
{
    public partial class WheelPage : Page
    {
        /// <summary>
        /// The constructor creates this one instance. Every sub-page binds to it, so a change made
        /// on one tab is seen on the others.
        /// </summary>
        private readonly WheelViewModel ViewModel;
        private readonly Page[] Pages = new Page[3];

        public IDialogController? DialogController
        {
            get; set;
        }

        public WheelPage()
        {
            InitializeComponent();
            ViewModel = new WheelViewModel();
            // Device events rebuild these bound lists on the SDK's read threads; this lets WPF take
            // the changes there instead of throwing.
            BindingOperations.EnableCollectionSynchronization(ViewModel.Buttons, ViewModel.Buttons);
            BindingOperations.EnableCollectionSynchronization(ViewModel.RpmItems, ViewModel.RpmItems);
            ViewModel.Load();
            DataContext = ViewModel;
            Loaded += (o, e) =>
            {
                ViewModel.OnStart();
            };
            Unloaded += (o, e) =>
            {
                ViewModel.OnStop();
            };
            ButtonsButton.Checked += (o, e) =>
            {
                Navigate(0);
            };
            PaddlesButton.Checked += (o, e) =>
            {
                Navigate(1);
            };
            RPMButton.Checked += (o, e) =>
            {
                Navigate(2);
            };
            // Setting this after the handlers are attached raises Checked, which navigates to the
            // buttons page during construction. Set earlier, no page would show.
            ButtonsButton.IsChecked = true;
        }

        /// <summary>
        /// 基本按键配置/拨片配置/换挡指示灯配置
        /// </summary>
        /// <param name="index"></param>
        private void Navigate(int index)
        {
            // Valid indexes are 0 to 2. A cached page keeps its state when the user returns to its
            // tab.
            var page = Pages[index];
            if (page == null)
            {
                switch (index)
                {
                    case 0:
                        page = new WheelButtonsPage
                        {
                            DataContext = ViewModel,
                            CreateAction = CreateConfig
                        };
                        break;

                    case 1:
                        page = new WheelPaddlesPage
                        {
                            DataContext = ViewModel,
                            CalibrateAction = CalibratePaddles,
                            CreateAction = CreateConfig
                        };
                        break;

                    case 2:
                        // The RPM page takes no callbacks. It writes through the view model
                        // directly.
                        page = new WheelRpmPage
                        {
                            DataContext = ViewModel
                        };
                        break;
                }
                Pages[index] = page;
            }
            this.ContentFrame.Navigate(page);
        }

        /// <summary>
        /// 标定
        /// </summary>
        private void CalibratePaddles()
        {
            // Calibration starts on the view model before the dialog is shown, even when
            // DialogController is null.
            ViewModel.CalibratePaddles();
            DialogController?.Show(new CalibratePaddlesDialog
            {
                CompleteAction = () =>
                {
                    // Completion is reported to the view model before the dialog is dismissed.
                    ViewModel.CalibratePaddlesComplete();
                    DialogController?.Dismiss();
                }
            });
        }

        /// <summary>
        /// 将当前配置保存到方向盘配置历史中
        /// </summary>
        private void CreateConfig()
        {
            InputDialog dialog = new()
            {
                CloseAction = () =>
                {
                    DialogController?.Dismiss();
                },
                PositiveAction = (dialog, content) =>
                {
                    // A result of 0 means saved and the dialog closes. Results 1 and 2 show name
                    // errors from resources, and 3 reports that the device is not connected. Any
                    // other value leaves the dialog open with no message.
                    switch (ViewModel.InsertWheelConfig(content))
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
            // The positive button reuses the "complete" resource text.
            dialog.SetPositiveText(Properties.Resources.complete);
            DialogController?.Show(dialog);
        }
    }
}
