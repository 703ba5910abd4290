/*
 * Shows a signed reading, scaled so that ±32767 is the full range, as degrees and as a bar growing
 * from the track's middle. Maximum is the full span, so the labels show half of it. Both change
 * callbacks end in OnValueChanged, and Loaded reruns it once widths are known.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimRaceTool.Desktop.UserControls;

/// <summary>
/// HomeAngleProgress.xaml 的交互逻辑
/// </summary>
public partial class HomeAngleProgress : UserControl
{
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


    public HomeAngleProgress()
    {
        InitializeComponent();
        Loaded += (o, e) =>
        {
            OnValueChanged();
        };
    }

    public void OnMaximumChanged()
    {
        // Integer division: Maximum 90 gives ±45, and 91 also gives 45.
        var halfRange = Maximum / 2;
        LeftText.Text = $"-{halfRange}°";
        RightText.Text = $"{halfRange}°";
        OnValueChanged();
    }

    public void OnValueChanged()
    {
        var p = Value / 32767.0;
        ValueText.Text = $"{(int)((Maximum / 2) * p)}°";
        var w = TrackRect.ActualWidth - 2;
        var margin = ProgressRect.Margin;
        // Value 0 makes both margins w/2, an empty bar at the center; Value 16384 gives left ≈
        // 0.75w, clamped to w/2, and right ≈ 0.25w, filling from the middle to three quarters.
        margin.Left = Math.Max(0, Math.Min(w / 2, (Value + 32767) / 65535.0 * w));
        margin.Right = Math.Max(0, Math.Min(w / 2, (32767 - Value) / 65535.0 * w));
        ProgressRect.Margin = margin;
    }


    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register("Value", typeof(int), typeof(HomeAngleProgress), new PropertyMetadata(0, (o, e) =>
        {
            (o as HomeAngleProgress)!.OnValueChanged();
        }));

    public static readonly DependencyProperty MaximumProperty =
        DependencyProperty.Register("Maximum", typeof(int), typeof(HomeAngleProgress), new PropertyMetadata(90, (o, e) =>
        {
            (o as HomeAngleProgress)!.OnMaximumChanged();
        }));
}
