/*
 * List page for combo configurations. On each Loaded event it asks a ConfigsViewModel to load
 * them, and its row buttons forward their item to one of five host actions: use, edit, delete,
 * share or rename. Each handler does nothing when the sender is not a Button or its DataContext is
 * not a ConfigItem.
 */
using SimRaceTool.Desktop.Models;
using SimRaceTool.Desktop.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SimRaceTool.Desktop.Pages
{
	/// <summary>
	/// ComboConfigsPage.xaml 的交互逻辑
	/// </summary>
	public partial class ComboConfigsPage : Page
	{
		public Action<ConfigItem>? DetailAction { get; set; }

		public Action<ConfigItem>? RemoveAction { get; set; }

		public Action<ConfigItem>? ShareAction { get; set; }

		public Action<ConfigItem>? RenameAction { get; set; }

		public Action<ConfigItem>? UseAction { get; set; }

		public ComboConfigsPage()
		{
			InitializeComponent();
			// The load runs on every Loaded event, so the list is reloaded each time the page is
			// loaded again.
			Loaded += (o, e) =>
			{
				if (DataContext is ConfigsViewModel viewmodel)
				{
					viewmodel.LoadComboConfigs();
				}
			};
		}

		/// <summary>
		/// All five handlers take the same steps: the clicked button's own DataContext is the
		/// ConfigItem passed on, and an unset action is skipped.
		/// </summary>
		private void Use_Click(object sender, RoutedEventArgs e)
		{
			if (sender is Button button)
			{
				if (button.DataContext is ConfigItem item)
				{
					UseAction?.Invoke(item);
				}
			}
		}

		private void Edit_Click(object sender, RoutedEventArgs e)
		{
			if (sender is Button button)
			{
				if (button.DataContext is ConfigItem item)
				{
					DetailAction?.Invoke(item);
				}
			}
		}

		/// <summary>
		/// Delete only hands the item to RemoveAction; this page removes nothing from the list
		/// itself.
		/// </summary>
		private void Delete_Click(object sender, RoutedEventArgs e)
		{
			if (sender is Button button)
			{
				if (button.DataContext is ConfigItem item)
				{
					RemoveAction?.Invoke(item);
				}
			}
		}

		private void Share_Click(object sender, RoutedEventArgs e)
		{
			if (sender is Button button)
			{
				if (button.DataContext is ConfigItem item)
				{
					ShareAction?.Invoke(item);
				}
			}
		}

		private void Rename_Click(object sender, RoutedEventArgs e)
		{
			if (sender is Button button)
			{
				if (button.DataContext is ConfigItem item)
				{
					RenameAction?.Invoke(item);
				}
			}
		}
	}
}
