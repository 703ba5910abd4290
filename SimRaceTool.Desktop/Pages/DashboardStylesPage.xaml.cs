/*
 * Style-selection step of the dashboard wizard. Once its DataContext becomes a DashboardViewModel,
 * it watches SelectedStyle and switches between an empty-state text and a QR code built from the
 * view model's dashboard URL.
 */
using SimRaceTool.Desktop.ViewModels;
using System.Windows;
using System.Windows.Controls;
using SimRaceTool.Desktop.Utils;

namespace SimRaceTool.Desktop.Pages
{
    public partial class DashboardStylesPage : Page
    {
        public DashboardStylesPage()
        {
            InitializeComponent();

            // The subscription is made here rather than in the constructor because the DataContext
            // is assigned after construction.
            DataContextChanged += (o, e) =>
            {
                if (DataContext is DashboardViewModel viewModel)
                {
                    viewModel.PropertyChanged += (o, e) =>
                    {
                        if (e.PropertyName == nameof(viewModel.SelectedStyle))
                        {
                            // The two panels are mutually exclusive: with no style, only the empty
                            // text shows; with a style, only the QR panel shows.
                            StyleEmptyText.Visibility = viewModel.SelectedStyle == null ? Visibility.Visible : Visibility.Collapsed;
                            QRCodePanel.Visibility = viewModel.SelectedStyle != null ? Visibility.Visible : Visibility.Collapsed;
                            if (viewModel.SelectedStyle != null)
                            {
                                // Regenerated on every style change, so the code always encodes
                                // the URL returned for the current selection.
                                QRCodeImage.Source = QRCodeHelper.GenerateQRCode(viewModel.GetDashboardUrl());
                            }
                        }
                    };
                }
            };
        }
    }
}
