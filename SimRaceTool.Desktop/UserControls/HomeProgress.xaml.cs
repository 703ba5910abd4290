/*
 * Holds the values of a progress display as dependency properties: a suffix defaulting to "%", a
 * label, a value, and a range from 0 to 100 by default. None has a change callback. The only code
 * using them writes the range's midpoint into CenterText once the control has loaded, so later
 * changes to Minimum or Maximum leave that text as it was.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimRaceTool.Desktop.UserControls;

/// <summary>
/// HomeProgress.xaml 的交互逻辑
/// </summary>
public partial class HomeProgress : UserControl
{
    public string Suffix
    {
        get => (string)GetValue(SuffixProperty);
        set => SetValue(SuffixProperty, value);
    }

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public int Value
    {
        get => (int)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public int Maximum
    {
        get => (int)GetValue(MaximumProperty);
        set => SetValue(MaximumProperty, value);
    }

    public int Minimum
    {
        get => (int)GetValue(MinimumProperty);
        set => SetValue(MinimumProperty, value);
    }

    public HomeProgress()
    {
        InitializeComponent();
        Loaded += (o, e) =>
        {
            // Integer division truncates toward zero: the default range gives 50, and Minimum -1
            // with Maximum 0 gives 0.
            CenterText.Text = $"{(Maximum + Minimum) / 2}";
        };
    }

    public static readonly DependencyProperty SuffixProperty =
        DependencyProperty.Register("Suffix", typeof(string), typeof(HomeProgress), new PropertyMetadata("%"));

    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register("Text", typeof(string), typeof(HomeProgress), new PropertyMetadata(string.Empty));

    /// <summary>
    /// No code here clamps Value to Minimum and Maximum.
    /// </summary>
    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register("Value", typeof(int), typeof(HomeProgress), new PropertyMetadata(0));

    public static readonly DependencyProperty MaximumProperty =
        DependencyProperty.Register("Maximum", typeof(int), typeof(HomeProgress), new PropertyMetadata(100));

    public static readonly DependencyProperty MinimumProperty =
        DependencyProperty.Register("Minimum", typeof(int), typeof(HomeProgress), new PropertyMetadata(0));
}
