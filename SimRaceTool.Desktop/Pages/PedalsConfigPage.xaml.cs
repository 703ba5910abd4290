/*
 * Edits pedal curves for a PedalsConfigViewModel supplied from outside. A new DataContext triggers
 * Load, releasing mouse capture on any of the three curves marks the model changed, and the save
 * button calls Save.
 */
using System.Windows;

namespace SimRaceTool.Desktop.Pages;

public partial class PedalsConfigPage : Page
{
    public Action BackAction { get; set; }

    public PedalsConfigPage()
    {
        InitializeComponent();
        DragMoveZone.MouseLeftButtonDown += (o, e) => { Application.Current.MainWindow.DragMove(); };
        BackButton.Click += (o, e) => { BackAction?.Invoke(); };
        ClutchCurve.LostMouseCapture += CurveLostMouseCapture;
        BrakeCurve.LostMouseCapture += CurveLostMouseCapture;
        ThrottleCurve.LostMouseCapture += CurveLostMouseCapture;
        DataContextChanged += (o, e) => { (DataContext as ViewModels.PedalsConfigViewModel)?.Load(); };

        SaveButton.Click += (o, e) =>
        {
            if (DataContext is ViewModels.PedalsConfigViewModel viewModel)
                viewModel.Save();
        };
    }

    /// <summary>
    /// Losing mouse capture marks the end of a drag on a curve, so the flag is set once per edit.
    /// </summary>
    private void CurveLostMouseCapture(object o, System.Windows.Input.MouseEventArgs e)
    {
        if (DataContext is ViewModels.PedalsConfigViewModel viewModel)
            viewModel.IsChanged = true;
    }
}
