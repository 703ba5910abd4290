/*
 * Pedal calibration page with the handbrake dialog's countdown pattern. A one-second dispatcher
 * timer counts down from 5 and updates the end button's label, and on the fifth tick it stops and
 * enables the end button.
 */
using SimRaceTool.Desktop.Properties;
using System;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SimRaceTool.Desktop.Pages
{
	/// <summary>
	/// CalibratePedalsPage.xaml 的交互逻辑
	/// </summary>
	public partial class CalibratePedalsPage : Page
    {
        private readonly DispatcherTimer _timer;

        private int _countdown = 5;

        public Action? CloseAction { get; set; }

        public Action? CompleteAction { get; set; }

        public CalibratePedalsPage()
        {
            InitializeComponent();

           _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
			_timer.Tick += (s, e) =>
			{
				_countdown--;
                if (_countdown > 0)
                {
                    EndButtonContent.Text = $"{Properties.Resources.complete}({_countdown})";
                }
                else
                {
                    // Stopping here keeps the count from going below 0 and the label from being
                    // rewritten on later ticks.
                    _timer.Stop();
                    EndButton.IsEnabled = true;
					EndButtonContent.Text = Properties.Resources.complete;
				}
			};

			CloseButton.Click += (o, e) =>
			{
				// The timer is stopped so that the countdown does not keep ticking after the close
				// request.
				_timer.Stop();
				CloseAction?.Invoke();
			};
			EndButton.Click += (o, e) =>
			{
				CompleteAction?.Invoke();
			};
            EndButtonContent.Text = $"{Properties.Resources.complete}({_countdown})";
            _timer.Start();
        }
    }
}
