/*
 * Holds bindable values with no behavior of its own: an image source, two strings, and a command
 * with its parameter, all registered as dependency properties without change callbacks. No code in
 * this class reads them or executes Command.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SimRaceTool.Desktop.UserControls;

/// <summary>
/// FirmwareVersion.xaml 的交互逻辑
/// </summary>
public partial class FirmwareVersion : UserControl
{
    public ImageSource Source
    {
        get => (ImageSource)GetValue(SourceProperty);
        set => SetValue(SourceProperty, value);
    }

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public string VersionText
    {
        get => (string)GetValue(VersionTextProperty);
        set => SetValue(VersionTextProperty, value);
    }

    public ICommand Command
    {
        get => (ICommand)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public object CommandParameter
    {
        get => GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }

    public FirmwareVersion()
    {
        InitializeComponent();
    }


    public static readonly DependencyProperty SourceProperty =
        DependencyProperty.Register("Source", typeof(ImageSource), typeof(FirmwareVersion), new PropertyMetadata(null));

    /// <summary>
    /// Text and VersionText default to empty strings, while Source, Command and CommandParameter
    /// default to null.
    /// </summary>
    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register("Text", typeof(string), typeof(FirmwareVersion), new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty VersionTextProperty =
        DependencyProperty.Register("VersionText", typeof(string), typeof(FirmwareVersion), new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty CommandProperty =
        DependencyProperty.Register("Command", typeof(ICommand), typeof(FirmwareVersion), new PropertyMetadata(null));

    /// <summary>
    /// CommandParameter is typed as object, so any value can be bound to it.
    /// </summary>
    public static readonly DependencyProperty CommandParameterProperty =
        DependencyProperty.Register("CommandParameter", typeof(object), typeof(FirmwareVersion), new PropertyMetadata(null));
}
