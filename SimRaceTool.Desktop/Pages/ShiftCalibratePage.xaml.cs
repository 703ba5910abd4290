/*
 * Runs a five-second countdown on the finish button of a shift calibration dialog and hands the
 * close and finish clicks back to the caller through CloseAction and CompleteAction. A
 * DispatcherTimer ticks once a second on the UI thread, lowering the count and refreshing the
 * button text. When the count reaches zero, the timer stops and the finish button is enabled.
 */
namespace SimRaceTool.Desktop.Pages
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;

    using SimRaceTool.Desktop.Properties;

    /// <summary>
    /// ShiftCalibratePage.xaml 的交互逻辑
    /// </summary>
    public partial class ShiftCalibratePage : Page
    {
        private readonly DispatcherTimer _timer;
        /// <summary>
        /// The count goes 5 → 4 → 3 → 2 → 1 with the number shown in brackets, and the tick that
        /// brings it to 0 stops the timer.
        /// </summary>
        private int _countdown = 5; // 5秒倒计时

        public Action? CloseAction { get; set; }

        public ShiftCalibratePage()
        {
            this.InitializeComponent();

            _timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(1),
            };

            _timer.Tick += (s, e) =>
            {
                _countdown--;
                if (_countdown > 0)
                {
                    this.EndButtonContent.Text = $"{Properties.Resources.complete}({_countdown})";

                    return;
                }
                else
                {
                    // Stopping here keeps later ticks from driving the count below zero and
                    // rewriting the text.
                    _timer.Stop();
                    this.EndButton.IsEnabled = true;
                    this.EndButtonContent.Text = Properties.Resources.complete;
                }
            };

            this.CloseButton.Click += (o, e) =>
            {
                // The timer is stopped before CloseAction runs, so no tick touches the page after
                // the host dismisses it.
                _timer.Stop();
                this.CloseAction?.Invoke();
            };

            this.EndButton.Click += (o, e) =>
            {
                this.CompleteAction?.Invoke();
            };

            // This is set before Start so the first second already shows "(5)" instead of the XAML
            // default.
            this.EndButtonContent.Text = $"{Properties.Resources.complete}({_countdown})";
            _timer.Start();
        }

        public Action? CompleteAction { get; set; }
    }
}
