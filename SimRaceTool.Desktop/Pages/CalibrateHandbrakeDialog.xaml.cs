/*
 * Handbrake calibration page that holds back the commit button behind a five-second countdown. A
 * dispatcher timer started in the constructor drives the countdown, and closing stops the timer
 * before notifying the host.
 */
using SimRaceTool.Desktop.Properties;
using System;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SimRaceTool.Desktop.Pages
{
    /// <summary>
    /// CalibrateHandbrakeDialog.xaml 的交互逻辑
    /// </summary>
    public partial class CalibrateHandbrakeDialog : Page
    {
        private readonly DispatcherTimer _timer;

        /// <summary>
        /// Seconds left. The label shows 5 at first, then 4, 3, 2 and 1 on the following ticks; the
        /// fifth tick stops the timer and shows the plain label.
        /// </summary>
        private int _countdown = 5;

        public Action? CloseAction { get; set; }

        public Action? CompleteAction { get; set; }

        public CalibrateHandbrakeDialog()
        {
            InitializeComponent();

            _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            _timer.Tick += (s, e) =>
            {
                _countdown--;
                if (_countdown > 0)
                {
                    ButtonText.Text = $"{Properties.Resources.complete}({_countdown})";
                }
                else
                {
                    _timer.Stop();
                    CommitButton.IsEnabled = true;
                    ButtonText.Text = Properties.Resources.complete;
                }
            };

            CloseButton.Click += (o, e) =>
            {
                _timer.Stop();
                CloseAction?.Invoke();
            };
            CommitButton.Click += (o, e) =>
            {
                CompleteAction?.Invoke();
            };
            // Set before the first tick, so the label shows the full count during the first
            // second.
            ButtonText.Text = $"{Properties.Resources.complete}({_countdown})";
            _timer.Start();
        }
    }
}
