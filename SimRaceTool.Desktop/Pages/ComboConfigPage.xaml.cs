/*
 * Editing page for a combo configuration that works through a ComboConfigViewModel taken from
 * DataContext. It loads the model whenever the context changes, passes the motor, wheel or pedal
 * config to DetailAction, and saves on request. Every handler does nothing when DataContext is of
 * another type.
 */
using SimRaceTool.Desktop.Models;
using SimRaceTool.Desktop.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SimRaceTool.Desktop.Pages
{
	/// <summary>
	/// ComboConfigPage.xaml 的交互逻辑
	/// </summary>
	public partial class ComboConfigPage : Page
	{
		public Action? SaveAction { get; set; }

		public Action<ConfigItem>? DetailAction { get; set;}

		public ComboConfigPage()
		{
			InitializeComponent();

			// Load runs on every DataContext change rather than on Loaded, so assigning a new view
			// model reloads its data.
			DataContextChanged += (o, e) =>
			{
				if (DataContext is ComboConfigViewModel viewmodel)
				{
					viewmodel.Load();
				}
			};

			MotorDetailButton.Click += (o, e) =>
			{
				if (DataContext is ComboConfigViewModel viewmodel)
				{
					DetailAction?.Invoke(viewmodel.MotorConfig);
				}
			};

			WheelDetailButton.Click += (o, e) =>
			{
				if (DataContext is ComboConfigViewModel viewmodel)
				{
					DetailAction?.Invoke(viewmodel.WheelConfig);
				}
			};

			PedalsDetailButton.Click += (o, e) =>
			{
				if (DataContext is ComboConfigViewModel viewmodel)
				{
					DetailAction?.Invoke(viewmodel.PedalsConfig);
				}
			};

			SaveButton.Click += (o, e) =>
			{
				if (DataContext is ComboConfigViewModel viewmodel)
				{
					var error = viewmodel.Save();
					// Save returns an error code, and only 0 lets SaveAction run; on any other
					// code the host is not told.
					if (error == 0)
					{
						SaveAction?.Invoke();
					}
				}
			};

			NameBox.GotFocus += (o, e) =>
			{
				if (DataContext is ComboConfigViewModel viewmodel)
				{
					viewmodel.ClearNameError();
				}
			};

			NameBox.PreviewKeyDown += (o, e) =>
			{
				// Space key presses are marked handled, so spaces cannot be typed into the name.
				if (e.Key == Key.Space)
				{
					e.Handled = true;
				}
			};
		}
	}
}
