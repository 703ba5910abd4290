/*
 * Draws a two-axis stick position centered on 128: a line from the middle to a pointer, and an
 * ellipse sized by the deflection. X and Y share one static change callback, and Loaded redraws
 * once sizes are known. Near the center the whole value panel is collapsed.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SimRaceTool.Desktop.UserControls;

/// <summary>
/// HomeStick.xaml 的交互逻辑
/// </summary>
public partial class HomeStick : UserControl
{
    public int X
    {
        get => (int)GetValue(XProperty);
        set => SetValue(XProperty, value);
    }

    public int Y
    {
        get => (int)GetValue(YProperty);
        set => SetValue(YProperty, value);
    }

    public HomeStick()
    {
        InitializeComponent();
        Loaded += (o, e) =>
        {
            OnValueChanged();
        };
    }

    public static readonly DependencyProperty XProperty =
        DependencyProperty.Register("X", typeof(int), typeof(HomeStick), new PropertyMetadata(128, PropertyChanged));

    public static readonly DependencyProperty YProperty =
        DependencyProperty.Register("Y", typeof(int), typeof(HomeStick), new PropertyMetadata(128, PropertyChanged));

    private static void PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        (d as HomeStick)?.OnValueChanged();
    }

    private void OnValueChanged()
    {
        // Normalizes to about -1..1: X 0 gives -1.0, and X 255 gives 0.992.
        var xx = (X - 128) / 128.0;
        var yy = (Y - 128) / 128.0;

        // Dead zone: an axis counts as moved when it is 7 or more away from 128, since 7/128 ≈
        // 0.055.
        if (Math.Abs(xx) > 0.05 || Math.Abs(yy) > 0.05)
        {
            var center = new Point(ActualWidth / 2, ActualHeight / 2);
            var xmax = center.X - ValuePointer.ActualWidth / 2;
            var ymax = center.Y - ValuePointer.ActualHeight / 2;
            // Before layout all sizes are zero, so nothing is drawn and the previous drawing
            // stays.
            if (xmax == 0 || ymax == 0)
            {
                return;
            }
            // Longer vectors are scaled to length 1 so corners stay on the circle. X = Y = 0 gives
            // length ≈ 1.41, scaled by 0.71.
            var length = Math.Sqrt(Math.Pow(xx, 2) + Math.Pow(yy, 2));
            var scale = length > 1.0 ? 1 / length : 1;
            xx *= scale;
            yy *= scale;
            var point = new Point(center.X + xmax * xx, center.Y + ymax * yy);

            // Invariant culture keeps a dot as the decimal separator, so the path text parses
            // regardless of the user's locale.
            ValuePath.Data = Geometry.Parse(string.Format(CultureInfo.InvariantCulture, "M{0},{1}L{2},{3}", center.X, center.Y, point.X, point.Y));
            ValuePointer.Margin = new Thickness() { Left = point.X - ValuePointer.ActualWidth / 2, Top = point.Y - ValuePointer.ActualHeight / 2 };

            // The ellipse uses the unscaled length, capped at 1: X 192 with Y 128 gives half the
            // panel size.
            ValueEllipse.Width = BackgroundPanel.ActualWidth * Math.Min(1, Math.Abs(length));
            ValueEllipse.Height = BackgroundPanel.ActualHeight * Math.Min(1, Math.Abs(length));
            ValuePanel.Visibility = Visibility.Visible;
        }
        else
        {
            ValuePanel.Visibility = Visibility.Collapsed;
        }
    }
}
