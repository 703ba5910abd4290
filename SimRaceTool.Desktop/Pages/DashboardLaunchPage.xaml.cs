/*
 * Page whose launch button runs the LaunchAction set by its owner. With none set, clicking does
 * nothing.
 */
using System;
using System.Windows.Controls;

namespace SimRaceTool.Desktop.Pages;

/// <summary>
/// DashboardLaunchPage.xaml 的交互逻辑
/// </summary>
public partial class DashboardLaunchPage : Page
{
    public Action LaunchAction { get; set; }

    public DashboardLaunchPage()
    {
        InitializeComponent();
        LaunchButton.Click += (o, e) => LaunchAction?.Invoke();
    }
}
