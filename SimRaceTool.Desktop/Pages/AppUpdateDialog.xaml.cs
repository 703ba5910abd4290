/*
 * Drives an update dialog page. It shows the latest version and description, starts the view
 * model's update on request, and maps the view model's progress, stage and result callbacks onto
 * panels, a progress bar and a status text. A success flag, set in the result callback, decides
 * whether the shared result button completes or retries. The host learns of closing and completion
 * only through the two action properties, which it must set.
 */
using SimRaceTool.Desktop.Models;
using SimRaceTool.Desktop.Properties;
using SimRaceTool.Desktop.ViewModels;
using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace SimRaceTool.Desktop.Pages
{
	/// <summary>
	/// AppUpdateDialog.xaml 的交互逻辑
	/// </summary>
	public partial class AppUpdateDialog : Page
	{
		/// <summary>
		/// Written only by the result callback: it is false until a run reports result 0, and set
		/// back to false on result 1. The result button reads it to choose between completing and
		/// retrying.
		/// </summary>
		private bool success;

		private readonly AppUpdateViewModel ViewModel;

		public Action? CloseAction { get; set; }
		
		public Action<bool>? CompleteAction { get; set; }

		public AppUpdateDialog()
		{
			InitializeComponent();
			ViewModel = new AppUpdateViewModel();
			DataContext = ViewModel;
			CloseButton.Click += (o, e) =>
			{
				CloseAction?.Invoke();
				// Unlike the Later button, Close also calls Stop on the view model, after the host
				// has been notified.
				ViewModel.Stop();
			};
			LaterButton.Click += (o, e) =>
			{
				CloseAction?.Invoke();
			};
			UpdateButton.Click += (o, e) =>
			{
				Update();
			};
			// One button serves both outcomes: it completes on success and retries on failure. Its
			// label reads retry on result 1 and restart on result 0.
			RebootButton.Click += (o, e) =>
			{
				if (success)
				{
					CompleteAction?.Invoke(success);
				}
				else
				{
					// The bar is reset to 0 and the panels are swapped back before Update runs
					// again, so a retry starts from an empty bar.
					UpdatingProgress.Value = 0;
					ResultPanel.Visibility = System.Windows.Visibility.Hidden;
					UpdateAvailablePanel.Visibility = System.Windows.Visibility.Visible;
					Update();
				}
			};
		}

		public void SetUpdateInfo(UpdateInfo info)
		{
			LatestVersionText.Text = string.Format(Properties.Resources.app_update_message, info.LatestVersion);
			DescriptionText.Text = info.Description;
		}

		private void Update()
		{
			UpdatingPanel.Visibility = System.Windows.Visibility.Visible;
			UpdatePanel.Visibility = System.Windows.Visibility.Hidden;

			// The callbacks receive progress values, stage codes and a final result code. Stage 1
			// shows downloading and stage 2 installing; other stage codes leave the text as it is.
			// A result other than 0 or 1 only switches the panels.
			ViewModel.Update((progress) =>
			{
				UpdatingProgress.Value = progress;
			}, (state) =>
			{
				if (state == 1)
				{
					UpdatingText.Text = Properties.Resources.app_update_downloading;
				}
				if (state == 2)
				{
					UpdatingText.Text = Properties.Resources.app_update_installing;
				}
			}, (result) =>
			{
				ResultPanel.Visibility = System.Windows.Visibility.Visible;
				UpdateAvailablePanel.Visibility = System.Windows.Visibility.Hidden;
				if (result == 1)
				{
					success = false;
					ResultImage.Source = new BitmapImage(new System.Uri("/Assets/firmware_update_fail.png", System.UriKind.Relative));
					ResultText.Text = Properties.Resources.app_update_fail;
					RebootButton.Content = Properties.Resources.app_update_retry;
				}
				if (result == 0)
				{
					// A retry after a failure shows the success state again.
					ResultImage.Source = null;
					ResultText.Text = Properties.Resources.app_update_success;
					RebootButton.Content = Properties.Resources.app_update_restart;
					// Settings are saved before success becomes true, so any later click on the
					// result button completes with true.
					Settings.Default.Save();
					success = true;
				}
			});
		}
	}
}
