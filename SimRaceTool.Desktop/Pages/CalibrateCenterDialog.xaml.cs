/*
 * Two-step center calibration page: Start swaps the start panel for the completion panel and then
 * fires StartAction, and Complete fires CompleteAction. Close fires CloseAction at either step.
 */
using System;
using System.Windows.Controls;

namespace SimRaceTool.Desktop.Pages
{
	/// <summary>
	/// CalibrateCenterDialog.xaml 的交互逻辑
	/// </summary>
	public partial class CalibrateCenterDialog : Page
	{
		public Action? CloseAction { get; set; }

		public Action? StartAction { get; set; }

		public Action? CompleteAction { get; set; }

		public CalibrateCenterDialog()
		{
			InitializeComponent();
			CloseButton.Click += (o, e) =>
			{
				CloseAction?.Invoke();
			};
			StartButton.Click += (o, e) =>
			{
				StartPanel.Visibility = System.Windows.Visibility.Hidden;
				CompletePanel.Visibility = System.Windows.Visibility.Visible;
				StartAction?.Invoke();
			};
			CompleteButton.Click += (o, e) =>
			{
				CompleteAction?.Invoke();
			};
		}
	}
}
