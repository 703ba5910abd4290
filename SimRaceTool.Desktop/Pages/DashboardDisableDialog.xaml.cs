/*
 * Dialog page whose confirm button runs the owner-set ConfirmAction. Button_Click instead
 * dismisses through the shared OverlayManager instance directly, without a callback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SimRaceTool.Desktop.Models;

namespace SimRaceTool.Desktop.Pages;

/// <summary>
/// DashboardDisableDialog.xaml 的交互逻辑
/// </summary>
public partial class DashboardDisableDialog : Page
{
    public Action ConfirmAction { get; set; }

    public DashboardDisableDialog()
    {
        InitializeComponent();
        ConfirmButton.Click += (o, e) => ConfirmAction?.Invoke();
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
        OverlayManager.Instance.Dismiss();
    }
}
