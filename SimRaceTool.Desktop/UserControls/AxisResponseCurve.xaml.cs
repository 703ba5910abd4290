/*
 * Draws an editable axis response curve through four control points, kept as two-way dependency
 * properties in fractions of the curve panel's size. Each point appears as a draggable thumb
 * placed by its Left and Bottom margins, and as a vertex in two path geometries: the stroked curve
 * and the clip of the filled area. Property changes, preset buttons and thumb drags all use the
 * same conversion between fractions, bottom-up margins and top-down geometry points. The geometry
 * segments are cached only on Loaded, so changes made before that update thumb margins but not the
 * drawing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace SimRaceTool.Desktop.UserControls;

public partial class AxisResponseCurve : UserControl {
    /// <summary>
    /// Defaults place the four points evenly on the diagonal from 0.2 to 0.8. BindsTwoWayByDefault
    /// lets a bound source receive the values written when a drag completes or a preset is chosen.
    /// </summary>
    public static readonly DependencyProperty Point1Property = DependencyProperty.Register("Point1", typeof(Point), typeof(AxisResponseCurve), new FrameworkPropertyMetadata(new Point(0.2, 0.2),
            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(PropertyChanged)));

    public static readonly DependencyProperty Point2Property = DependencyProperty.Register("Point2", typeof(Point), typeof(AxisResponseCurve), new FrameworkPropertyMetadata(new Point(0.4, 0.4),
            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(PropertyChanged)));

    public static readonly DependencyProperty Point3Property = DependencyProperty.Register("Point3", typeof(Point), typeof(AxisResponseCurve), new FrameworkPropertyMetadata(new Point(0.6, 0.6),
            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(PropertyChanged)));

    public static readonly DependencyProperty Point4Property = DependencyProperty.Register("Point4", typeof(Point), typeof(AxisResponseCurve), new FrameworkPropertyMetadata(new Point(0.8, 0.8),
            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(PropertyChanged)));

    public static readonly DependencyProperty PresetVisibilityProperty = DependencyProperty.Register("PresetVisibility", typeof(Visibility), typeof(AxisResponseCurve), new PropertyMetadata(Visibility.Visible));

    /// <summary>
    /// Segment collections of the first figure of the curve path and of the fill clip, captured on
    /// Loaded. They stay null if either geometry is not a PathGeometry, and the null-conditional
    /// lookups then skip that drawing.
    /// </summary>
    private PathSegmentCollection? StrokeSegments;
    private PathSegmentCollection? FillSegments;

    // properties
    public Point Point1 {
        get { return (Point) GetValue(Point1Property); }
        set { SetValue(Point1Property, value); }
    }

    public Point Point2 {
        get { return (Point) GetValue(Point2Property); }
        set { SetValue(Point2Property, value); }
    }

    public Point Point3 {
        get { return (Point) GetValue(Point3Property); }
        set { SetValue(Point3Property, value); }
    }

    public Point Point4 {
        get { return (Point) GetValue(Point4Property); }
        set { SetValue(Point4Property, value); }
    }

    public Visibility PresetVisibility {
        get { return (Visibility) GetValue(PresetVisibilityProperty); }
        set { SetValue(PresetVisibilityProperty, value); }
    }

    // constructor
    public AxisResponseCurve() {
        InitializeComponent();

        Loaded += (o, e) => {
            PresetsPanel.SetBinding(VisibilityProperty, new Binding("PresetVisibility") { Source = this, Mode = BindingMode.OneWay });

            // Caching the segment collections lets later updates move existing segment points in
            // place instead of rebuilding the geometry.
            if (CurvePath.Data is PathGeometry geometryCurve && geometryCurve.Figures[0] is PathFigure curveFigure) {
                StrokeSegments = curveFigure.Segments;
            }

            if (CurveRect.Clip is PathGeometry geometryFill && geometryFill.Figures[0] is PathFigure fillFigure) {
                FillSegments = fillFigure.Segments;
            }

            // ActualWidth and ActualHeight are real only after layout, so every thumb and vertex
            // is placed once here from the current property values.
            for (int i = 0; i < 4; i++) {
                OnValueChanged(i);
            }
        };

        // Preset buttons 1 to 4 map to SetCurve types 0 to 3.
        CurveButton1.Click += (o, e) => {
            SetCurve(0);
        };
        CurveButton2.Click += (o, e) => {
            SetCurve(1);
        };
        CurveButton3.Click += (o, e) => {
            SetCurve(2);
        };
        CurveButton4.Click += (o, e) => {
            SetCurve(3);
        };


        // Thumbs
        Thumb1.DragDelta += (o, e) => {
            DragThumb(o, e, 0);
        };

        Thumb2.DragDelta += (o, e) => {
            DragThumb(o, e, 1);
        };

        Thumb3.DragDelta += (o, e) => {
            DragThumb(o, e, 2);
        };

        Thumb4.DragDelta += (o, e) => {
            DragThumb(o, e, 3);
        };

        // Converts the thumb's centre back to a fraction: on a 200-pixel-high panel, a 20-pixel
        // thumb with Bottom margin 40 gives (40 + 10) / 200 = 0.25. Writing the property runs
        // OnValueChanged, which puts the thumb and vertex where the drag left them.
        Thumb1.DragCompleted += (o, e) => {
            if (o is Thumb thumb) {
                Panel.SetZIndex(thumb, 0);
                double x = thumb.Margin.Left + thumb.ActualWidth / 2;
                double y = thumb.Margin.Bottom + thumb.ActualHeight / 2;


                Point1 = new Point(x / CurvePanel.ActualWidth, y / CurvePanel.ActualHeight);
            }
            // DragThumb enables the curve path for the length of a drag, and it is disabled again
            // here.
            CurvePath.IsEnabled = false;
        };

        Thumb2.DragCompleted += (o, e) => {
            if (o is Thumb thumb) {
                Panel.SetZIndex(thumb, 0);
                double x = thumb.Margin.Left + thumb.ActualWidth / 2;
                double y = thumb.Margin.Bottom + thumb.ActualHeight / 2;


                Point2 = new Point(x / CurvePanel.ActualWidth, y / CurvePanel.ActualHeight);
            }
            CurvePath.IsEnabled = false;
        };

        Thumb3.DragCompleted += (o, e) => {
            if (o is Thumb thumb) {
                Panel.SetZIndex(thumb, 0);
                double x = thumb.Margin.Left + thumb.ActualWidth / 2;
                double y = thumb.Margin.Bottom + thumb.ActualHeight / 2;


                Point3 = new Point(x / CurvePanel.ActualWidth, y / CurvePanel.ActualHeight);
            }
            CurvePath.IsEnabled = false;
        };

        Thumb4.DragCompleted += (o, e) => {
            if (o is Thumb thumb) {
                Panel.SetZIndex(thumb, 0);
                double x = thumb.Margin.Left + thumb.ActualWidth / 2;
                double y = thumb.Margin.Bottom + thumb.ActualHeight / 2;


                Point4 = new Point(x / CurvePanel.ActualWidth, y / CurvePanel.ActualHeight);
            }
            CurvePath.IsEnabled = false;
        };
    }

    // callbacks
    static void PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
        // Maps each point property to its index. PresetVisibility has no callback and reaches the
        // panel only through the binding set on Loaded.
        if (d is AxisResponseCurve curve) {

            if (e.Property == Point1Property) {
                curve.OnValueChanged(0);
            }
            if (e.Property == Point2Property) {
                curve.OnValueChanged(1);
            }
            if (e.Property == Point3Property) {
                curve.OnValueChanged(2);
            }
            if (e.Property == Point4Property) {
                curve.OnValueChanged(3);
            }
        }
    }

    /// <summary>
    /// Places thumb i and its vertex from point i. Margins measure Bottom upward while geometry y
    /// grows downward, so the vertex uses height minus py. On a 300 by 200 panel, (0.5, 0.25) gives
    /// px 150 and py 50, a thumb centred 50 above the bottom, and a vertex at (150, 150).
    /// </summary>
    void OnValueChanged(int i) {
        Thumb[] thumbs = new[] { Thumb1, Thumb2, Thumb3, Thumb4 };
        Point[] points = new[] { Point1, Point2, Point3, Point4 };

        var thumb = thumbs[i];
        var point = points[i];

        double px = point.X * CurvePanel.ActualWidth;
        double py = point.Y * CurvePanel.ActualHeight;

        thumb.Margin = thumb.Margin with { Left = px - thumb.ActualWidth / 2, Bottom = py - thumb.ActualHeight / 2 };

        Point drawnPoint = new Point(px, CurvePanel.ActualHeight - py);
        // In the fill figure, point i is segment i + 1; in the stroke, it is segment i. Entries
        // that are not LineSegments are left untouched.
        if (FillSegments?[i + 1] is LineSegment fillLine) {
            fillLine.Point = drawnPoint;
        }
        if (StrokeSegments?[i] is LineSegment strokeLine) {
            strokeLine.Point = drawnPoint;
        }
    }

    /// <summary>
    /// 预设
    /// </summary>
    public void SetCurve(int type) {
        // Presets sample x at 0.2, 0.4, 0.6 and 0.8. Type 1 is 1 − (1 − x)³ (0.2 gives 0.488),
        // type 2 is x² (0.04), and type 3 is 3x² − 2x³ (0.104). Type 0, or any other value, keeps
        // y = x.
        Thumb[] thumbs = new[] { Thumb1, Thumb2, Thumb3, Thumb4 };
        Point[] points = new Point[thumbs.Length];

        for (int i = 0; i < thumbs.Length; i++) {
            var thumb = thumbs[i];
            double x = 0.2 * (i + 1);
            double y = x;
            switch (type) {
            case 1:
                y = 1 - Math.Pow(1 - x, 3);
                break;
            case 2:
                y = Math.Pow(x, 2);
                break;
            case 3:
                y = Math.Pow(x, 2) * 3 - Math.Pow(x, 3) * 2;
                break;
            }
            points[i] = new Point(x, y);

            double px = CurvePanel.ActualWidth * x;
            double py = CurvePanel.ActualHeight * y;

            // Thumbs are moved here directly. The setters below reach OnValueChanged only for
            // points whose value actually changes, so unchanged points are still placed.
            thumb.Margin = thumb.Margin with { Left = px - thumb.ActualWidth / 2, Bottom = py - thumb.ActualHeight / 2 };
        }


        // Each setter that changes a value runs OnValueChanged, which redraws that vertex and
        // pushes the preset to any two-way binding.
        Point1 = points[0];
        Point2 = points[1];
        Point3 = points[2];
        Point4 = points[3];
    }

    /// <summary>
    /// Moves a thumb and its vertex during a drag without writing its Point property, which happens
    /// only in DragCompleted.
    /// </summary>
    void DragThumb(object o, DragDeltaEventArgs e, int i) {
        if (o is Thumb thumb) {
            Thumb[] thumbs = new[] { Thumb1, Thumb2, Thumb3, Thumb4 };

            CurvePath.IsEnabled = true;
            Panel.SetZIndex(thumb, 1);

            double x = thumb.Margin.Left;
            double y = thumb.Margin.Bottom;

            x += e.HorizontalChange;
            // Bottom margin grows upward while the drag's vertical change grows downward, hence
            // the subtraction.
            y -= e.VerticalChange;

            // Clamping between the neighbouring thumbs' margins keeps the points ordered on both
            // axes. The first thumb may go down to its centre at 0, and the last up to its centre
            // at the panel's width or height. With a 20-pixel thumb, Thumb1 stops at Left −10.
            var min_x = i <= 0 ? -thumb.ActualWidth / 2 : thumbs[i - 1].Margin.Left;
            var max_x = i >= thumbs.Length - 1 ? CurvePanel.ActualWidth - thumb.ActualWidth / 2 : thumbs[i + 1].Margin.Left;
            x = Math.Max(min_x, Math.Min(max_x, x));

            var min_y = i <= 0 ? -thumb.ActualHeight / 2 : thumbs[i - 1].Margin.Bottom;
            var max_y = i >= thumbs.Length - 1 ? CurvePanel.ActualHeight - thumb.ActualHeight / 2 : thumbs[i + 1].Margin.Bottom;
            y = Math.Max(min_y, Math.Min(max_y, y));

            thumb.Margin = thumb.Margin with { Left = x, Bottom = y };

            // The vertex is the centre of the clamped thumb: Left plus half the width, with y
            // flipped from bottom-up to top-down.
            Point point = new Point(x + thumb.ActualWidth / 2, CurvePanel.ActualHeight - y - thumb.ActualHeight / 2);
            if (FillSegments?[i + 1] is LineSegment fillLine) {
                fillLine.Point = point;
            }
            if (StrokeSegments?[i] is LineSegment strokeLine) {
                strokeLine.Point = point;
            }
        }
    }

}
