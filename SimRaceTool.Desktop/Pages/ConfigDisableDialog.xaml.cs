/*
 * Page used as a dialog whose one positive button runs the PositiveAction set by the owner;
 * nothing happens when it is unset.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SimRaceTool.Desktop.Pages;

/// <summary>
/// ConfigDisableDialog.xaml 的交互逻辑
/// </summary>
public partial class ConfigDisableDialog : Page
{
    public Action PositiveAction { get; set; }

    public ConfigDisableDialog()
    {
        InitializeComponent();
        PositiveButton.Click += (o, e) => PositiveAction?.Invoke();
    }
}
