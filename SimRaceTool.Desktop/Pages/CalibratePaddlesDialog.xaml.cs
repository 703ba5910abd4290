/*
 * Paddle calibration page that ties the view model's OnStart and OnStop to the page being loaded
 * and unloaded; Complete fires CompleteAction.
 */
using SimRaceTool.Desktop.ViewModels;
using System;
using System.Windows.Controls;

namespace SimRaceTool.Desktop.Pages
{
	/// <summary>
	/// CalibratePaddlesDialog.xaml 的交互逻辑
	/// </summary>
	public partial class CalibratePaddlesDialog : Page
	{
		public Action? CompleteAction { get; set; }

		public CalibratePaddlesDialog()
		{
			InitializeComponent();
			Loaded += (o, e) =>
			{
				// DataContext is checked at each event, so nothing runs unless it is a
				// CalibratePaddlesViewModel at that moment.
				if (DataContext is CalibratePaddlesViewModel model)
				{
					model.OnStart();
				}
			};
			Unloaded += (o, e) =>
			{
				if (DataContext is CalibratePaddlesViewModel model)
				{
					model.OnStop();
				}
			};
			CompleteButton.Click += (o, e) =>
			{
				CompleteAction?.Invoke();
			};
		}
	}
}
