/*
 * Firmware update dialog with two phases. Reset shows the progress panel; SetProgress moves the
 * bar; SetResult switches to the result panel and enables the bottom button, which then fires
 * CompleteAction. SetProgress and SetResult marshal onto the UI dispatcher so an update routine on
 * another thread can call them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SimRaceTool.Desktop.Properties;

namespace SimRaceTool.Desktop.Pages
{
    public partial class FirmwareUpdateDialog : Page
    {
        public Action CloseAction { get; set; }

        public Action CompleteAction { get; set; }

        public FirmwareUpdateDialog()
        {
            InitializeComponent();

            CloseButton.Click += (s, e) =>
            {
                CloseAction?.Invoke();
            };

            BottomButton.Click += (s, e) =>
            {
                CompleteAction?.Invoke();
            };
        }

        /// <summary>
        /// Call this before starting an update that reuses the dialog. Without it, a previous
        /// result panel and an enabled button would remain. It touches controls directly, so it
        /// must run on the UI thread.
        /// </summary>
        public void Reset()
        {
            ProgressPanel.Visibility = Visibility.Visible;
            UpdateProgress.Value = 0;
            ResultPanel.Visibility = Visibility.Collapsed;
            BottomButton.IsEnabled = false;
        }

        /// <summary>
        /// Dispatcher.Invoke is synchronous, so the caller waits until the bar has been updated.
        /// </summary>
        public void SetProgress(double progress)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                UpdateProgress.Value = progress;
            });
        }

        /// <summary>
        /// Result 0 is success: the image and text are enabled and the message is hidden. Codes 1
        /// to 3 select a localized error message. Any other nonzero code shows the message area
        /// with empty text.
        /// </summary>
        public void SetResult(int result)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                ProgressPanel.Visibility = Visibility.Collapsed;
                ResultPanel.Visibility = Visibility.Visible;
                BottomButton.IsEnabled = true;

                ResultImage.IsEnabled = result == 0;
                ResultText.IsEnabled = result == 0;
                MessageText.Visibility = result == 0 ? Visibility.Collapsed : Visibility.Visible;
                MessageText.Text = result switch
                {
                    1 => Properties.Resources.firmware_update_network_timeout,
                    2 => Properties.Resources.firmware_update_device_timeout,
                    3 => Properties.Resources.firmware_update_device_disconnected,
                    _ => ""
                };
            });
        }
    }
}
