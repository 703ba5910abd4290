/*
 * Lists component configurations and passes each row's button clicks to callbacks that the owning
 * page sets. Each handler takes the clicked button's DataContext as the row's ConfigItem and calls
 * the matching Action. When the page enters the visual tree, it asks its ConfigsViewModel data
 * context to load the list. The three toggle buttons are kept mutually exclusive.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using SimRaceTool.Desktop.Models;
using SimRaceTool.Desktop.ViewModels;

namespace SimRaceTool.Desktop.Pages;

/// <summary>
/// ComponentConfigsPage.xaml 的交互逻辑
/// </summary>
public partial class ComponentConfigsPage : Page
{
    public Action<ConfigItem> DetailAction { get; set; }

    public Action<ConfigItem> RemoveAction { get; set; }

    public Action<ConfigItem> ShareAction { get; set; }

    public Action<ConfigItem> RenameAction { get; set; }

    public Action<ConfigItem> UseAction { get; set; }

    /// <summary>
    /// Filled after InitializeComponent, because the named toggle buttons exist only from that
    /// point.
    /// </summary>
    private readonly ToggleButton[] Toggles;

    public ComponentConfigsPage()
    {
        InitializeComponent();
        // Loaded fires each time a frame shows this page again, so the list is reloaded on every
        // return.
        this.Loaded += (o, e) =>
        {
            if (this.DataContext is ConfigsViewModel model)
            {
                model.LoadComponentConfigs();
            }
        };
        Toggles = [MotorToggleButton, WheelToggleButton, PedalsToggleButton];
    }
    private void Use_Click(object sender, RoutedEventArgs e)
    {
        // Only buttons inside an item template carry a ConfigItem DataContext. Other senders are
        // ignored, and so is an unset action.
        if (sender is Button { DataContext: ConfigItem item })
        {
            UseAction?.Invoke(item);
        }
    }

    private void Edit_Click(object sender, RoutedEventArgs e)
    {
        if (sender is Button { DataContext: ConfigItem item })
        {
            DetailAction?.Invoke(item);
        }
    }

    private void Delete_Click(object sender, RoutedEventArgs e)
    {
        if (sender is Button { DataContext: ConfigItem item })
        {
            RemoveAction?.Invoke(item);
        }
    }

    private void Share_Click(object sender, RoutedEventArgs e)
    {
        if (sender is Button { DataContext: ConfigItem item })
        {
            ShareAction?.Invoke(item);
        }
    }

    private void Rename_Click(object sender, RoutedEventArgs e)
    {
        if (sender is Button { DataContext: ConfigItem item })
        {
            RenameAction?.Invoke(item);
        }
    }

    /// <summary>
    /// Clears every toggle except the sender. The sender keeps the state its own click gave it, so
    /// clicking a checked toggle can leave none checked.
    /// </summary>
    private void ToggleButton_Click(object sender, RoutedEventArgs e)
    {
        foreach (var item in Toggles)
        {
            if (item != sender)
            {
                item.IsChecked = false;
            }
        }
    }
}
