/*
 * Holds one bindable string, Text, which defaults to empty; it is registered without a change
 * callback, so setting it runs no code in this class.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimRaceTool.Desktop.UserControls;

/// <summary>
/// ComponentState.xaml 的交互逻辑
/// </summary>
public partial class ComponentState : UserControl
{
    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public ComponentState()
    {
        InitializeComponent();
    }

    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register("Text", typeof(string), typeof(ComponentState), new PropertyMetadata(string.Empty));
}
