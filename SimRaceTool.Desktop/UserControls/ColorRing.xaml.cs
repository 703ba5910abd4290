/*
 * Lets the user pick a hue-saturation-value color: dragging on OutsideRing sets hue from the
 * pointer's angle around the center, and dragging in InsideRect sets saturation across and value
 * down. Each step stores a new HSVColor in Color, whose change callback runs OnColorChanged to
 * copy it into the H, S and V fields and reposition both thumbs. Releasing a captured drag runs
 * Command once.
 */
using SimRaceTool.Desktop.Models;
using SimRaceTool.Desktop.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SimRaceTool.Desktop.UserControls;

/// <summary>
/// ColorRing.xaml 的交互逻辑
/// </summary>
public partial class ColorRing : UserControl
{
    public HSVColor Color
    {
        get => (HSVColor)GetValue(ColorProperty);
        set => SetValue(ColorProperty, value);
    }


    public ICommand Command
    {
        get => (ICommand)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }


    public ColorRing()
    {
        InitializeComponent();

        // Thumb positions depend on ActualWidth and ActualHeight, which are zero until layout, so
        // they are recomputed on load.
        Loaded += (o, e) =>
        {
            OnColorChanged();
        };

        OutsideRing.MouseLeftButtonDown += (o, e) =>
        {
            Mouse.Capture(OutsideRing);
            MoveOutsideThumb(e);
        };
        OutsideRing.MouseMove += (o, e) =>
        {
            // Checking capture keeps a drag begun in InsideRect from also changing hue.
            if (Mouse.LeftButton == MouseButtonState.Pressed && Mouse.Captured == OutsideRing)
            {
                MoveOutsideThumb(e);
            }
        };
        InsideRect.MouseLeftButtonDown += (o, e) =>
        {
            Mouse.Capture(InsideRect);
            MoveInsideThumb(e);
        };
        InsideRect.MouseMove += (o, e) =>
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed && Mouse.Captured == InsideRect)
            {
                MoveInsideThumb(e);
            }
        };
        MouseUp += (o, e) =>
        {
            if (Mouse.Captured != null)
            {
                Command?.Execute(null);
                Mouse.Capture(null);
            }
        };
    }

    /// <summary>
    /// A null Color keeps the previous H, S and V, which start as 0, 1 and 1.
    /// </summary>
    public void OnColorChanged()
    {
        if (Color != null)
        {
            (H, S, V) = Color.Get();
        }
        UpdateOutside();
        UpdateInside();
    }

    private double H = 0;
    private double S = 1.0;
    private double V = 1.0;

    private void MoveOutsideThumb(MouseEventArgs e)
    {
        var Location = e.GetPosition(this);
        var CenterX = ActualWidth / 2;
        var CenterY = ActualHeight / 2;

        var mx = Location.X - CenterX;
        var my = Location.Y - CenterY;
        // Screen y grows downward, so with the added 90 degrees hue 0 is straight up and grows
        // clockwise: a pointer to the right gives 90, and one below gives 180.
        var angle = Math.Atan2(my, mx) * 180 / Math.PI;
        angle += 90;
        H = (angle + 360) % 360;
        Color = new HSVColor(H, S, V);
    }
    private void UpdateOutside()
    {
        var CenterX = ActualWidth / 2;
        var CenterY = ActualHeight / 2;
        var R = Math.Min(CenterX, CenterY) - 12;
        // Subtracting 90 inverts MoveOutsideThumb, so H 90 puts the thumb on the right.
        var angle = (H - 90) * Math.PI / 180;
        var thumbCenter = new Point(CenterX + R * Math.Cos(angle), CenterY + R * Math.Sin(angle));
        var margin = OutsideThumb.Margin;
        margin.Left = thumbCenter.X - OutsideThumb.ActualWidth / 2;
        margin.Top = thumbCenter.Y - OutsideThumb.ActualHeight / 2;
        OutsideThumb.Margin = margin;
    }

    private void MoveInsideThumb(MouseEventArgs e)
    {
        var Location = e.GetPosition(InsideRect);
        var RS = Location.X / InsideRect.ActualWidth;
        var RV = Location.Y / InsideRect.ActualHeight;
        // Captured drags report positions outside the rectangle, hence the clamp; a pointer at
        // (50, 25) in a 100 by 100 rectangle gives S 0.5 and V 0.75.
        RS = Math.Min(1, Math.Max(0, RS));
        RV = Math.Min(1, Math.Max(0, RV));
        S = RS;
        V = 1 - RV;
        Color = new HSVColor(H, S, V);
    }
    private void UpdateInside()
    {
        InsideRect.Fill = new SolidColorBrush(ColorUtils.HSVToRGB(H, 1, 1));
        InsideThumb.Background = new SolidColorBrush(ColorUtils.HSVToRGB(H, S, V));

        // Thumb margins are measured from this control, so the rectangle's offset is added,
        // reversing MoveInsideThumb.
        var offset = InsideRect.TranslatePoint(new Point(), this);
        var margin = InsideThumb.Margin;
        margin.Left = offset.X + InsideRect.ActualWidth * S - InsideThumb.ActualWidth / 2;
        margin.Top = offset.Y + InsideRect.ActualHeight * (1 - V) - InsideThumb.ActualHeight / 2;
        InsideThumb.Margin = margin;
    }


    public static readonly DependencyProperty ColorProperty =
        DependencyProperty.Register("Color", typeof(HSVColor), typeof(ColorRing), new PropertyMetadata(null, (o, e) =>
        {
            (o as ColorRing)!.OnColorChanged();
        }));

    public static readonly DependencyProperty CommandProperty =
        DependencyProperty.Register("Command", typeof(ICommand), typeof(ColorRing), new PropertyMetadata(null));
}
